// Stand-in for ArcGIS Pro: the portal manager and its portals, which talk to the portal URL they are given over HTTP.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ArcGIS.Desktop.Core.Events;
using ArcGIS.Desktop.Core.Portal;
using Newtonsoft.Json.Linq;

namespace ArcGIS.Desktop.Core
{
    public class ArcGISPortalManager
    {
        private readonly List<ArcGISPortal> _portals = new List<ArcGISPortal>();
        private ArcGISPortal _active;

        public static ArcGISPortalManager Current { get; } = new ArcGISPortalManager();

        public IReadOnlyList<ArcGISPortal> GetPortals() { lock (_portals) return _portals.ToList(); }

        public ArcGISPortal GetPortal(Uri portalUri)
        {
            lock (_portals) return _portals.FirstOrDefault(p => p.PortalUri == portalUri);
        }

        public ArcGISPortal GetActivePortal() => _active;

        /// <summary>Adds the portal at the URL (or returns the one already there).</summary>
        public ArcGISPortal AddPortal(Uri portalUri)
        {
            lock (_portals)
            {
                var portal = _portals.FirstOrDefault(p => p.PortalUri == portalUri);
                if (portal == null) _portals.Add(portal = new ArcGISPortal(portalUri));
                return portal;
            }
        }

        public void SetActivePortal(ArcGISPortal portal)
        {
            _active = portal;
            ActivePortalChangedEvent.Publish(new ActivePortalChangedEventArgs(portal));
        }
    }

    public class ArcGISPortal
    {
        private string _user;
        private string _token;

        internal ArcGISPortal(Uri portalUri) { PortalUri = portalUri; }

        public Uri PortalUri { get; }

        /// <summary>Stand-in for the sign-in: the portal keeps the user name and token it is given.
        /// A null user signs off.</summary>
        public void SignOn(string userName, string token)
        {
            _user = userName;
            _token = userName == null ? null : token;
            PortalSignOnChangedEvent.Publish(new PortalSignOnChangedEventArgs(this, IsSignedOn()));
        }

        public bool IsSignedOn() => !string.IsNullOrEmpty(_user);
        public string GetSignOnUsername() => _user;
        public string GetToken() => _token;

        /// <summary>The REST url under the portal: {portal}/sharing/rest/{path}?f=json[&amp;token=...].</summary>
        internal string RestUrl(string path)
        {
            string url = PortalUri.ToString().TrimEnd('/') + "/sharing/rest/" + path + "?f=json";
            return string.IsNullOrEmpty(_token) ? url : url + "&token=" + Uri.EscapeDataString(_token);
        }

        internal static async Task<JObject> GetJsonAsync(string url)
        {
            HttpResponseMessage response = await EsriHttpClient.Shared.GetAsync(url);
            response.EnsureSuccessStatusCode();
            var json = JObject.Parse(await response.Content.ReadAsStringAsync());
            if (json["error"] is JObject error)
                throw new HttpRequestException((string)error["message"] ?? "portal error");
            return json;
        }

        /// <summary>The user's root content (with its folders) or, given a folder id, that folder's items.</summary>
        public async Task<PortalUserContent> GetUserContentAsync(string user, string folderId = null)
        {
            string path = "content/users/" + Uri.EscapeDataString(user ?? "");
            if (!string.IsNullOrEmpty(folderId)) path += "/" + Uri.EscapeDataString(folderId);
            return new PortalUserContent(await GetJsonAsync(RestUrl(path)));
        }

        public async Task<JsonWrapper> GetPortalInfoAsync()
        {
            return new JsonWrapper((await GetJsonAsync(RestUrl("portals/self"))).ToString());
        }
    }
}
