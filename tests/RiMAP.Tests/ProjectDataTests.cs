using ArcGIS.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace RiMAP.Tests
{
    /// <summary>
    /// Reading a project: trajectory point files, header versions, durations, the main trajectory,
    /// the imagery folder and the scanner table.
    /// </summary>
    public class ProjectDataTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "rimap-projectdata-" + Guid.NewGuid().ToString("N"));

        public ProjectDataTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            MainModule.TrajNumbersReferencedList = new List<int>();
            MainModule.TrajNumbersReferencedDict = new Dictionary<int, string>();
            MainModule.ListOfTrajectories.Clear();
            Directory.Delete(_folder, true);
        }

        private string WritePoints(params string[] rows)
        {
            string path = Path.Combine(_folder, "TrajectoryPts.txt");
            File.WriteAllLines(path, rows);
            return path;
        }

        [Fact]
        public async Task ProjectImportPointsSkipsHeaderSwapsFieldsAndTakesAltitudes()
        {
            // Header skipped; field 2 is X and field 1 is Y; altitudes 410, 395, 420 give 420 and 395.
            string path = WritePoints("ID,LAT,LON,ALT", "7,48,16,410", "8,49,16,395", "9,49,17,420");
            var project = new rppProject();

            int count = await QueuedTask.Run(() => project.ImportPoints(path));

            Assert.Equal(3, count);
            Assert.Equal(new[] { 16d, 17d, 48d, 49d }, new[] { project.Shape.Extent.XMin, project.Shape.Extent.XMax, project.Shape.Extent.YMin, project.Shape.Extent.YMax });
            Assert.Equal(420, project.MaximumAltitude);
            Assert.Equal(395, project.MinimumAltitude);
        }

        [Fact]
        public async Task TrajectoryImportPointsCountsUnparsedAltitudeAsZero()
        {
            // Altitudes 512, 498, 530 give 530 and 498; a fourth row whose altitude fails to parse
            // counts as 0 and becomes the minimum.
            string path = WritePoints("ID,LAT,LON,ALT", "3,48,16,512", "4,49,16,498", "5,49,17,530");
            var trajectory = new rppTrajectory();

            Assert.Equal(3, await QueuedTask.Run(() => trajectory.ImportPoints(path)));
            Assert.Equal(new[] { 16d, 17d, 48d, 49d }, new[] { trajectory.Shape.Extent.XMin, trajectory.Shape.Extent.XMax, trajectory.Shape.Extent.YMin, trajectory.Shape.Extent.YMax });
            Assert.Equal(530, trajectory.MaxAlt);
            Assert.Equal(498, trajectory.MinAlt);

            path = WritePoints("ID,LAT,LON,ALT", "3,48,16,512", "4,49,16,498", "5,49,17,530", "6,49,18,n/a");
            Assert.Equal(4, await QueuedTask.Run(() => trajectory.ImportPoints(path)));
            Assert.Equal(0, trajectory.MinAlt);
        }

        [Fact]
        public void ImportPointsOffTheWorkerThrows()
        {
            string path = WritePoints("ID,LAT,LON,ALT", "7,48,16,410");

            Assert.Throws<CalledOnWrongThreadException>(() => new rppProject().ImportPoints(path));
            Assert.Throws<CalledOnWrongThreadException>(() => new rppTrajectory().ImportPoints(path));
        }

        [Fact]
        public void VersionKeepsMajorAndMinor()
        {
            Assert.Equal("1.8", RppLibrary.Version("tool 1.8.76"));
            Assert.Equal("-1", RppLibrary.Version("tool .8.76"));
            Assert.Throws<IndexOutOfRangeException>(() => RppLibrary.Version("1.8.76"));
        }

        [Fact]
        public void CaptureDurationUsesTheTimeParts()
        {
            Assert.Equal("00:44:30", RppLibrary.CaptureDuration("2023-05-04 10:15:30+02:00", "2023-05-04 11:00:00+02:00"));
            // The dates are dropped, so a stop earlier in the day gives a negative span.
            Assert.Equal("-00:44:30", RppLibrary.CaptureDuration("2023-05-04 11:00:00+02:00", "2023-05-05 10:15:30+02:00"));
            Assert.Equal(string.Empty, RppLibrary.CaptureDuration("", "2023-05-04 11:00:00+02:00"));
        }

        private static void SetTrajectories(Dictionary<int, string> referenced)
        {
            MainModule.TrajNumbersReferencedList = new List<int>(referenced.Keys);
            MainModule.TrajNumbersReferencedDict = referenced;
            MainModule.ListOfTrajectories.Add(new rppTrajectory { TrajName = "Other", POFxCurrentPath = "p0" });
            MainModule.ListOfTrajectories.Add(new rppTrajectory { TrajName = "Traj_01_a", POFxCurrentPath = "p1" });
        }

        [Fact]
        public void IdentifyMainRefTrajectoryMatchesTheNormalisedName()
        {
            // "Traj 01-(a)" loses its spaces, dashes and brackets and names the second trajectory.
            SetTrajectories(new Dictionary<int, string> { { 1, "Traj 01-(a)" } });

            Assert.Equal(new Dictionary<int, string> { { 1, "p1" } }, RppLibrary.IdentifyMainRefTrajectory());
        }

        [Fact]
        public void IdentifyMainRefTrajectoryFallsBackWithTheEntriesFoundSoFar()
        {
            // Key 2 names no trajectory: it gets the first trajectory, after key 1, found before the failure.
            SetTrajectories(new Dictionary<int, string> { { 1, "Traj 01-(a)" }, { 2, "Missing" } });
            Assert.Equal(new Dictionary<int, string> { { 1, "p1" }, { 2, "p0" } }, RppLibrary.IdentifyMainRefTrajectory());

            // When key 1 already uses the first trajectory, key 2 does not get it a second time.
            MainModule.TrajNumbersReferencedDict[1] = "Other";
            Assert.Equal(new Dictionary<int, string> { { 1, "p0" } }, RppLibrary.IdentifyMainRefTrajectory());

            // With no trajectories at all the fall-back itself throws.
            MainModule.ListOfTrajectories.Clear();
            Assert.Throws<ArgumentOutOfRangeException>(() => RppLibrary.IdentifyMainRefTrajectory());
        }

        [Fact]
        public void TestForFolderAcceptsTheProcessingFoldersTheReadersUse()
        {
            // The readers' layout: folder + @"\05_INS-GPS_PROC" and @"\06_WELNENEX_PROC" (on Linux, names holding the backslash).
            string project = Path.Combine(_folder, "proj");
            Directory.CreateDirectory(project + @"\05_INS-GPS_PROC");
            Directory.CreateDirectory(project + @"\06_WELNENEX_PROC");
            string other = Path.Combine(_folder, "other");
            Directory.CreateDirectory(other + @"\05_INS-GPS_PROC");
            try
            {
                Assert.Equal(Tuple.Create(true, "05_INS-GPS_PROC"), UtilitiesLibrary.TestForFolder(project));
                Assert.Equal("", MainModule._populateProblem);

                Assert.Equal(Tuple.Create(false, ""), UtilitiesLibrary.TestForFolder(other));
                Assert.Contains("Could not find 06_WELNENEX_PROC folder.", MainModule._populateProblem);
            }
            finally
            {
                MainModule._populateProblem = "";
            }
        }

        [Fact]
        public void FindImageryFilesCountsRawImagesAndLadybugFolders()
        {
            // The code looks in folder + @"\04_CAM_RAW\", on Linux one directory whose name holds the backslashes.
            string project = Path.Combine(_folder, "proj");
            string cam = project + @"\04_CAM_RAW\";
            Directory.CreateDirectory(Path.Combine(cam, "cam1Ladybug"));
            foreach (string name in new[] { "a.jpg", "proc_b.jpg", "c.dng", "d.iiq", "e.JPG", "f.jpeg", "g.tif", "small_h.jpg", "i.eif", "cam1Ladybug/j.png" })
            {
                File.WriteAllText(Path.Combine(cam, name), "");
            }

            var found = RppLibrary.FindImageryFiles(project);

            // raw: dng, iiq. imageFiles: a.jpg, proc_b.jpg counted twice, e.JPG, g.tif, j.png; .jpeg,
            // "small" and .eif are not counted.
            Assert.Equal(new Dictionary<string, double> { { "Ladybug", 1 }, { "raw", 2 }, { "imageFiles", 6 } }, found);
            Assert.Equal(new Dictionary<string, double> { { "raw", 0 }, { "imageFiles", 0 } }, RppLibrary.FindImageryFiles(_folder));
        }

        [Fact]
        public void RetrieveScannerSystemDetailsReadsTheTableAndFallsBack()
        {
            ShippedFiles.Place(@"Resources\WelnenexScanners.json");

            Assert.Equal(Tuple.Create(40d, "degree", "BLS", "circular", 2, 1, "this is rest..."), RppLibrary.RetrieveScannerSystemDetails("VQ-880-G"));

            // Unlisted types get their family's figures and a note naming them.
            Assert.Equal(Tuple.Create(40d, "degree", "BLS", "circular", 2, 1, "Scanner type, VQ-860-G, is not listed."), RppLibrary.RetrieveScannerSystemDetails("VQ-860-G"));
            Assert.Equal(Tuple.Create(30d, "m", "MLS", "parallel", 1, 3, "Scanner type, VMX-RAIL-2, is not listed."), RppLibrary.RetrieveScannerSystemDetails("VMX-RAIL-2"));
            Assert.Equal(Tuple.Create(0d, "", "", "", 0, 0, "Scanner type, XYZ-1, is not listed."), RppLibrary.RetrieveScannerSystemDetails("XYZ-1"));
        }
    }
}
