/*
 * Builds and checks the edits JSON that GeodataLibrary produces for a sync or a publish, without
 * running a whole publish. The constructor places the five feature layer templates, fills
 * MainModule.FSlayers with fixed layer ids and adds a matching hosted service to the PortalServer.
 * It also points the feature service URL setting at that service and signs on a portal with the
 * module's HttpClient set, which is what GetDeleteIDs needs. Each test imports projects into a
 * fresh TestWorkspace through ImportAsync and builds portal lists with OnPortal. The returned
 * string is parsed as a JArray holding one entry per layer, with id, adds, updates and deletes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PortalStandIn;
using Xunit;
using Settings = RiMAP.Properties.Settings;

namespace RiMAP.Tests
{
    /// <summary>GeodataLibrary.CreateSyncEditsObjectAsync: the edits a sync sends, from local and portal project lists,
    /// and CreatePublishEditsObjectAsync, whose adds it builds on.</summary>
    public class SyncEditsTests : IDisposable
    {
        /// <summary>
        /// Each name fills fl_{name}_definition.json, so five template files are placed.
        /// </summary>
        private static readonly string[] FeatureDefinitions = { "project", "extent", "location", "overview", "trajectory" };

        /// <summary>
        /// A progressor that nothing here cancels.
        /// </summary>
        private readonly CancelableProgressor cp = new CancelableProgressorSource().Progressor;
        private readonly PortalServer server = new PortalServer();
        /// <summary>
        /// Read before the constructor overwrites the setting; Dispose writes it back.
        /// </summary>
        private readonly string savedServiceUrl = Settings.Default.RiMAP_FeatureService_Url;
        /// <summary>
        /// Set only by ImportAsync, so it stays null if a test never imports; Dispose uses ?. for
        /// that case.
        /// </summary>
        private TestWorkspace ws;

        public SyncEditsTests()
        {
            foreach (string name in FeatureDefinitions)
                ShippedFiles.Place($@"Templates\FeatureService\fl_{name}_definition.json");
            // The layers setupFSlayers reads from the published service, numbered as the service numbers them.
            Settings s = Settings.Default;
            // The ids are not in the order the edits list the layers: project 4, location 2,
            // trajectory 1, extent 3, overview 0. This shows the edits take each id from FSlayers
            // by name.
            MainModule.FSlayers.Clear();
            MainModule.FSlayers.AddRange(new[]
            {
                new PortalFeatureServiceLayer { name = s.RiMAP_FeatureClass_Name_Overview, id = 0 },
                new PortalFeatureServiceLayer { name = s.RiMAP_FeatureClass_Name_Trajectory, id = 1 },
                new PortalFeatureServiceLayer { name = s.RiMAP_FeatureClass_Name_Location, id = 2 },
                new PortalFeatureServiceLayer { name = s.RiMAP_FeatureClass_Name_Extent, id = 3 },
                new PortalFeatureServiceLayer { name = s.RiMAP_Table_Name_Project, id = 4 }
            });
            // The published service, signed in, that GetDeleteIDs asks for the removed projects' related rows.
            server.Services.Add(new HostedService { Name = "RiMAP", Layers = MainModule.FSlayers.Select(l => new HostedLayer { Id = l.id, Name = l.name }).ToList() });
            // The URL names the "RiMAP" service added above, so the delete lookups reach its
            // layers.
            s.RiMAP_FeatureService_Url = server.BaseUrl + "server/rest/services/RiMAP/FeatureServer";
            MainModule.SelectedPortal = ArcGISPortalManager.Current.AddPortal(new Uri(server.PortalUrl));
            MainModule.SelectedPortal.SignOn(server.UserName, "token-" + Guid.NewGuid().ToString("N"));
            // The HttpClient set here is nulled again in Dispose.
            PortalTests.HttpClientField.SetValue(null, new HttpClient());
        }

        public void Dispose()
        {
            ws?.Dispose();
            MainModule.FSlayers.Clear();
            server.Dispose();
            Settings.Default.RiMAP_FeatureService_Url = savedServiceUrl;
            MainModule.SelectedPortal = null;
            PortalTests.HttpClientField.SetValue(null, null);
        }

        // The workspace's projects as the DM window reads them (UtilitiesLibrary.GetRieglProjectsAsync, Local).
        private async Task<ObservableCollection<WelnenexProject>> ImportAsync(params string[] names)
        {
            // Projects lie one degree apart: names[0] at (16, 48), names[1] at (17, 48), and so
            // on.
            ws = await TestWorkspace.CreateAsync();
            for (int i = 0; i < names.Length; i++)
                await ws.ImportProjectAsync(names[i], (16.0 + i, 48.0));
            MainModule.LocalGeodatabase = await ws.OpenAsync();
            // The feature classes must be set before GetRieglProjectsAsync reads the local
            // projects.
            Assert.True(await UtilitiesLibrary.SetLocalFeatureClassesAsync(MainModule.LocalGeodatabase));
            return await UtilitiesLibrary.GetRieglProjectsAsync(ConfigurationType.Local);
        }

        // The portal's copy of a local project, as the portal reader fills it: shown in the dashboard and the searcher.
        private static WelnenexProject OnPortal(WelnenexProject local) => new WelnenexProject
        {
            Id = local.Id, ObjectId = local.ObjectId, ProjectId = local.ProjectId, ProjectName = local.ProjectName, ProjectType = local.ProjectType,
            RppLastModifiedDateTime = local.RppLastModifiedDateTime, TrajectoryCount = local.TrajectoryCount, AvInProjectsDash = 1, AvInSearcher = 1
        };

        /// <summary>
        /// Upper-case GUID in braces, as the edits write global ids;
        /// "0f8fad5b-d9cb-469f-a165-70867728950e" becomes "{0F8FAD5B-D9CB-469F-A165-70867728950E}".
        /// </summary>
        private static string Braced(Guid id) => "{" + id.ToString().ToUpper() + "}";

        // The attribute's distinct values over the features of one list (adds or updates), sorted.
        private static List<string> Values(JToken layer, string list, string attribute) =>
            layer[list].Select(f => (string)f["attributes"][attribute]).Distinct().OrderBy(v => v).ToList();

        /// <summary>
        /// Braced ids in sorted order, to compare with Values.
        /// </summary>
        private static List<string> Sorted(params Guid[] ids) => ids.Select(Braced).OrderBy(v => v).ToList();

        [Fact]
        public async Task ListsDiffer_GiveAddsUpdatesAndDeletes()
        {
            // Four local projects, one for each case a sync must tell apart.
            ObservableCollection<WelnenexProject> local = await ImportAsync("OnlyLocal", "Same", "Remodified", "Hidden");
            WelnenexProject onlyLocal = local.Single(p => p.ProjectName == "OnlyLocal"), same = local.Single(p => p.ProjectName == "Same");
            WelnenexProject remodified = local.Single(p => p.ProjectName == "Remodified"), hidden = local.Single(p => p.ProjectName == "Hidden");
            WelnenexProject portalRemodified = OnPortal(remodified);
            // An older modification time on the portal copy makes Remodified an update.
            portalRemodified.RppLastModifiedDateTime = "01/01/2020 00:00:00";
            // Exists only on the portal, so it must become a delete.
            WelnenexProject onlyOnPortal = new WelnenexProject { Id = 4, ObjectId = 9, ProjectId = Guid.NewGuid(), ProjectName = "OnlyOnPortal", AvInProjectsDash = 1, AvInSearcher = 1 };
            var portal = new ObservableCollection<WelnenexProject> { OnPortal(same), portalRemodified, OnPortal(hidden), onlyOnPortal };
            // "Hidden" is taken out of the dashboard in the DM window; the rest keep the default 1.
            var dashboard = new Dictionary<Guid, short> { { hidden.ProjectId, 0 } };

            // The searcher map is empty and the dashboard map holds only Hidden's 0; the projects
            // that are not listed keep the default 1.
            JArray edits = JArray.Parse(await GeodataLibrary.CreateSyncEditsObjectAsync(local, portal, dashboard, new Dictionary<Guid, short>(), cp));

            // project, location, trajectory, extent, overview, with the service's layer ids
            Assert.Equal(new[] { 4, 2, 1, 3, 0 }, edits.Select(e => (int)e["id"]));
            // The project table comes first.
            JToken project = edits[0];
            Assert.Equal(Sorted(onlyLocal.ProjectId), Values(project, "adds", "globalid"));
            Assert.Equal(Sorted(remodified.ProjectId, hidden.ProjectId), Values(project, "updates", "globalid"));
            Assert.Equal(new[] { Braced(onlyOnPortal.ProjectId) }, project["deletes"].Select(d => (string)d));
            // Hidden is an update because its dashboard flag of 0 differs from the portal's 1,
            // although nothing else changed.
            Assert.Equal(0, (int)project["updates"].Single(f => (string)f["attributes"]["globalid"] == Braced(hidden.ProjectId))["attributes"]["visibleindashboard"]);
            Assert.Equal("Remodified", (string)project["updates"].Single(f => (string)f["attributes"]["globalid"] == Braced(remodified.ProjectId))["attributes"]["projectname"]);
            foreach (JToken layer in edits.Skip(1))
            {
                // the related features go with their project; their deletes come from the portal, which holds none of them
                Assert.Equal(Sorted(onlyLocal.ProjectId), Values(layer, "adds", "projectid"));
                Assert.Equal(Sorted(remodified.ProjectId, hidden.ProjectId), Values(layer, "updates", "projectid"));
                Assert.Empty(layer["deletes"]);
            }
            // Same is equal in both lists, so its id appears in no layer's adds, updates or
            // deletes.
            Assert.DoesNotContain(Braced(same.ProjectId), edits.ToString());
        }

        [Fact]
        public async Task PublishEdits_SkipTheProjectsNotPublished_EvenOneWithoutAnExtent()
        {
            ObservableCollection<WelnenexProject> local = await ImportAsync("Alpha", "Broken");
            WelnenexProject alpha = local.Single(p => p.ProjectName == "Alpha"), broken = local.Single(p => p.ProjectName == "Broken");
            // "Broken" keeps its project row but has lost its extent.
            await QueuedTask.Run(() =>
            {
                using Table extent = MainModule.LocalGeodatabase.OpenDataset<Table>(Settings.Default.RiMAP_FeatureClass_Name_Extent);
                var op = new EditOperation();
                // Deletes Broken's extent rows inside an edit operation on the worker thread;
                // Execute must succeed before the edits are built.
                op.Delete(extent, extent.Select(new QueryFilter { WhereClause = $"ProjectId = '{Braced(broken.ProjectId)}'" }, SelectionType.ObjectID, SelectionOption.Normal).GetObjectIDs());
                Assert.True(op.Execute());
            });

            // Only Alpha is passed as the projects to publish, so Broken, which has a project row
            // but no extent, must not appear.
            JArray edits = JArray.Parse(await GeodataLibrary.CreatePublishEditsObjectAsync(new ObservableCollection<WelnenexProject> { alpha }, new Dictionary<Guid, short>(), new Dictionary<Guid, short>(), cp));

            // Every layer, the project table first, adds Alpha alone.
            Assert.Equal(Sorted(alpha.ProjectId), Values(edits[0], "adds", "globalid"));
            foreach (JToken layer in edits.Skip(1))
                Assert.Equal(Sorted(alpha.ProjectId), Values(layer, "adds", "projectid"));
        }
    }
}
