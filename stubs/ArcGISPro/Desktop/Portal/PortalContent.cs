// Stand-in for ArcGIS Pro: portal content (user content, folders, items, portal info) read from the portal's JSON.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ArcGIS.Desktop.Core.Portal
{
    public class JsonWrapper
    {
        public JsonWrapper(string rawJson) { RawJson = rawJson; }
        public string RawJson { get; }
    }

    public class PortalInfo
    {
        public PortalInfo(string rawJson)
        {
            var json = JObject.Parse(rawJson);
            IsPortal = (bool?)json["isPortal"] ?? false;
        }

        public bool IsPortal { get; }

        public static implicit operator PortalInfo(JsonWrapper wrapper) => wrapper == null ? null : new PortalInfo(wrapper.RawJson);
    }

    public class PortalUserContent
    {
        internal PortalUserContent(JObject json)
        {
            PortalFolders = (json["folders"] as JArray ?? new JArray()).OfType<JObject>().Select(f => new PortalFolder(f)).ToList();
            PortalItems = (json["items"] as JArray ?? new JArray()).OfType<JObject>().Select(i => new PortalItem(i)).ToList();
        }

        public IReadOnlyList<PortalFolder> PortalFolders { get; }
        public IReadOnlyList<PortalItem> PortalItems { get; }
    }

    public class PortalFolder
    {
        internal PortalFolder(JObject json)
        {
            ID = (string)json["id"];
            Name = (string)json["title"];
        }

        public string ID { get; }
        public string FolderID => ID;
        public string Name { get; }
    }

    public class PortalItem
    {
        internal PortalItem(JObject json)
        {
            ID = (string)json["id"];
            // Name takes the title first; ArcGIS Pro keeps Title and Name as separate properties.
            Name = (string)json["title"] ?? (string)json["name"];
            Type = (string)json["type"];
            Url = (string)json["url"];
            ItemTags = (json["tags"] as JArray ?? new JArray()).Select(t => (string)t).ToList();
        }

        public string ID { get; }
        public string Name { get; }
        public string Type { get; }
        public string Url { get; }
        public IReadOnlyList<string> ItemTags { get; }
    }
}
