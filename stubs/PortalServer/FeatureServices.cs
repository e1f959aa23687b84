// Stand-in for the ArcGIS portal's hosted feature services (FeatureServer info, query, applyEdits, uploads, admin definitions), kept in memory, for tests.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace PortalStandIn
{
    public sealed partial class PortalServer
    {
        #region Feature Service

        private object FeatureServer(HostedService service, bool admin, string[] path, NameValueCollection fields, byte[] file, string fileName)
        {
            string last = path.Length > 0 ? path[^1] : null;
            HostedLayer layer = path.Length > 0 && int.TryParse(path[0], out int layerId) ? service.Layers.Find(l => l.Id == layerId) : null;
            if (path.Length > 0 && int.TryParse(path[0], out _) && layer == null)
            {
                return Error(400, "Invalid layer id: " + path[0]);
            }
            if (admin)
            {
                if (last == "updateDefinition" && path.Length == 1)
                {
                    service.Definition.Merge(JObject.Parse(fields["updateDefinition"] ?? "{}"));
                    return new JObject { ["success"] = true };
                }
                if (layer != null && last == "updateDefinition")
                {
                    // A layer's updateDefinition takes only the name; every other property in it
                    // is ignored, whereas the service applies them (drawing info, capabilities,
                    // field changes and the rest).
                    layer.Name = (string)JObject.Parse(fields["updateDefinition"] ?? "{}")["name"] ?? layer.Name;
                    return new JObject { ["success"] = true };
                }
                if (layer != null && last == "addToDefinition")
                {
                    // Only each field's name, type and alias are read, and length, nullability,
                    // defaults and any other keys are dropped. A service-level addToDefinition has
                    // no layer, so it falls through to Invalid URL, whereas the service uses that
                    // call to add layers and tables.
                    foreach (JToken field in JObject.Parse(fields["addToDefinition"] ?? "{}")["fields"] ?? new JArray())
                    {
                        layer.Fields.Add(new HostedField { Name = (string)field["name"], Type = (string)field["type"], Alias = (string)field["alias"] });
                    }
                    return new JObject { ["success"] = true };
                }
                return Error(400, "Invalid URL");
            }
            if (path.Length == 0)
            {
                JObject info = (JObject)service.Definition.DeepClone();
                info["layers"] = new JArray(service.Layers.Where(l => l.GeometryType != null).Select(l => new JObject { ["id"] = l.Id, ["name"] = l.Name, ["geometryType"] = l.GeometryType }));
                info["tables"] = new JArray(service.Layers.Where(l => l.GeometryType == null).Select(l => new JObject { ["id"] = l.Id, ["name"] = l.Name }));
                return info;
            }
            if (layer != null && path.Length == 1)
            {
                return new JObject
                {
                    ["id"] = layer.Id,
                    ["name"] = layer.Name,
                    ["type"] = layer.GeometryType == null ? "Table" : "Feature Layer",
                    ["geometryType"] = layer.GeometryType,
                    ["objectIdField"] = layer.ObjectIdField,
                    ["globalIdField"] = layer.GlobalIdField,
                    ["fields"] = new JArray(layer.Fields.Select(f => new JObject { ["name"] = f.Name, ["type"] = f.Type, ["alias"] = f.Alias ?? f.Name }))
                };
            }
            switch (string.Join("/", path))
            {
                case "uploads/upload":
                    if (file == null)
                    {
                        return Error(400, "No file was uploaded.");
                    }
                    string uploadId = "i" + NewId();
                    uploads[uploadId] = file;
                    return new JObject
                    {
                        ["success"] = true,
                        ["item"] = new JObject { ["itemID"] = uploadId, ["itemName"] = fileName, ["description"] = fields["description"], ["date"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), ["committed"] = true }
                    };
                case "query":
                    return Query(service, fields);
                case "applyEdits":
                    return ApplyEdits(service, fields);
            }
            return Error(400, "Invalid URL");
        }

        /// <summary>Service-level query: layerDefs as a JSON object {"id":"where"} or as "id:where;id:where".</summary>
        private JObject Query(HostedService service, NameValueCollection fields)
        {
            string layerDefs = (fields["layerDefs"] ?? string.Empty).Trim();
            List<KeyValuePair<string, string>> definitions = layerDefs.StartsWith("{")
                ? JObject.Parse(layerDefs).Properties().Select(p => new KeyValuePair<string, string>(p.Name, (string)p.Value)).ToList()
                : layerDefs.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(d => new KeyValuePair<string, string>(d.Split(':')[0], d.Substring(d.IndexOf(':') + 1))).ToList();
            if (definitions.Count == 0)
            {
                return Error(400, "'layerDefs' parameter is invalid");
            }
            bool countOnly = fields["returnCountOnly"] == "true";
            bool returnGeometry = fields["returnGeometry"] != "false";
            JArray layers = new JArray();
            foreach (KeyValuePair<string, string> definition in definitions)
            {
                HostedLayer layer = int.TryParse(definition.Key.Trim(), out int id) ? service.Layers.Find(l => l.Id == id) : null;
                if (layer == null)
                {
                    return Error(400, "Invalid layer id: " + definition.Key.Trim());
                }
                List<JObject> rows;
                try
                {
                    rows = layer.Rows.Where(r => Matches(layer, (JObject)r["attributes"], definition.Value)).ToList();
                }
                catch (ArgumentException ex)
                {
                    return Error(400, ex.Message);
                }
                if (countOnly)
                {
                    layers.Add(new JObject { ["id"] = layer.Id, ["count"] = rows.Count });
                    continue;
                }
                // Every attribute comes back whatever outFields asks for, and every matching row
                // comes back at once. The service trims the attributes to outFields and stops at
                // maxRecordCount with exceededTransferLimit, and neither happens here.
                JArray features = new JArray(rows.Select(r => returnGeometry && r["geometry"]?.Type == JTokenType.Object ? r.DeepClone() : new JObject { ["attributes"] = r["attributes"].DeepClone() }));
                layers.Add(new JObject { ["id"] = layer.Id, ["objectIdFieldName"] = layer.ObjectIdField, ["globalIdFieldName"] = layer.GlobalIdField, ["geometryType"] = layer.GeometryType, ["features"] = features });
            }
            return new JObject { ["layers"] = layers };
        }

        /// <summary>
        /// The where clauses the add-in writes: 1=1, Field='value' and "Field"IN('a','b'). Field names match
        /// without regard to case, and GUID values match in any brace and letter case.
        /// </summary>
        private static bool Matches(HostedLayer layer, JObject attributes, string where)
        {
            where = (where ?? string.Empty).Trim();
            if (where.Length == 0 || Regex.IsMatch(where, @"^1\s*=\s*1$"))
            {
                return true;
            }
            // Only a single field compared with = or IN is understood. AND, OR, LIKE, other
            // operators and functions throw here and turn into a 400 error, whereas the service
            // evaluates standard SQL. Example: "Name" IN ('a','b') gives field Name, operator IN
            // and values ('a','b').
            Match clause = Regex.Match(where, @"^""?(\w+)""?\s*(=|IN\b)\s*(.+)$", RegexOptions.IgnoreCase);
            string field = clause.Success ? layer.FieldName(clause.Groups[1].Value) : null;
            if (field == null)
            {
                throw new ArgumentException("Unable to perform query. Invalid where clause: " + where);
            }
            string values = clause.Groups[3].Value.Trim();
            if (clause.Groups[2].Value.Equals("IN", StringComparison.OrdinalIgnoreCase))
            {
                values = values.TrimStart('(').TrimEnd(')');
            }
            List<string> wanted = Regex.Matches(values, "'((?:[^']|'')*)'").Select(m => m.Groups[1].Value.Replace("''", "'")).ToList();
            // Unquoted values stay as one string, so IN(1,2) looks for the text 1,2 and matches
            // neither 1 nor 2, whereas the service matches either one. A single unquoted 5 does
            // match an attribute 5, through its text.
            if (wanted.Count == 0)
            {
                wanted.Add(values);
            }
            string value = attributes[field]?.Type == JTokenType.Null ? null : attributes[field]?.ToString();
            return wanted.Any(w => SameValue(value, w));
        }

        private static bool SameValue(string a, string b)
        {
            if (Guid.TryParse(a, out Guid ga) && Guid.TryParse(b, out Guid gb))
            {
                return ga == gb;
            }
            return a == b;
        }

        /// <summary>
        /// Service-level applyEdits from "edits" or from an uploaded file ("editsUploadId"). With useGlobalIds
        /// adds keep their GlobalID and updates/deletes find rows by it, otherwise by object id. A failed edit
        /// rolls back the whole call unless rollbackOnFailure is false.
        /// </summary>
        private JToken ApplyEdits(HostedService service, NameValueCollection fields)
        {
            string text = fields["edits"];
            if (fields["editsUploadId"] != null)
            {
                if (!uploads.TryGetValue(fields["editsUploadId"], out byte[] uploaded))
                {
                    return Error(400, "Upload not found: " + fields["editsUploadId"]);
                }
                text = Encoding.UTF8.GetString(uploaded);
            }
            bool byGlobalId = fields["useGlobalIds"] == "true";
            Dictionary<HostedLayer, (List<JObject>, long)> backup = service.Layers.ToDictionary(l => l, l => (l.Rows.Select(r => (JObject)r.DeepClone()).ToList(), l.NextObjectId));
            JArray results = new JArray();
            foreach (JObject edit in JArray.Parse(text ?? "[]"))
            {
                HostedLayer layer = service.Layers.Find(l => l.Id == (int)edit["id"]);
                if (layer == null)
                {
                    Restore(backup);
                    return Error(400, "Invalid layer id: " + edit["id"]);
                }
                JArray adds = new JArray((edit["adds"] ?? new JArray()).Select(f => Add(layer, (JObject)f, byGlobalId)));
                JArray updates = new JArray((edit["updates"] ?? new JArray()).Select(f => Update(layer, (JObject)f, byGlobalId)));
                JToken deleteList = edit["deletes"] ?? new JArray();
                IEnumerable<string> deleteKeys = deleteList.Type == JTokenType.Array ? deleteList.Select(d => d.ToString()) : deleteList.ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
                JArray deletes = new JArray(deleteKeys.Select(k => Delete(layer, k.Trim(), byGlobalId)));
                results.Add(new JObject { ["id"] = layer.Id, ["addResults"] = adds, ["updateResults"] = updates, ["deleteResults"] = deletes });
            }
            if (results.SelectTokens("$..success").Any(s => !(bool)s) && fields["rollbackOnFailure"] != "false")
            {
                Restore(backup);
            }
            if (fields["returnEditMoment"] == "true")
            {
                long moment = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                foreach (JObject result in results)
                {
                    result["editMoment"] = moment;
                }
            }
            return results;
        }

        private static void Restore(Dictionary<HostedLayer, (List<JObject> rows, long next)> backup)
        {
            foreach (KeyValuePair<HostedLayer, (List<JObject> rows, long next)> entry in backup)
            {
                entry.Key.Rows.Clear();
                entry.Key.Rows.AddRange(entry.Value.rows);
                entry.Key.NextObjectId = entry.Value.next;
            }
        }

        private JObject Add(HostedLayer layer, JObject feature, bool byGlobalId)
        {
            // Values are stored as given, with no check against the field type, whereas the
            // service rejects, for example, text in an integer field.
            JObject attributes = layer.SchemaAttributes(feature["attributes"] as JObject);
            Guid globalId = byGlobalId && Guid.TryParse((string)attributes[layer.GlobalIdField], out Guid given) ? given : Guid.NewGuid();
            if (layer.Find(globalId.ToString(), true) != null)
            {
                return EditResult(null, globalId, 1000, "Duplicate GlobalID.");
            }
            long objectId = layer.NextObjectId++;
            attributes[layer.ObjectIdField] = objectId;
            attributes[layer.GlobalIdField] = FormatGlobalId(globalId);
            layer.Rows.Add(new JObject { ["attributes"] = attributes, ["geometry"] = feature["geometry"]?.DeepClone() });
            return EditResult(objectId, globalId, 0, null);
        }

        private JObject Update(HostedLayer layer, JObject feature, bool byGlobalId)
        {
            JObject attributes = layer.SchemaAttributes(feature["attributes"] as JObject);
            JObject row = layer.Find((string)attributes[byGlobalId ? layer.GlobalIdField : layer.ObjectIdField], byGlobalId);
            if (row == null)
            {
                return EditResult(null, null, 1019, "Object is missing.");
            }
            attributes.Remove(layer.ObjectIdField);
            attributes.Remove(layer.GlobalIdField);
            ((JObject)row["attributes"]).Merge(attributes, new JsonMergeSettings { MergeNullValueHandling = MergeNullValueHandling.Merge });
            if (feature["geometry"] != null)
            {
                row["geometry"] = feature["geometry"].DeepClone();
            }
            return EditResult((long)row["attributes"][layer.ObjectIdField], Guid.Parse((string)row["attributes"][layer.GlobalIdField]), 0, null);
        }

        private JObject Delete(HostedLayer layer, string key, bool byGlobalId)
        {
            JObject row = layer.Find(key, byGlobalId);
            if (row == null)
            {
                return EditResult(null, null, 1019, "Object is missing.");
            }
            layer.Rows.Remove(row);
            return EditResult((long)row["attributes"][layer.ObjectIdField], Guid.Parse((string)row["attributes"][layer.GlobalIdField]), 0, null);
        }

        private JObject EditResult(long? objectId, Guid? globalId, int code, string description)
        {
            JObject result = new JObject { ["objectId"] = objectId, ["globalId"] = globalId.HasValue ? FormatGlobalId(globalId.Value) : null, ["success"] = code == 0 };
            if (code != 0)
            {
                result["error"] = new JObject { ["code"] = code, ["description"] = description };
            }
            return result;
        }

        /// <summary>ArcGIS Online answers GlobalIDs without braces in lower case, Enterprise in braces in upper case.</summary>
        private string FormatGlobalId(Guid globalId)
        {
            return enterprise ? "{" + globalId.ToString().ToUpperInvariant() + "}" : globalId.ToString();
        }

        #endregion
    }

    public class HostedService
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string ItemId { get; set; }
        public List<HostedLayer> Layers { get; set; } = new List<HostedLayer>();
        /// <summary>Service properties answered by the service root; updateDefinition merges into them (initialExtent, ...).</summary>
        public JObject Definition { get; } = new JObject
        {
            ["currentVersion"] = 11.1,
            ["maxRecordCount"] = 2000,
            ["capabilities"] = "Create,Delete,Query,Update,Editing",
            ["spatialReference"] = new JObject { ["wkid"] = 102100, ["latestWkid"] = 3857 }
        };

        public HostedLayer Layer(string name) => Layers.Find(l => l.Name == name);
    }

    public class HostedLayer
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>esriGeometryPolygon, ...; null for a table.</summary>
        public string GeometryType { get; set; }
        public List<HostedField> Fields { get; } = new List<HostedField>();
        /// <summary>Features as {"attributes":{...},"geometry":{...}}, attributes keyed by the layer's field names.</summary>
        public List<JObject> Rows { get; } = new List<JObject>();
        public long NextObjectId { get; set; } = 1;
        public string ObjectIdField => Fields.Find(f => f.Type == "esriFieldTypeOID")?.Name;
        public string GlobalIdField => Fields.Find(f => f.Type == "esriFieldTypeGlobalID")?.Name;

        public string FieldName(string name) => Fields.Find(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Name;

        /// <summary>The attributes renamed to the layer's field names; attributes with no field are dropped.</summary>
        internal JObject SchemaAttributes(JObject attributes)
        {
            JObject result = new JObject();
            foreach (JProperty property in attributes?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                string field = FieldName(property.Name);
                if (field != null)
                {
                    result[field] = property.Value.DeepClone();
                }
            }
            return result;
        }

        internal JObject Find(string key, bool byGlobalId)
        {
            return Rows.Find(r => byGlobalId ? SameGlobalId((string)r["attributes"][GlobalIdField], key) : (string)r["attributes"][ObjectIdField] == key);
        }

        private static bool SameGlobalId(string a, string b)
        {
            return Guid.TryParse(a, out Guid ga) && Guid.TryParse(b, out Guid gb) && ga == gb;
        }
    }

    public class HostedField
    {
        public string Name { get; set; }
        /// <summary>esriFieldTypeString, esriFieldTypeOID, esriFieldTypeGlobalID, ...</summary>
        public string Type { get; set; }
        public string Alias { get; set; }
    }
}
