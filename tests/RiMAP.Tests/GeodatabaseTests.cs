/*
 * Runs GeodataLibrary and UtilitiesLibrary against real file geodatabases built by TestWorkspace,
 * one per test, each disposed by its using declaration. Tests import projects through the
 * workspace, then read the datasets back with RowsAsync and compare fields by name; the dataset
 * names come from Settings.Default. Core data access goes through QueuedTask.Run, the ArcGIS
 * worker thread. Features are tied to their project by a ProjectId holding the project's GlobalID
 * in upper case within braces, the key that every where clause below builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Xunit;
using Settings = RiMAP.Properties.Settings;

namespace RiMAP.Tests
{
    public class GeodatabaseTests
    {
        /// <summary>
        /// Shorthand for the user settings that name every dataset, so the tests follow whatever
        /// names are configured.
        /// </summary>
        private static Settings S => Settings.Default;

        // Rows of a table or feature class, as field name -> value, on the worker thread.
        private static Task<List<Dictionary<string, object>>> RowsAsync(Geodatabase gdb, string name, string where = null) => QueuedTask.Run(() =>
        {
            var rows = new List<Dictionary<string, object>>();
            // A null where clause searches without a filter, giving all rows. Recycling is off, so
            // each MoveNext yields its own Row, which is disposed after its values are read.
            using (Table table = gdb.OpenDataset<Table>(name))
            using (RowCursor cursor = table.Search(where == null ? null : new QueryFilter { WhereClause = where }, false))
            {
                // The fields are read once from the definition. Each row becomes a dictionary
                // keyed by field name, which stays usable after the cursor and table are closed.
                IReadOnlyList<Field> fields = table.GetDefinition().GetFields();
                while (cursor.MoveNext())
                    using (Row row = cursor.Current)
                        rows.Add(fields.ToDictionary(f => f.Name, f => row[f.Name]));
            }
            return rows;
        });

        [Fact]
        public async Task CreateSchema_MakesTheDatasetsUnderTheSetNames()
        {
            using TestWorkspace ws = await TestWorkspace.CreateAsync(withSchema: false);
            Geodatabase gdb = await ws.OpenAsync();
            // The workspace was made without the schema, so the project table is absent before
            // CreateSchemaAsync.
            Assert.False(await GeodataLibrary.TableExistsAsync(gdb, S.RiMAP_Table_Name_Project));

            await ws.CreateSchemaAsync();

            Assert.True(await GeodataLibrary.TableExistsAsync(gdb, S.RiMAP_Table_Name_Project));
            // Each name is passed as the assertion's message, so a failure shows which dataset is
            // missing.
            foreach (string fc in new[] { S.RiMAP_FeatureClass_Name_Extent, S.RiMAP_FeatureClass_Name_Trajectory, S.RiMAP_FeatureClass_Name_Location, S.RiMAP_FeatureClass_Name_Overview })
                Assert.True(await GeodataLibrary.FeatureClassExistsAsync(gdb, fc), fc);
            foreach (string rc in new[] { S.RiMAP_RelationshipClass_Name_ProjectTrajectory, S.RiMAP_RelationshipClass_Name_ProjectExtent, S.RiMAP_RelationshipClass_Name_ProjectLocation, S.RiMAP_RelationshipClass_Name_ProjectOverview })
                Assert.True(await GeodataLibrary.RelationshipClassExistsAsync(gdb, rc), rc);
            // The project table is a table, not a feature class; a second create is rejected and reported as false.
            Assert.False(await GeodataLibrary.FeatureClassExistsAsync(gdb, S.RiMAP_Table_Name_Project));
            Assert.False(await GeodataLibrary.CreateProjectTableAsync(ws.GdbPath, ws.Progressor));
        }

        [Fact]
        public async Task ImportProject_WritesTheProjectRowAndItsRelatedFeatures()
        {
            using TestWorkspace ws = await TestWorkspace.CreateAsync();
            // Each coordinate pair becomes one record here: two pairs give Record0 and Record1 and
            // a record count of 2.
            Guid id = await ws.ImportProjectAsync("Alpha", (16.0, 48.0), (16.5, 48.2));
            Geodatabase gdb = await ws.OpenAsync();

            var project = Assert.Single(await RowsAsync(gdb, S.RiMAP_Table_Name_Project));
            Assert.Equal("Alpha", project["ProjectName"]);
            Assert.Equal(TestWorkspace.ProjectType, project["ProjectType"]);
            Assert.Equal(new DateTime(2023, 5, 1, 10, 0, 0), Convert.ToDateTime(project["ProjectDate"]));
            // Assert.Equal compares the boxed values, so the field must hold a double; an integer
            // 1 would not match 1.0.
            Assert.Equal(1.0, project["NumberOfSensors"]);
            Assert.Equal(TestWorkspace.ScannerType, project["SensorType"]);
            Assert.Equal(TestWorkspace.ImuType, project["IMUType"]);
            Assert.Equal(2, Convert.ToInt32(project["NumberOfRecords"]));
            Assert.Equal((double)TestWorkspace.RdbCount, project["NumProcessedScanData"]);
            Assert.Equal("no", project["HasCameraData"]);
            // 36000 m in one hour is 36 km/h; one hour of capture within 1:30 of scanner-on time is 67 %.
            Assert.Equal(36.0, project["AvgCaptureSpeed"]);
            Assert.Equal("01:00:00", project["TotalCaptureTime"]);
            Assert.Equal(TestWorkspace.ScannerOnTime, project["TotalScannerOnTime"]);
            // 60 / 90 minutes is 66.7 %, stored rounded to 67.
            Assert.Equal(67.0, project["AcquiRatio"]);

            // Every feature carries the project's GlobalID, upper case in braces, and is related to its project row.
            string key = "{" + id.ToString().ToUpper() + "}";
            // The key goes in single quotes, as a text value in the where clause.
            var trajectories = await RowsAsync(gdb, S.RiMAP_FeatureClass_Name_Trajectory, $"ProjectId = '{key}'");
            Assert.Equal(new[] { "Record0", "Record1" }, trajectories.Select(t => (string)t["RecordName"]).OrderBy(n => n));
            Assert.All(trajectories, t =>
            {
                Assert.Equal(TestWorkspace.ScannerType, t["ScannerType"]);
                Assert.Equal(30.0, t["ScanDurationMins"]);
                Assert.Equal(36.0, t["AvgSpeed"]);           // 18000 m in half an hour
                Assert.Equal(110.0, t["AverageAlt"]);
                Assert.Equal("no", t["HasWaveforms"]);
                Assert.Equal(3857, ((Polyline)t["Shape"]).SpatialReference.Wkid);   // projected to Web Mercator
            });
            var overview = Assert.Single(await RowsAsync(gdb, S.RiMAP_FeatureClass_Name_Overview, $"ProjectId = '{key}'"));
            Assert.Equal(TestWorkspace.ProjectType, overview["ProjectType"]);
            var extent = Assert.Single(await RowsAsync(gdb, S.RiMAP_FeatureClass_Name_Extent, $"ProjectId = '{key}'"));
            var location = Assert.Single(await RowsAsync(gdb, S.RiMAP_FeatureClass_Name_Location, $"ProjectId = '{key}'"));

            // The extent is the trajectory buffer's envelope grown 1.5 times about its centre; the location is that centre.
            Envelope buffer = ((Polygon)overview["Shape"]).Extent, ext = ((Polygon)extent["Shape"]).Extent;
            Assert.Equal(buffer.Width * 1.5, ext.Width, 6);
            Assert.Equal(buffer.Height * 1.5, ext.Height, 6);
            var point = (MapPoint)location["Shape"];
            // The centre of the buffer envelope is the mean of its minimum and maximum on each
            // axis.
            Assert.Equal((buffer.XMin + buffer.XMax) / 2, point.X, 6);
            Assert.Equal((buffer.YMin + buffer.YMax) / 2, point.Y, 6);

            int related = await QueuedTask.Run(() =>
            {
                using RelationshipClass rc = gdb.OpenDataset<RelationshipClass>(S.RiMAP_RelationshipClass_Name_ProjectTrajectory);
                // OBJECTID is converted to long, the id type GetRowsRelatedToOriginRows takes. The
                // project row is the origin, and its two trajectories are the related rows.
                return rc.GetRowsRelatedToOriginRows(new[] { Convert.ToInt64(project["OBJECTID"]) }).Count;
            });
            Assert.Equal(2, related);
        }

        [Fact]
        public async Task ImportProject_WithAMissingTrajectoryFile_StillWritesTheRecordsAfterIt()
        {
            using TestWorkspace ws = await TestWorkspace.CreateAsync();
            // Record 0's trajectory file is left out. The import goes on, so only Record1 is
            // written, and the project still gets its overview.
            ws.MissingTrajectory = 0;
            Guid id = await ws.ImportProjectAsync("Alpha", (16.0, 48.0), (16.5, 48.2));
            Geodatabase gdb = await ws.OpenAsync();

            string key = "{" + id.ToString().ToUpper() + "}";
            var trajectory = Assert.Single(await RowsAsync(gdb, S.RiMAP_FeatureClass_Name_Trajectory, $"ProjectId = '{key}'"));
            Assert.Equal("Record1", trajectory["RecordName"]);
            Assert.Single(await RowsAsync(gdb, S.RiMAP_FeatureClass_Name_Overview, $"ProjectId = '{key}'"));
        }

        [Fact]
        public async Task ImportPofProject_TakesTheCaptureTimeFromTheRecordDurations()
        {
            // Two records of 00:30:00 from one circular scanner (divisor 2): 00:30:00, and 36 km in it is 72 km/h.
            using TestWorkspace ws = await TestWorkspace.CreateAsync();
            ws.Scanner.ScanPattern = "circular";
            ws.PofPath = true;
            await ws.ImportProjectAsync("Alpha", (16.0, 48.0), (16.5, 48.2));

            var project = Assert.Single(await RowsAsync(await ws.OpenAsync(), S.RiMAP_Table_Name_Project));
            // One hour of durations over divisor 2 is 00:30:00, and 36 km in 0.5 h gives 72 km/h,
            // where the default import gives 36.
            Assert.Equal("00:30:00", project["TotalCaptureTime"]);
            Assert.Equal(72.0, project["AvgCaptureSpeed"]);
        }

        [Fact]
        public async Task ImportProject_WithAScannerInMetres_BuffersTheTrajectoryInTheHostsUnit()
        {
            // The VUX-100's table entry is 160 m; the host's default unit is the one PopulateLists reads.
            ShippedFiles.Place(@"Resources\WelnenexScanners.json");
            ShippedFiles.Place(@"Resources\EsriDefaultUnits.json");
            // Item1 to Item3 are the buffer value, its unit and the scanner category, as the
            // sensor below uses them.
            var details = RppLibrary.RetrieveScannerSystemDetails("VUX-100");
            using TestWorkspace ws = await TestWorkspace.CreateAsync();
            ws.Scanner = new rppSensorDescription { ScannerName = "Scanner1", ScannerType = "VUX-100", ScannerBufferValue = details.Item1, ScannerBufferUnit = details.Item2, ScannerCategory = details.Item3, ScannerSerialNumber = "S1" };
            MainModule.CurrentUnits = ArcGIS.Desktop.Internal.Core.DisplayUnitEnvironment.GetEnvironment.DefaultMapLinearUnit.DisplayName;
            // The finally block resets this static, so later tests start without a unit even if an
            // assertion fails.
            try
            {
                // One coordinate pair gives a single trajectory record.
                Guid id = await ws.ImportProjectAsync("Alpha", (16.0, 48.0));

                // The trajectory is projected to Web Mercator metres (16 degrees east is 1781111.85 m) and
                // the overview is its extent grown by 160 m on each side.
                Geodatabase gdb = await ws.OpenAsync();
                string key = "{" + id.ToString().ToUpper() + "}";
                Envelope line = ((Polyline)Assert.Single(await RowsAsync(gdb, S.RiMAP_FeatureClass_Name_Trajectory, $"ProjectId = '{key}'"))["Shape"]).Extent;
                Envelope overview = ((Polygon)Assert.Single(await RowsAsync(gdb, S.RiMAP_FeatureClass_Name_Overview, $"ProjectId = '{key}'"))["Shape"]).Extent;
                // 6378137 m × 16 × π / 180 = 1781111.85 m: the Web Mercator sphere's radius times
                // the longitude in radians.
                Assert.Equal(1781111.85, line.XMin, 2);
                // 160 m on the left plus 160 m on the right is 320 in width, and likewise in
                // height.
                Assert.Equal(line.Width + 320, overview.Width, 6);
                Assert.Equal(line.Height + 320, overview.Height, 6);
            }
            finally
            {
                MainModule.CurrentUnits = null;
            }
        }

        [Fact]
        public async Task ImportProject_WithOverwrite_ReplacesTheEarlierImportOfThatProject()
        {
            using TestWorkspace ws = await TestWorkspace.CreateAsync();
            await ws.ImportProjectAsync("Alpha", (16.0, 48.0), (16.5, 48.2));
            // A project imported without coordinates still gets one trajectory, as the counts
            // below show.
            await ws.ImportProjectAsync("Beta");

            MainModule.OverwriteFlag = true;
            // OverwriteFlag is a static read by the import; with it set, Alpha replaces its
            // earlier rows instead of adding another project.
            Guid again = await ws.ImportProjectAsync("Alpha");

            Geodatabase gdb = await ws.OpenAsync();
            Assert.Equal(new[] { "Alpha", "Beta" }, (await RowsAsync(gdb, S.RiMAP_Table_Name_Project)).Select(r => (string)r["ProjectName"]).OrderBy(n => n));
            Assert.Single(await RowsAsync(gdb, S.RiMAP_FeatureClass_Name_Trajectory, $"ProjectId = '{{{again.ToString().ToUpper()}}}'"));
            // Two projects and two trajectories: the first Alpha's two trajectories are gone,
            // leaving one for the new Alpha and one for Beta.
            Assert.Equal(Tuple.Create(2L, 2L), await UtilitiesLibrary.GetWspInfoCounts(ws.GdbPath));
        }

        [Fact]
        public async Task ProjectExists_AndAnyProjectsInSchema_AnswerByProjectName()
        {
            using TestWorkspace ws = await TestWorkspace.CreateAsync();
            Geodatabase gdb = await ws.OpenAsync();
            Assert.False(await GeodataLibrary.AnyProjectsInSchema(gdb));

            // The name holds an apostrophe, a quote character in SQL text, and must still be found
            // exactly.
            await ws.ImportProjectAsync("River's_Edge");

            Assert.True(await GeodataLibrary.AnyProjectsInSchema(gdb));
            Assert.True(await GeodataLibrary.ProjectExists(gdb, "River's_Edge"));
            // A prefix of an existing name does not count as a match.
            Assert.False(await GeodataLibrary.ProjectExists(gdb, "River"));

            // A geodatabase without the project table answers false instead of throwing.
            using TestWorkspace empty = await TestWorkspace.CreateAsync(withSchema: false);
            Geodatabase emptyGdb = await empty.OpenAsync();
            Assert.False(await GeodataLibrary.ProjectExists(emptyGdb, "River's_Edge"));
            Assert.False(await GeodataLibrary.AnyProjectsInSchema(emptyGdb));
        }

        [Fact]
        public async Task DeleteProjectFromLocalDB_RemovesTheProjectAndItsFeatures_KeepsTheOthers()
        {
            using TestWorkspace ws = await TestWorkspace.CreateAsync();
            await ws.ImportProjectAsync("Alpha");
            Guid beta = await ws.ImportProjectAsync("Beta", (10.0, 47.0), (10.5, 47.5));
            Geodatabase gdb = await ws.OpenAsync();

            // Takes only the project name, so it acts on the selected workspace, which the test
            // expects to be this one.
            await GeodataLibrary.DeleteProjectFromLocalDBAsync("Alpha");

            Assert.False(await GeodataLibrary.ProjectExists(gdb, "Alpha"));
            Assert.True(await GeodataLibrary.ProjectExists(gdb, "Beta"));
            string key = "{" + beta.ToString().ToUpper() + "}";
            foreach (string fc in new[] { S.RiMAP_FeatureClass_Name_Trajectory, S.RiMAP_FeatureClass_Name_Overview, S.RiMAP_FeatureClass_Name_Extent, S.RiMAP_FeatureClass_Name_Location })
                Assert.All(await RowsAsync(gdb, fc), r => Assert.Equal(key, r["ProjectId"]?.ToString().ToUpper()));
            // The counts are refreshed from the selected workspace: one project (overview) and Beta's two trajectories.
            Assert.Equal(Tuple.Create(1L, 2L), MainModule.ProjTrajCounts);
            // Reset, since the delete leaves its counts in this static.
            MainModule.ProjTrajCounts = Tuple.Create(0L, 0L);
        }

        [Fact]
        public async Task GetWspInfoCounts_CountsProjectsAndTrajectories_ZeroWithoutAGeodatabase()
        {
            using TestWorkspace ws = await TestWorkspace.CreateAsync();
            // Three pairs for Alpha and one default record for Beta make 4 trajectories.
            await ws.ImportProjectAsync("Alpha", (16.0, 48.0), (16.5, 48.2), (17.0, 48.4));
            await ws.ImportProjectAsync("Beta");

            Assert.Equal(Tuple.Create(2L, 4L), await UtilitiesLibrary.GetWspInfoCounts(ws.GdbPath));
            // A path with no geodatabase gives zero counts instead of throwing.
            Assert.Equal(Tuple.Create(0L, 0L), await UtilitiesLibrary.GetWspInfoCounts(ws.Folder + "/missing.gdb"));
        }

        [Fact]
        public async Task GetLocalConfiguration_ListsTheWorkspaceProjects()
        {
            using TestWorkspace ws = await TestWorkspace.CreateAsync();
            Guid alpha = await ws.ImportProjectAsync("Alpha");
            Guid beta = await ws.ImportProjectAsync("Beta", (10.0, 47.0), (10.5, 47.5));

            RimapConfiguration config = await UtilitiesLibrary.GetLocalConfigurationAsync(ws.GdbPath);

            Assert.NotNull(config);
            Assert.Equal(ConfigurationType.Local, config.ConfigurationType);
            Assert.Equal(ws.GdbPath, config.GeodatabasePath);
            // Ids follow import order from 1, and each project's trajectory count matches the
            // pairs given, with one for Alpha's default record.
            Assert.Equal(new[] { (1, "Alpha", alpha, 1), (2, "Beta", beta, 2) },
                config.Projects.Select(p => (p.Id, p.ProjectName, p.ProjectId, p.TrajectoryCount)));
            Assert.All(config.Projects, p => Assert.Equal(TestWorkspace.ProjectType, p.ProjectType));
            // The field lists of the overview and trajectory classes are filled from the schema.
            Assert.Contains(config.OverviewFields, f => f.Name == "ProjectId");
            Assert.Contains(config.TrajectoryFields, f => f.Name == "RecordName");

            // No path, or a workspace without the schema, gives no configuration.
            Assert.Null(await UtilitiesLibrary.GetLocalConfigurationAsync(""));
            using TestWorkspace empty = await TestWorkspace.CreateAsync(withSchema: false);
            Assert.Null(await UtilitiesLibrary.GetLocalConfigurationAsync(empty.GdbPath));
        }
    }
}
