using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Settings = RiMAP.Properties.Settings;

namespace RiMAP.Tests
{
    /// <summary>
    /// Shared test setup: a workspace geodatabase under a temp folder, built in the ArcGIS Pro stand-in
    /// the way the add-in builds it (CreateFileGDB tool, the add-in's Create* schema methods, the four
    /// project relationship classes), and projects imported with the add-in's own import methods.
    /// Dispose deletes the geodatabase and the folder and resets the MainModule statics set here.
    /// </summary>
    internal sealed class TestWorkspace : IDisposable
    {
        // The values every imported project gets (as a one-scanner ALS project's import fills them).
        internal const string ProjectType = "ALS";
        internal const string ScannerType = "VUX-1HA";
        internal const string ImuType = "AP20";
        internal const string AcquisitionDateTime = "2023-05-01T10:00:00+02:00";
        internal const string LastModifiedDate = "2023-06-02T08:30:00+02:00";
        internal const string CaptureTime = "01:00:00";      // MainModule.TotalCaptureTime
        internal const double CaptureDistance = 36000;       // MainModule.TotalCaptureDistance, m
        internal const string ScannerOnTime = "01:30:00";    // trajectory start 10:00:00 to stop 11:30:00
        internal const int RdbCount = 2;

        internal string Folder { get; }
        internal string GdbPath { get; }
        internal CancelableProgressor Progressor { get; } = new CancelableProgressorSource().Progressor;

        /// <summary>The scanner of every imported project: a buffer angle unless a test gives another scanner.</summary>
        internal rppSensorDescription Scanner { get; set; } = new rppSensorDescription { ScannerName = "Scanner1", ScannerType = ScannerType, ScannerBufferValue = 60, ScannerBufferUnit = "degree", ScannerCategory = ProjectType, ScannerSerialNumber = "S1" };

        /// <summary>When set, the capture time is not given but set as the POF path (GenerateFeaturesPOFAsync)
        /// sets it before EditGeodatabaseObjectsAsync.</summary>
        internal bool PofPath { get; set; }

        /// <summary>When set, the trajectory file of the record at this index is not written.</summary>
        internal int? MissingTrajectory { get; set; }

        private TestWorkspace(string folder, string gdbPath)
        {
            Folder = folder;
            GdbPath = gdbPath;
        }

        /// <summary>A new file geodatabase "RiMAP.gdb" in a new temp folder, with the add-in's schema
        /// unless withSchema is false. MainModule.GeodatabasePath and the selected database path setting
        /// point at it.</summary>
        internal static async Task<TestWorkspace> CreateAsync(bool withSchema = true)
        {
            if (Project.Current == null)
                await Project.OpenAsync(Path.Combine(Path.GetTempPath(), "RiMAP.Tests.aprx"));
            string folder = Path.Combine(Path.GetTempPath(), "rimap-ws-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string gdbPath = await QueuedTask.Run(() =>
            {
                var result = Geoprocessing.ExecuteToolAsync("management.CreateFileGDB", Geoprocessing.MakeValueArray(folder, "RiMAP.gdb", "Current"), null, null, null, GPExecuteToolFlags.None).Result;
                if (result.IsFailed)
                    throw new InvalidOperationException("CreateFileGDB failed: " + result);
                return result.ReturnValue;
            });
            var ws = new TestWorkspace(folder, gdbPath);
            MainModule.GeodatabasePath = gdbPath;
            Settings.Default.RiMAP_SelectedDatabase_Path = gdbPath;
            if (withSchema)
                await ws.CreateSchemaAsync();
            return ws;
        }

