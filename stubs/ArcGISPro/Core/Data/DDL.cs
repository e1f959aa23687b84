// Stand-in for ArcGIS Pro: schema descriptions and the SchemaBuilder that creates tables and feature classes in the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Geometry;

namespace ArcGIS.Core.Data.DDL
{
    public class FieldDescription
    {
        public FieldDescription(string name, FieldType fieldType)
        {
            Name = name; FieldType = fieldType;
        }

        public string Name { get; set; }
        public string AliasName { get; set; }
        public FieldType FieldType { get; set; }
        public int Length { get; set; }

        public static FieldDescription CreateObjectIDField() => new FieldDescription("OBJECTID", FieldType.OID);

        public static FieldDescription CreateGlobalIDField() => new FieldDescription("GlobalID", FieldType.GlobalID);

        public static FieldDescription CreateStringField(string name, int length) => new FieldDescription(name, FieldType.String) { Length = length };

        internal Field ToField() => new Field(Name, AliasName, FieldType, Length);
    }

    public class ShapeDescription
    {
        public ShapeDescription(GeometryType geometryType, SpatialReference spatialReference)
        {
            GeometryType = geometryType; SpatialReference = spatialReference;
        }

        public GeometryType GeometryType { get; }
        public SpatialReference SpatialReference { get; }
        public bool HasZ { get; set; }
    }

    public abstract class Description
    {
        public string Name { get; protected set; }
    }

    public class TableDescription : Description
    {
        public TableDescription(string name, IEnumerable<FieldDescription> fieldDescriptions)
        {
            Name = name; FieldDescriptions = fieldDescriptions.ToList();
        }

        public string AliasName { get; set; }
        public IReadOnlyList<FieldDescription> FieldDescriptions { get; }
    }

    public class FeatureClassDescription : TableDescription
    {
        public FeatureClassDescription(string name, IEnumerable<FieldDescription> fieldDescriptions, ShapeDescription shapeDescription) : base(name, fieldDescriptions)
        {
            ShapeDescription = shapeDescription;
        }

        public ShapeDescription ShapeDescription { get; }
    }

    /// <summary>Collects create and delete operations; Build applies them all, or none when one of them fails.</summary>
    public class SchemaBuilder
    {
        private readonly Geodatabase _geodatabase;
        private readonly List<(bool create, Description description)> _operations = new List<(bool, Description)>();
        private readonly List<string> _errors = new List<string>();

        public SchemaBuilder(Geodatabase geodatabase) { _geodatabase = geodatabase; }

        public IReadOnlyList<string> ErrorMessages => _errors;

        public void Create(TableDescription tableDescription) => _operations.Add((true, tableDescription));

        public void Delete(Description description) => _operations.Add((false, description));

        public bool Build()
        {
            _errors.Clear();
            GdbStore store = _geodatabase.Store;
            lock (GdbStore.Sync)
            {
                var names = new HashSet<string>(store.Tables.Select(t => t.Name).Concat(store.Relationships.Select(r => r.Name)), StringComparer.OrdinalIgnoreCase);
                foreach (var (create, description) in _operations)
                {
                    if (string.IsNullOrWhiteSpace(description.Name))
                        _errors.Add("A dataset name is empty.");
                    else if (create && !names.Add(description.Name))
                        _errors.Add($"The dataset '{description.Name}' already exists.");
                    else if (!create && !names.Remove(description.Name))
                        _errors.Add($"The dataset '{description.Name}' does not exist.");
                    else if (create && description is TableDescription td)
                    {
                        var dup = td.FieldDescriptions.GroupBy(f => f.Name, StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1);
                        if (dup != null)
                            _errors.Add($"The field '{dup.Key}' appears twice in '{td.Name}'.");
                    }
                }
                if (_errors.Count > 0)
                    return false;

                foreach (var (create, description) in _operations)
                {
                    if (!create)
                    {
                        store.Tables.RemoveAll(t => string.Equals(t.Name, description.Name, StringComparison.OrdinalIgnoreCase));
                        store.Relationships.RemoveAll(r => string.Equals(r.Name, description.Name, StringComparison.OrdinalIgnoreCase));
                        continue;
                    }
                    var td = (TableDescription)description;
                    var data = new TableData { Name = td.Name, AliasName = td.AliasName ?? td.Name };
                    data.Fields.AddRange(td.FieldDescriptions.Select(f => f.ToField()));
                    if (td is FeatureClassDescription fcd)
                    {
                        data.IsFeatureClass = true;
                        data.ShapeType = fcd.ShapeDescription.GeometryType;
                        data.SpatialReference = fcd.ShapeDescription.SpatialReference;
                        data.HasZ = fcd.ShapeDescription.HasZ;
                        data.Fields.Add(new Field("Shape", "Shape", FieldType.Geometry, 0));
                    }
                    store.Tables.Add(data);
                }
                _operations.Clear();
                return true;
            }
        }
    }
}
