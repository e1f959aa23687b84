/*
 * Runs the add-in's publish and sync code end to end against a PortalServer that records folders,
 * items and hosted services, then checks what that server holds. PortalSession sets up what a
 * publish needs: the shipped template files, the module's HttpClient (set by reflection), a
 * signed-on active portal, the MainModule statics and a workspace with imported projects. Its
 * Dispose puts the settings and statics back, so each test owns that shared static state while it
 * runs. Each test starts a session and calls PublishAsync, which creates a folder and then calls
 * PublishContentAsync. The sync tests read the portal list only after publishing, then pass both
 * lists to SynchronizeUpdateContentAsync and inspect the items' JSON text and the service layer
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PortalStandIn;
using Xunit;
using Settings = RiMAP.Properties.Settings;

namespace RiMAP.Tests
{
    /// <summary>
    /// Publishing to a portal and synchronising with it (PortalLibrary.PublishContentAsync,
    /// SynchronizeUpdateContentAsync), run against the portal stand-in with a workspace that the
    /// add-in's own import code filled.
    /// </summary>
    public class PortalTests
    {
        // Every file under Resources\ and Templates\ that the publish and the edits builders open.
        private static readonly string[] ShippedPaths =
        {
            @"Resources\rm.gdb.zip", @"Resources\thumbnail.png",
            @"Templates\FeatureService\fs_publish_parameters.json", @"Templates\FeatureService\fl_project_definition.json",
            @"Templates\FeatureService\fl_extent_definition.json", @"Templates\FeatureService\fl_location_definition.json",
            @"Templates\FeatureService\fl_overview_definition.json", @"Templates\FeatureService\fl_trajectory_definition.json",
            @"Templates\WebMap\webmap_item.json", @"Templates\WebMap\webmap_item_data.json",
            @"Templates\WebMap\searcher_webmap_item.json", @"Templates\WebMap\searcher_webmap_item_data.json",
            @"Templates\Dashboard\dashboard_item.json", @"Templates\Dashboard\dashboard_item_data.json", @"Templates\Dashboard\dashboard_item_data_Ent.json",
            @"Templates\Dashboard\status_dashboard_item.json", @"Templates\Dashboard\status_dashboard_item_data.json", @"Templates\Dashboard\status_dashboard_item_data_Ent.json",
            @"Templates\SearcherApp\searcher_webapp_item.json", @"Templates\SearcherApp\searcher_webapp_item_data.json", @"Templates\SearcherApp\searcher_webapp_item_data_Ent.json"
        };

        // The settings the portal jobs write, restored after each test.
        private static readonly string[] SettingNames =
        {
            "RiMAP_Portal_Url", "RiMAP_FeatureService_Url", "RiMAP_FeatureService_Link", "RiMAP_FeatureService_Name",
            "RiMAP_ProjectsDashboard_Link", "RiMAP_SearcherWebApp_Link", "RiMAP_StatusDashboard_Link"
        };

        /// <summary>
        /// Reflection handle on MainModule's private static _httpClient. Sessions and
        /// SyncEditsTests set a fresh HttpClient before any portal call and set null on Dispose. If
        /// the field is renamed, GetField returns null and every SetValue call throws a
        /// NullReferenceException.
        /// </summary>
        internal static readonly FieldInfo HttpClientField = typeof(MainModule).GetField("_httpClient", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// A signed-in portal (the stand-in) and a workspace with imported projects, with the
        /// MainModule statics and settings as the add-in holds them when the DM window publishes.
        /// </summary>
        private sealed class PortalSession : IDisposable
        {
            /// <summary>
            /// Snapshot of each setting in SettingNames, taken when the session is constructed,
            /// before SetUpAsync or a publish writes them; Dispose writes these values back and
            /// saves.
            /// </summary>
            private readonly Dictionary<string, object> savedSettings = SettingNames.ToDictionary(n => n, n => Settings.Default[n]);
            /// <summary>
            /// The portal that was active before the session replaced it, made active again in
            /// Dispose.
            /// </summary>
            private readonly ArcGISPortal previousPortal = ArcGISPortalManager.Current.GetActivePortal();

            /// <summary>
            /// Each session gets its own PortalServer, so folders, items and services never carry
            /// over between tests; Dispose releases it.
            /// </summary>
            internal PortalServer Server { get; } = new PortalServer();
            internal ArcGISPortal Portal { get; private set; }
            internal TestWorkspace Workspace { get; private set; }
            /// <summary>
            /// Taken from a new CancelableProgressorSource that nothing here cancels, so the
            /// publish and sync jobs run to their end.
            /// </summary>
            internal CancelableProgressor Progressor { get; } = new CancelableProgressorSource().Progressor;
            /// <summary>
            /// Visibility choices keyed by ProjectId, passed to publish and sync;
            /// LocalProjectsAsync sets every local project to 1 in both this map and Searcher.
            /// </summary>
            internal Dictionary<Guid, short> Dashboard { get; } = new Dictionary<Guid, short>();
            internal Dictionary<Guid, short> Searcher { get; } = new Dictionary<Guid, short>();

            /// <summary>
            /// A constructor cannot await, so setup runs here. If SetUpAsync throws, the partly
            /// built session is disposed first, which restores settings and statics before the
            /// exception reaches the test.
            /// </summary>
            internal static async Task<PortalSession> StartAsync(params string[] projectNames)
            {
                // The field initialisers run here, so settings and the previous portal are
                // captured before anything is changed.
                PortalSession session = new PortalSession();
                try
                {
                    await session.SetUpAsync(projectNames);
                }
                catch
                {
                    session.Dispose();
                    throw;
                }
                return session;
            }

            private async Task SetUpAsync(string[] projectNames)
            {
                // Each shipped file is copied to the backslash path the publish and edits builders
                // open.
                foreach (string path in ShippedPaths)
                    ShippedFiles.Place(path);
                // The module's Initialize makes the one HttpClient the portal calls use.
                HttpClientField.SetValue(null, new HttpClient());
                // The server's URL is registered and signed on with the server's user name and a
                // random token string, then made the active portal.
                Portal = ArcGISPortalManager.Current.AddPortal(new Uri(Server.PortalUrl));
                Portal.SignOn(Server.UserName, "token-" + Guid.NewGuid().ToString("N"));
                ArcGISPortalManager.Current.SetActivePortal(Portal);
                // The portal URL setting and SelectedPortal point at this server; FSlayers is
                // cleared so layers read by an earlier test do not leak in.
                Settings.Default.RiMAP_Portal_Url = Server.PortalUrl;
                MainModule.SelectedPortal = Portal;
                MainModule.FSlayers.Clear();
                Workspace = await TestWorkspace.CreateAsync();
                MainModule.WorkspaceFolder = Workspace.Folder;
                // Projects are placed one degree apart eastwards: i = 0 gives (16, 48), i = 1
                // gives (17, 48). The sync test relies on Gamma at (20, 50) lying east of both.
                for (int i = 0; i < projectNames.Length; i++)
                    await Workspace.ImportProjectAsync(projectNames[i], (16.0 + i, 48.0));
                // The geodatabase is opened only after all imports. If SetLocalFeatureClassesAsync
                // returns false, Assert.True throws and StartAsync disposes the session.
                MainModule.LocalGeodatabase = await Workspace.OpenAsync();
                Assert.True(await UtilitiesLibrary.SetLocalFeatureClassesAsync(MainModule.LocalGeodatabase));
            }

            /// <summary>The local projects as the DM window reads them, each shown in the dashboard and the searcher.</summary>
            internal async Task<ObservableCollection<WelnenexProject>> LocalProjectsAsync()
            {
                // Entries are overwritten, never removed, so a project deleted locally keeps its 1
                // in both maps while every current project is flagged again.
                ObservableCollection<WelnenexProject> projects = await UtilitiesLibrary.GetRieglProjectsAsync(ConfigurationType.Local);
                foreach (WelnenexProject project in projects)
                {
                    Dashboard[project.ProjectId] = 1;
                    Searcher[project.ProjectId] = 1;
                }
                return projects;
            }

            /// <summary>The DM window's publish: a new "RiMAP" folder, then the content into it.</summary>
            internal async Task<Tuple<bool, string>> PublishAsync(string folderId = null)
            {
                // A null folderId creates a new "RiMAP" folder with the portal's token and uses
                // its id. Passing an id skips creation, which lets a test publish into a folder
                // the server does not have.
                if (folderId == null)
                {
                    var folder = await PortalLibrary.CreateFolder(Portal, "RiMAP", Portal.GetToken(), Progressor, MainModule.Log);
                    folderId = folder.folder.id;
                }
                // The local list is read after the folder exists, so its flags are in Dashboard
                // and Searcher before PublishContentAsync uses them.
                var local = await LocalProjectsAsync();
                // No status dashboard choices: ProjectStatusVisDM's Show_* setters reach the DM window's view model
                // (MainModule.DMsyncAvailable), which needs WPF.
                return await PortalLibrary.PublishContentAsync(new ObservableCollection<ProjectStatusVisDM>(), Dashboard, Searcher, Portal, local, folderId, Progressor, MainModule.Log);
            }

            /// <summary>
            /// The workspace and server go first. Then the saved settings are restored and saved,
            /// the previous portal is made active, and every MainModule static the jobs write is
            /// reset ("AGOL" portal type, empty ids and links, cleared FSlayers). The HttpClient
            /// field is nulled last.
            /// </summary>
            public void Dispose()
            {
                Workspace?.Dispose();
                Server.Dispose();
                foreach (var setting in savedSettings)
                    Settings.Default[setting.Key] = setting.Value;
                Settings.Default.Save();
                ArcGISPortalManager.Current.SetActivePortal(previousPortal);
                MainModule.SelectedPortal = null;
                MainModule.PortalType = "AGOL";
                MainModule.FSlayers.Clear();
                MainModule.WorkspaceFolder = null;
                // The chained assignment sets all three fields to the same empty string.
                MainModule.rimapFeatureServiceItemId = MainModule.rimapFeatureServiceName = MainModule.rimapFeatureServiceUrl = string.Empty;
                MainModule.rimapProjectsWebMapItemId = MainModule.rimapSearcherWebMapItemId = string.Empty;
                MainModule.rimapSearcherAppItemID = MainModule.rimapDashboardItemID = MainModule.rimapStatusDashboardItemID = string.Empty;
                MainModule.StatusDashboardLink = MainModule.DashboardLink = MainModule.FSLink = MainModule.WebAppLink = string.Empty;
                HttpClientField.SetValue(null, null);
            }
        }

        // A template placeholder, such as <MAP_WIDGET_ID> or <FEATURE_SERVICE_ITEM_ID>.
        private static readonly Regex Placeholder = new Regex("<[A-Za-z_]+>");

        /// <summary>
        /// Parses the stored text of the one item with this title; Single throws if no item, or
        /// several, share the title.
        /// </summary>
        private static JObject Data(PortalServer server, string title) =>
            JObject.Parse(server.Items.Single(i => i.Title == title).Text);

        /// <summary>
        /// Names from the project table layer's rows, sorted so the assertions do not depend on the
        /// order rows were added.
        /// </summary>
        private static List<string> ProjectNames(HostedService service) =>
            service.Layer(Settings.Default.RiMAP_Table_Name_Project).Rows.Select(r => (string)r["attributes"]["ProjectName"]).OrderBy(n => n).ToList();

        [Fact]
        public async Task Publish_PutsServiceRowsMapsDashboardsAndSearcherIntoTheFolder()
        {
            using PortalSession s = await PortalSession.StartAsync("Alpha", "Beta");

            // No folder id is given, so PublishAsync creates the "RiMAP" folder first.
            Tuple<bool, string> result = await s.PublishAsync();

            // The exact message is compared, so a change to PublishContentAsync's wording fails
            // here.
            Assert.Equal(new Tuple<bool, string>(true, "Publish Content completed successfully."), result);
            StoredFolder folder = Assert.Single(s.Server.Folders);
            Assert.Equal("RiMAP", folder.Title);
            // the uploaded geodatabase is gone; the six items are in the folder, protected
            Assert.Equal(new[] { "Dashboard", "Dashboard", "Feature Service", "Web Map", "Web Map", "Web Mapping Application" }, s.Server.Items.Select(i => i.Type).OrderBy(t => t));
            Assert.All(s.Server.Items, i => Assert.True(i.FolderId == folder.Id && i.Protected && i.Tags.Contains("RiMAPItem")));

            // Exactly one hosted service is expected; its URL must match its item's URL and the
            // URL the publish saved to settings.
            HostedService service = Assert.Single(s.Server.Services);
            Assert.Equal(s.Server.FindItem(service.ItemId).Url, service.Url);
            Assert.Equal(service.Url, Settings.Default.RiMAP_FeatureService_Url);
            Assert.Equal(new[] { "Alpha", "Beta" }, ProjectNames(service));
            // Each of the four related feature classes must also hold rows for both projects, not
            // only the project table.
            foreach (string name in new[] { Settings.Default.RiMAP_FeatureClass_Name_Trajectory, Settings.Default.RiMAP_FeatureClass_Name_Overview, Settings.Default.RiMAP_FeatureClass_Name_Extent, Settings.Default.RiMAP_FeatureClass_Name_Location })
                Assert.Equal(new[] { "Alpha", "Beta" }, service.Layer(name).Rows.Select(r => (string)r["attributes"]["ProjectName"]).OrderBy(n => n));
            // The publish must write an initial extent into the service definition; the sync test
            // later compares against it.
            Assert.NotNull(service.Definition["initialExtent"]);

            // every placeholder of the templates is replaced, by the ids of the items just made
            Assert.All(s.Server.Items.Where(i => i.Text != null), i => Assert.DoesNotMatch(Placeholder, i.Text));
            // Ids of the two web maps, which the dashboards and the searcher app must reference
            // after placeholder replacement.
            string projectsMap = s.Server.Items.Single(i => i.Title == "RiMAP Projects Web Map").Id;
            string searcherMap = s.Server.Items.Single(i => i.Title == "RiMAP Searcher Web Map").Id;
            JObject map = Data(s.Server, "RiMAP Projects Web Map");
            JToken overview = map["operationalLayers"].Single(l => (string)l["title"] == Settings.Default.RiMAP_FeatureLayer_Name_Overview);
            // A layer URL is the service URL, a slash and the layer id; for example, an overview
            // layer id of 0 gives ".../FeatureServer/0".
            Assert.Equal(service.Url + "/" + service.Layer(Settings.Default.RiMAP_FeatureClass_Name_Overview).Id, (string)overview["url"]);
            Assert.Equal(service.ItemId, (string)map["tables"][0]["itemId"]);
            Assert.Equal(service.Url + "/" + service.Layer(Settings.Default.RiMAP_Table_Name_Project).Id, (string)map["tables"][0]["url"]);
            JObject dashboard = Data(s.Server, "RiMAP Projects Dashboard");
            Assert.Equal(projectsMap, (string)dashboard["widgets"].Single(w => (string)w["type"] == "mapWidget")["itemId"]);
            // The JSONPath picks the widget named 'Number of Projects'; its first dataset's
            // layerId must equal the overview layer's id inside the projects web map.
            Assert.Equal((string)overview["id"], (string)dashboard.SelectToken("$.widgets[?(@.name == 'Number of Projects')].datasets[0].dataSource.layerId"));
            Assert.Contains(service.ItemId, dashboard.ToString());
            // The status dashboard's map widget shows the projects web map, not the searcher map.
            Assert.Equal(projectsMap, (string)Data(s.Server, "RiMAP Status Dashboard")["widgets"].Single(w => (string)w["type"] == "mapWidget")["itemId"]);
            JObject searcher = Data(s.Server, "RiMAP Searcher");
            // The searcher app names its web map twice, in map.itemId and in
            // map.appProxy.mapItemId, and both must hold the new id.
            Assert.Equal(searcherMap, (string)searcher["map"]["itemId"]);
            Assert.Equal(searcherMap, (string)searcher["map"]["appProxy"]["mapItemId"]);
            Assert.Contains((string)overview["id"], searcher.ToString());
            // The saved dashboard link is the server's portal URL with "apps/dashboards/" and the
            // item id appended directly.
            Assert.Equal(s.Server.PortalUrl + "apps/dashboards/" + s.Server.Items.Single(i => i.Title == "RiMAP Projects Dashboard").Id, Settings.Default.RiMAP_ProjectsDashboard_Link);
        }

        [Fact]
        public async Task Sync_AfterAProjectIsAddedAndOneRemovedLocally_ChangesThePortal()
        {
            using PortalSession s = await PortalSession.StartAsync("Alpha", "Beta");
            // A successful publish is a precondition; the sync works against the service it
            // created.
            Assert.True((await s.PublishAsync()).Item1);
            HostedService service = s.Server.Services.Single();
            // The extent's east edge is recorded before Gamma exists, so growth can be checked
            // after the sync.
            double xmax = (double)service.Definition["initialExtent"]["xmax"];
            await s.Workspace.ImportProjectAsync("Gamma", (20.0, 50.0));
            // Beta is removed from the local geodatabase by name, while the portal still holds it.
            await GeodataLibrary.DeleteProjectFromLocalDBAsync("Beta");
            // the DM window's two lists
            ObservableCollection<WelnenexProject> portal = await UtilitiesLibrary.GetRieglProjectsAsync(ConfigurationType.Portal);
            ObservableCollection<WelnenexProject> local = await s.LocalProjectsAsync();

            // The portal list (Alpha, Beta) and the local list (Alpha, Gamma) differ, so the sync
            // must add Gamma and delete Beta.
            Tuple<bool, string> result = await PortalLibrary.SynchronizeUpdateContentAsync(s.Portal, s.Dashboard, s.Searcher, portal, local, s.Progressor);

            Assert.Equal(new Tuple<bool, string>(true, "Content synchronized."), result);
            // The project table now matches the local list exactly.
            Assert.Equal(new[] { "Alpha", "Gamma" }, ProjectNames(service));
            Assert.Contains("Gamma", service.Layer(Settings.Default.RiMAP_FeatureClass_Name_Trajectory).Rows.Select(r => (string)r["attributes"]["ProjectName"]));
            // the removed project's related rows go with it
            Assert.All(service.Layers, l => Assert.DoesNotContain("Beta", l.Rows.Select(r => (string)r["attributes"]["ProjectName"])));
            // Gamma lies east of the others, so the service extent and the projects map reach further
            Assert.True((double)service.Definition["initialExtent"]["xmax"] > xmax);
            // The projects web map's viewpoint must take the same east edge as the service extent.
            Assert.Equal((double)service.Definition["initialExtent"]["xmax"], (double)Data(s.Server, "RiMAP Projects Web Map")["initialState"]["viewpoint"]["targetGeometry"]["xmax"]);
        }

        [Fact]
        public async Task Sync_WithMatchingLists_GoesThrough()
        {
            using PortalSession s = await PortalSession.StartAsync("Alpha", "Beta");
            Assert.True((await s.PublishAsync()).Item1);
            // Read straight after publishing, the portal list holds the same projects as the local
            // list.
            ObservableCollection<WelnenexProject> portal = await UtilitiesLibrary.GetRieglProjectsAsync(ConfigurationType.Portal);
            ObservableCollection<WelnenexProject> local = await s.LocalProjectsAsync();

            // the lists agree, as when only a status dashboard choice changed in the DM window
            Tuple<bool, string> result = await PortalLibrary.SynchronizeUpdateContentAsync(s.Portal, s.Dashboard, s.Searcher, portal, local, s.Progressor);

            // The same success message is returned when the lists agree, and the rows are left as
            // they were.
            Assert.Equal(new Tuple<bool, string>(true, "Content synchronized."), result);
            Assert.Equal(new[] { "Alpha", "Beta" }, ProjectNames(s.Server.Services.Single()));
        }

        [Fact]
        public async Task Publish_IntoAFolderThatIsGone_EndsWithThePortalsMessage()
        {
            using PortalSession s = await PortalSession.StartAsync("Alpha");

            // A 32-hex folder id that no folder on the server has; no CreateFolder call is made.
            Tuple<bool, string> result = await s.PublishAsync("0123456789abcdef0123456789abcdef");

            // The portal's error text is passed back as the message, and no item or service is
            // left behind.
            Assert.Equal(new Tuple<bool, string>(false, "Folder not found."), result);
            Assert.Empty(s.Server.Items);
            Assert.Empty(s.Server.Services);
            // The service URL setting is empty, so the failed publish recorded no service.
            Assert.Equal(string.Empty, Settings.Default.RiMAP_FeatureService_Url);
        }
    }
}