        /// <summary>The project table, the four feature classes and the four relationship classes,
        /// with the arguments GeodataLibrary.CreateGeodatabaseObjectsAsync passes.</summary>
        internal async Task CreateSchemaAsync()
        {
            SpatialReference sr = SpatialReferences.WebMercator;
            Check(await GeodataLibrary.CreateProjectTableAsync(GdbPath, Progressor), "project table");
            Check(await GeodataLibrary.CreateExtentFeatureClassAsync(GdbPath, sr, Progressor), "extent");
            Check(await GeodataLibrary.CreateTrajectoryFeatureClassAsync(GdbPath, sr, Progressor), "trajectory");
            Check(await GeodataLibrary.CreateLocationFeatureClassAsync(GdbPath, sr, Progressor), "location");
            Check(await GeodataLibrary.CreateOverviewFeatureClassAsync(GdbPath, sr, Progressor), "overview");
            await CreateRelationshipClassAsync(Settings.Default.RiMAP_FeatureClass_Name_Trajectory, Settings.Default.RiMAP_RelationshipClass_Name_ProjectTrajectory, "Trajectory");
            await CreateRelationshipClassAsync(Settings.Default.RiMAP_FeatureClass_Name_Extent, Settings.Default.RiMAP_RelationshipClass_Name_ProjectExtent, "Extent");
            await CreateRelationshipClassAsync(Settings.Default.RiMAP_FeatureClass_Name_Location, Settings.Default.RiMAP_RelationshipClass_Name_ProjectLocation, "Location");
            await CreateRelationshipClassAsync(Settings.Default.RiMAP_FeatureClass_Name_Overview, Settings.Default.RiMAP_RelationshipClass_Name_ProjectOverview, "Overview");
        }

        // GeodataLibrary.CreateRelationshipClassAsync names WPF, so its tool call is made here as it makes it.
        private async Task CreateRelationshipClassAsync(string destination, string name, string forwardLabel)
        {
            string local = new FileGeodatabaseConnectionPath(new Uri(GdbPath)).Path.LocalPath;
            IReadOnlyList<string> args = Geoprocessing.MakeValueArray(
                Path.Combine(local, Settings.Default.RiMAP_Table_Name_Project), Path.Combine(local, destination), Path.Combine(local, name),
                "Composite", forwardLabel, "Project", "NONE", "ONE_TO_MANY", "NONE", "GlobalID", "ProjectId");
            IGPResult result = await Geoprocessing.ExecuteToolAsync("management.createrelationshipclass", args, null, new CancelableProgressorSource().Progressor,
                GPExecuteToolFlags.AddOutputsToMap | GPExecuteToolFlags.RefreshProjectItems);
            if (result.IsFailed)
                throw new InvalidOperationException("createrelationshipclass failed: " + result);
        }

