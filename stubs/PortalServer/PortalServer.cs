// Stand-in for the ArcGIS portal's REST API (sharing/rest: self, content, items, publish), kept in memory, for tests.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PortalStandIn
{
    /// <summary>
    /// An in-memory portal on 127.0.0.1. The portal answers under PortalUrl (BaseUrl + "portal/"),
    /// its hosted feature services under BaseUrl + "server/rest/services/NAME/FeatureServer" and
    /// their admin endpoints under "server/rest/admin/services/...". Any token is accepted.
    /// Requests are handled one at a time.
    /// </summary>
    public sealed partial class PortalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly object gate = new object();
        private readonly bool enterprise;
        private readonly Dictionary<string, string> jobs = new Dictionary<string, string>();     // publish job id -> service item id
        private readonly Dictionary<string, byte[]> uploads = new Dictionary<string, byte[]>();  // service upload id -> file

        /// <param name="port">Port to bind on 127.0.0.1; 0 picks a free one.</param>
        /// <param name="enterprise">true answers as an ArcGIS Enterprise portal (isPortal, lower-case field names), false as ArcGIS Online.</param>
        public PortalServer(int port = 0, bool enterprise = false)
        {
            this.enterprise = enterprise;
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "PortalServer" }.Start();
        }

        #region State

        public string BaseUrl { get; }
        /// <summary>The portal URL, ending with '/', for the settings and the stand-in ArcGISPortal.PortalUri.</summary>
        public string PortalUrl => BaseUrl + "portal/";
        /// <summary>The organization id answered by portals/self.</summary>
        public string OrganizationId { get; } = Guid.NewGuid().ToString("N").Substring(0, 16);
        /// <summary>The signed-in user that portals/self names.</summary>
        public string UserName { get; set; } = "portaluser";
        public List<StoredFolder> Folders { get; } = new List<StoredFolder>();
        public List<StoredItem> Items { get; } = new List<StoredItem>();
        public List<HostedService> Services { get; } = new List<HostedService>();

        public StoredItem FindItem(string id) => Items.Find(i => i.Id == id);

        #endregion

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }

        #region HTTP

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                object answer;
                try
                {
                    lock (gate)
                    {
                        answer = Route(context.Request);
                    }
                }
                catch (Exception ex)
                {
                    answer = Error(500, ex.Message);
                }
                byte[] body = answer as byte[] ?? Encoding.UTF8.GetBytes(answer as string ?? ((JToken)answer).ToString(Formatting.None));
                context.Response.ContentType = answer is byte[] ? "application/octet-stream" : "application/json; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>Query string and form fields (url-encoded or multipart); a multipart file goes into file/fileName.</summary>
        private static NameValueCollection ReadFields(HttpListenerRequest request, out byte[] file, out string fileName)
        {
            file = null;
            fileName = null;
            NameValueCollection fields = HttpUtility.ParseQueryString(request.Url.Query);
            MemoryStream buffer = new MemoryStream();
            request.InputStream.CopyTo(buffer);
            string type = request.ContentType ?? string.Empty;
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                // Latin-1 keeps every byte as one char, so file bytes survive the string split.
                string boundary = "--" + Regex.Match(type, "boundary=\"?([^\";]+)").Groups[1].Value;
                foreach (string part in Encoding.Latin1.GetString(buffer.ToArray()).Split(boundary))
                {
                    int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    if (split < 0)
                    {
                        continue;
                    }
                    string head = part.Substring(0, split);
                    string value = part.Substring(split + 4);
                    value = value.EndsWith("\r\n", StringComparison.Ordinal) ? value.Substring(0, value.Length - 2) : value;
                    string name = Regex.Match(head, "(?:^|[;\\s])name=\"?([^\";\\r\\n]+)").Groups[1].Value;
                    Match fileMatch = Regex.Match(head, "filename=\"?([^\";\\r\\n]+)");
                    if (fileMatch.Success)
                    {
                        file = Encoding.Latin1.GetBytes(value);
                        fileName = fileMatch.Groups[1].Value;
                    }
                    else
                    {
                        fields[name] = Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(value));
                    }
                }
            }
            else if (buffer.Length > 0)
            {
                fields.Add(HttpUtility.ParseQueryString(Encoding.UTF8.GetString(buffer.ToArray())));
            }
            return fields;
        }

        private object Route(HttpListenerRequest request)
        {
            NameValueCollection fields = ReadFields(request, out byte[] file, out string fileName);
            // The add-in joins PortalUri and "/sharing/..." into "//"; empty segments are dropped.
            string[] path = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            if (path.Length > 1 && path[0] == "portal" && path[1] == "sharing")
            {
                return Sharing(path.Skip(path.Length > 2 && path[2] == "rest" ? 3 : 2).ToArray(), fields, file, fileName);
            }
            if (path.Length > 4 && path[0] == "server" && path[1] == "rest")
            {
                bool admin = path[2] == "admin";
                int at = admin ? 3 : 2;
                if (path.Length > at + 2 && path[at] == "services" && path[at + 2] == "FeatureServer")
                {
                    HostedService service = Services.Find(s => s.Name.Equals(path[at + 1], StringComparison.OrdinalIgnoreCase));
                    if (service == null)
                    {
                        return Error(404, "Service not found.");
                    }
                    return FeatureServer(service, admin, path.Skip(at + 3).ToArray(), fields, file, fileName);
                }
            }
            return Error(400, "Invalid URL");
        }

        private static JObject Error(int code, string message)
        {
            return new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message, ["details"] = new JArray() } };
        }

        #endregion

        #region Sharing

        private object Sharing(string[] path, NameValueCollection fields, byte[] file, string fileName)
        {
            if (path.Length >= 2 && path[0] == "portals")
            {
                // Only the name field is checked here. A service type sent with the request, which
                // a real portal takes into account, is ignored.
                if (path[^1] == "isServiceNameAvailable")
                {
                    bool taken = Services.Any(s => s.Name.Equals(fields["name"], StringComparison.OrdinalIgnoreCase));
                    return new JObject { ["available"] = !string.IsNullOrEmpty(fields["name"]) && !taken };
                }
                if (path[1] == "self")
                {
                    // A real portal returns many more properties here, and it reports the
                    // signed-in user's actual role; this stub gives only these few, with the role
                    // always org_admin whatever UserName is set to.
                    return new JObject
                    {
                        ["id"] = OrganizationId,
                        ["name"] = "Portal stand-in",
                        ["isPortal"] = enterprise,
                        ["portalHostname"] = new Uri(BaseUrl).Authority + "/portal",
                        ["user"] = new JObject { ["username"] = UserName, ["role"] = "org_admin", ["orgId"] = OrganizationId }
                    };
                }
            }
            if (path.Length >= 3 && path[0] == "content" && path[1] == "items")
            {
                // Any caller gets any stored item here, whoever owns it, while a real portal
                // checks the item's sharing against the caller.
                StoredItem item = FindItem(path[2]);
                if (item == null)
                {
                    return Error(400, "Item does not exist or is inaccessible.");
                }
                if (path.Length > 3 && path[3] == "data")
                {
                    return (object)item.Text ?? item.File ?? (object)string.Empty;
                }
                return ItemJson(item);
            }
            if (path.Length >= 3 && path[0] == "content" && path[1] == "users")
            {
                return UserContent(path[2], path.Skip(3).ToArray(), fields, file, fileName);
            }
            return Error(400, "Invalid URL");
        }

        private object UserContent(string user, string[] path, NameValueCollection fields, byte[] file, string fileName)
        {
            int at = 0;
            StoredFolder folder = null;
            if (path.Length > 0 && !new[] { "items", "createFolder", "addItem", "publish" }.Contains(path[0]))
            {
                folder = Folders.Find(f => f.Id == path[0]);
                if (folder == null)
                {
                    return Error(400, "Folder not found.");
                }
                at = 1;
            }
            string operation = path.Length > at ? path[at] : null;
            switch (operation)
            {
                case null:
                    JObject listing = new JObject
                    {
                        ["username"] = user,
                        ["currentFolder"] = folder == null ? null : FolderJson(folder),
                        ["items"] = new JArray(Items.Where(i => i.Owner == user && i.FolderId == folder?.Id).Select(ItemJson))
                    };
                    if (folder == null)
                    {
                        listing["folders"] = new JArray(Folders.Where(f => f.Owner == user).Select(FolderJson));
                    }
                    return listing;

                case "createFolder":
                    string title = fields["title"];
                    if (string.IsNullOrEmpty(title) || Folders.Any(f => f.Owner == user && f.Title == title))
                    {
                        return Error(400, "Unable to create folder. Folder title '" + title + "' not available.");
                    }
                    StoredFolder created = new StoredFolder { Id = NewId(), Title = title, Owner = user };
                    Folders.Add(created);
                    return new JObject { ["success"] = true, ["folder"] = FolderJson(created) };

                case "delete":
                    if (folder == null)
                    {
                        return Error(400, "Invalid URL");
                    }
                    if (Items.Any(i => i.FolderId == folder.Id && i.Protected))
                    {
                        return Error(400, "Unable to delete folder. It holds items with delete protection turned on.");
                    }
                    foreach (StoredItem inFolder in Items.Where(i => i.FolderId == folder.Id).ToList())
                    {
                        RemoveItem(inFolder);
                    }
                    Folders.Remove(folder);
                    return new JObject { ["success"] = true, ["folder"] = FolderJson(folder) };

                case "addItem":
                    if (string.IsNullOrEmpty(fields["title"]) || string.IsNullOrEmpty(fields["type"]))
                    {
                        return Error(400, "Item title and type are required.");
                    }
                    StoredItem added = new StoredItem { Id = NewId(), Owner = user, FolderId = folder?.Id, File = file, Name = fileName };
                    SetItemFields(added, fields);
                    Items.Add(added);
                    return new JObject { ["success"] = true, ["id"] = added.Id, ["folder"] = folder?.Id };

                case "publish":
                    return Publish(user, folder, fields);

                case "items":
                    StoredItem item = path.Length > at + 1 ? FindItem(path[at + 1]) : null;
                    string itemOperation = path.Length > at + 2 ? path[at + 2] : null;
                    if (itemOperation == "status")
                    {
                        // A job that is not known, or whose item is gone, reads as failed.
                        bool done = item != null && jobs.TryGetValue(fields["jobId"] ?? string.Empty, out string jobItem) && jobItem == item.Id;
                        return new JObject { ["status"] = done ? "completed" : "failed", ["statusMessage"] = done ? "completed" : "Job not found.", ["itemId"] = item?.Id };
                    }
                    if (item == null || item.Owner != user)
                    {
                        return Error(400, "Item does not exist or is inaccessible.");
                    }
                    switch (itemOperation)
                    {
                        case "update":
                            SetItemFields(item, fields);
                            return new JObject { ["success"] = true, ["id"] = item.Id };
                        case "protect":
                        case "unprotect":
                            item.Protected = itemOperation == "protect";
                            return new JObject { ["success"] = true };
                        case "delete":
                            if (item.Protected)
                            {
                                return Error(400, "Unable to delete item. Delete protection is turned on.");
                            }
                            RemoveItem(item);
                            return new JObject { ["success"] = true, ["itemId"] = item.Id };
                        case null:
                            return ItemJson(item);
                    }
                    break;
            }
            return Error(400, "Invalid URL");
        }

        /// <summary>Publishes a file geodatabase item as a hosted feature service; the job completes at once.</summary>
        private JObject Publish(string user, StoredFolder folder, NameValueCollection fields)
        {
            StoredItem source = FindItem(fields["itemId"] ?? string.Empty);
            JObject parameters = JObject.Parse(fields["publishParameters"] ?? "{}");
            string name = (string)parameters["name"];
            JObject result = new JObject { ["type"] = "Feature Service" };
            try
            {
                if (source == null || source.File == null)
                {
                    throw new InvalidOperationException("Item does not exist or is inaccessible.");
                }
                // Only file geodatabases can be published by this stub, while a real portal also
                // publishes other uploaded file types such as shapefiles and CSV files.
                if (fields["fileType"] != "fileGeodatabase")
                {
                    throw new InvalidOperationException("Unsupported file type: " + fields["fileType"]);
                }
                if (string.IsNullOrEmpty(name) || Services.Any(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new InvalidOperationException("Service name '" + name + "' already exists for '" + OrganizationId + "'.");
                }
                HostedService service = new HostedService { Name = name, Layers = FileGdbSchema.Read(source.File, enterprise) };
                service.Url = BaseUrl + "server/rest/services/" + name + "/FeatureServer";
                service.Definition["serviceDescription"] = (string)parameters["description"] ?? string.Empty;
                service.Definition["copyrightText"] = (string)parameters["copyrightText"] ?? string.Empty;
                StoredItem serviceItem = new StoredItem { Id = NewId(), Owner = user, FolderId = folder?.Id, Title = name, Name = name, Type = "Feature Service", Url = service.Url };
                service.ItemId = serviceItem.Id;
                Services.Add(service);
                Items.Add(serviceItem);
                if (fields["deleteSourceItemUponCompletion"] == "true")
                {
                    Items.Remove(source);
                }
                string jobId = NewId();
                jobs[jobId] = serviceItem.Id;
                result["serviceurl"] = service.Url;
                result["encodedServiceURL"] = service.Url;
                result["serviceItemId"] = serviceItem.Id;
                result["jobId"] = jobId;
                result["size"] = source.File.Length;
            }
            catch (Exception ex)
            {
                result["success"] = false;
                result["error"] = new JObject { ["code"] = 400, ["message"] = ex.Message };
            }
            return new JObject { ["services"] = new JArray(result) };
        }

        private void RemoveItem(StoredItem item)
        {
            Items.Remove(item);
            Services.RemoveAll(s => s.ItemId == item.Id);
        }

        private static void SetItemFields(StoredItem item, NameValueCollection fields)
        {
            item.Title = fields["title"] ?? item.Title;
            item.Type = fields["type"] ?? item.Type;
            item.Description = fields["description"] ?? item.Description;
            item.Snippet = fields["snippet"] ?? item.Snippet;
            item.Tags = fields["tags"] ?? item.Tags;
            item.Url = fields["url"] ?? item.Url;
            item.Text = fields["text"] ?? item.Text;
            item.SpatialReference = fields["spatialReference"] ?? item.SpatialReference;
            item.Protected = fields["protected"] != null ? fields["protected"] == "true" : item.Protected;
        }

        private static JObject FolderJson(StoredFolder folder)
        {
            return new JObject { ["username"] = folder.Owner, ["id"] = folder.Id, ["title"] = folder.Title };
        }

        private static JObject ItemJson(StoredItem item)
        {
            // A real portal item also carries properties such as created, modified and access,
            // which this stub leaves out.
            return new JObject
            {
                ["id"] = item.Id,
                ["owner"] = item.Owner,
                ["ownerFolder"] = item.FolderId,
                ["title"] = item.Title,
                ["name"] = item.Name,
                ["type"] = item.Type,
                ["url"] = item.Url,
                ["description"] = item.Description,
                ["snippet"] = item.Snippet,
                ["tags"] = new JArray((item.Tags ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)),
                ["protected"] = item.Protected
            };
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        #endregion
    }

    public class StoredFolder
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Owner { get; set; }
    }

    public class StoredItem
    {
        public string Id { get; set; }
        public string Owner { get; set; }
        /// <summary>null for the user's root folder.</summary>
        public string FolderId { get; set; }
        public string Title { get; set; }
        /// <summary>The uploaded file's name, or the service name of a feature service item.</summary>
        public string Name { get; set; }
        public string Type { get; set; }
        public string Url { get; set; }
        public string Description { get; set; }
        public string Snippet { get; set; }
        public string Tags { get; set; }
        /// <summary>The item data sent as "text" (web map, dashboard and app JSON).</summary>
        public string Text { get; set; }
        public byte[] File { get; set; }
        public string SpatialReference { get; set; }
        public bool Protected { get; set; }
    }
}