        /// <summary>Opens the workspace geodatabase (on the worker thread).</summary>
        internal Task<Geodatabase> OpenAsync() =>
            QueuedTask.Run(() => new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(GdbPath))));

        /// <summary>
        /// Imports one project: fills the MainModule lists that the import fills, writes one trajectory
        /// file per start point (a short WGS84 line, as the POF reader writes its temp file, one scan
        /// record each), then runs GeodataLibrary.EditGeodatabaseObjectsAsync, which creates the project
        /// row, the trajectory, overview, extent and location features (after clearing the project's
        /// earlier rows when MainModule.OverwriteFlag is set). Returns the GlobalID of the project row.
        /// </summary>
        internal async Task<Guid> ImportProjectAsync(string projectName, params (double lon, double lat)[] trajectoryStarts)
        {
            if (trajectoryStarts.Length == 0)
                trajectoryStarts = new[] { (16.0, 48.0) };
            ResetStatics();
            MainModule.MainRppItemPath = Path.Combine(Folder, projectName + ".rpp");
            MainModule.ProjectType = ProjectType;
            MainModule.ImageryAvailable = new Dictionary<string, double> { { "imageFiles", 0.0 }, { "raw", 0.0 } };
            MainModule.TotalCaptureDistance = CaptureDistance;
            MainModule.TotalCaptureTime = CaptureTime;

            var sensors = new ObservableCollection<rppSensorDescription> { Scanner };
            var project = new rppProject { ProjectName = projectName, AcquisitionDateTime = AcquisitionDateTime, LastModifiedDate = LastModifiedDate, RDBCount = RdbCount, RawRXPCount = 1 };
            var projectItems = new ObservableCollection<rppProject> { project };
            MainModule.ListOfProjectInfo.Add(project);
            MainModule.ListOfIMUDescriptions.Add(new rppIMUDescription { IMUName = "IMU1", IMUType = ImuType });
            MainModule.ListOfTrajectories.Add(new rppTrajectory { TrajNumber = 0, TrajName = "traj0", StartTime = "2023-05-01 10:00:00+02:00", StopTime = "2023-05-01 11:30:00+02:00" });
            MainModule.TrajNumbersReferencedList.Add(0);
            MainModule.ReferencedTrajPaths.Add(0, Path.Combine(Folder, "traj0.pofx"));

            var records = new Dictionary<string, rppScanRecord>();
            for (int i = 0; i < trajectoryStarts.Length; i++)
            {
                var (lon, lat) = trajectoryStarts[i];
                string tempFile = Path.Combine(Folder, $"{projectName}_{i}.txt");
                if (i != MissingTrajectory)
                    File.WriteAllText(tempFile, "ID; LONGITUDE; LATITUDE; ALTITUDE\n"
                        + FormattableString.Invariant($"0; {lon}; {lat}; 100\n1; {lon + 0.01}; {lat}; 110\n2; {lon + 0.02}; {lat + 0.01}; 120\n"));
                var record = new rppScanRecord
                {
                    RecordName = $"Record{i}", RDBName = $"{projectName}_{i}.rdbx", ScannerReference = 0, ProjectReference = 0, PRR = 1000000,
                    TrajStartTime = "2023-05-01 10:00:00", TrajStopTime = "2023-05-01 10:30:00", ScanDuration = "00:30:00",
                    AltStart = 100, AltStop = 120, AltAve = 110, ScanLength = 18000
                };
                MainModule.ListOfScanRecords.Add(record);
                records.Add(tempFile, record);
            }
            MainModule.RecordCount = records.Count;
            if (PofPath)
                MainModule.TotalCaptureTime = UtilitiesLibrary.TotalCaptureDuration(UtilitiesLibrary.CalculateDivisor(sensors));

            Geodatabase gdb = await OpenAsync();
            if (!await GeodataLibrary.EditGeodatabaseObjectsAsync(gdb, records, sensors, projectItems, SpatialReferences.WebMercator, Progressor))
                throw new InvalidOperationException("EditGeodatabaseObjectsAsync failed for " + projectName);
            return await QueuedTask.Run(() =>
            {
                using (Table table = gdb.OpenDataset<Table>(Settings.Default.RiMAP_Table_Name_Project))
                using (RowCursor cursor = table.Search(new QueryFilter { WhereClause = $"ProjectName = '{projectName.Replace("'", "''")}'" }, false))
                {
                    Guid id = Guid.Empty;
                    while (cursor.MoveNext())
                        using (Row row = cursor.Current)
                            id = row.GetGlobalID();
                    return id;
                }
            });
        }

        private static void ResetStatics()
        {
            MainModule.ListOfScanRecords.Clear();
            MainModule.ListOfProjectInfo.Clear();
            MainModule.ListOfIMUDescriptions.Clear();
            MainModule.ListOfTrajectories.Clear();
            MainModule.TrajNumbersReferencedList.Clear();
            MainModule.ReferencedTrajPaths.Clear();
            MainModule.ImageryAvailable = new Dictionary<string, double>();
            MainModule.RecordCount = 0;
            MainModule.TotalCaptureDistance = 0;
            MainModule.TotalCaptureTime = string.Empty;
            MainModule.TotalScannerOnDistance = 0;
            MainModule.ProjectType = null;
            MainModule.MainRppItemPath = null;
        }

        private static void Check(bool ok, string what)
        {
            if (!ok)
                throw new InvalidOperationException("Workspace setup failed at: " + what);
        }

        public void Dispose()
        {
            ResetStatics();
            MainModule.OverwriteFlag = false;
            MainModule.GeodatabasePath = string.Empty;
            MainModule.LocalGeodatabase = null;
            MainModule.LocalProjectTbl = null;
            MainModule.LocalTrajectoryFC = null;
            MainModule.LocalOverviewFC = null;
            MainModule.LocalExtentFC = null;
            MainModule.LocalExtentProjectRC = null;
            MainModule.LocalOverviewProjectRC = null;
            MainModule.LocalTrajectoryProjectRC = null;
            Settings.Default.RiMAP_SelectedDatabase_Path = string.Empty;
            QueuedTask.Run(() => Geoprocessing.ExecuteToolAsync("management.delete", Geoprocessing.MakeValueArray(GdbPath), null, null, null, GPExecuteToolFlags.None).Wait()).Wait();
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }
    }
}
