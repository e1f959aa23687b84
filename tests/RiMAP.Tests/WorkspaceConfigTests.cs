using System;
using System.IO;
using System.Threading.Tasks;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using Newtonsoft.Json.Linq;
using Xunit;
using Settings = RiMAP.Properties.Settings;

namespace RiMAP.Tests
{
    /// <summary>
    /// The workspace registry (workspaceConfigJson.json under the user's local application data) and the
    /// workspace folder checks. Local application data is pointed at a temp folder (XDG_DATA_HOME) for the registry.
    /// </summary>
    public class WorkspaceConfigTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "rimap-wsp-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public WorkspaceConfigTests()
        {
            // Settings are loaded first, so that Settings.Default.Save keeps writing where it writes in every test;
            // GetFolderPath answers "" for a folder that does not exist, so the folder is made first.
            _ = Settings.Default.RiMAP_ConfigFilePath;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(_root, "data")).FullName);
        }

        public void Dispose()
        {
            MainModule.NumAccessibleInConfig = 0;
            MainModule.RiMAPModuleSettings.Clear();
            MainModule.WspNotFound = false;
            MainModule.FlagCreateNewGdb = false;
            MainModule.FlagWSPDbAlreadyExists = false;
            MainModule.DBDict.Clear();
            MainModule.GeodatabasePath = string.Empty;
            Settings.Default.Reset();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _oldDataHome);
            Directory.Delete(_root, true);
        }

        private static JObject Workspace(string name, string folder, string gdb = "", string portal = "https://portal.example/portal") => new JObject(
            new JProperty("Name", name), new JProperty("Folder", folder), new JProperty("GDBPath", gdb), new JProperty("DatabaseConnectionPath", ""),
            new JProperty("DatabasePlatform", "FileGDB"), new JProperty("Portal", portal), new JProperty("PortalFolder", ""), new JProperty("Accessible", "?"));

        // Writes the registry where the add-in looks for it and returns its path.
        private static string WriteConfig(string text)
        {
            string path = MainModule.getLocalConfigPath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void SetupConfigFilePath_FlagsEachWorkspaceAccessibleOrNot_AndRewritesTheRegistry()
        {
            string here = Directory.CreateDirectory(Path.Combine(_root, "wsA")).FullName;
            string gone = Path.Combine(_root, "wsB");
            string path = WriteConfig(new JObject(new JProperty("Version", "2"), new JProperty("Workspaces", new JArray(Workspace("A", here), Workspace("B", gone)))).ToString());

            Assert.True(MainModule.SetupConfigFilePath());

            Assert.Equal(path, MainModule.ConfigFilePath);
            Assert.Equal(path, Settings.Default.RiMAP_ConfigFilePath);
            Assert.Equal(1, MainModule.NumAccessibleInConfig);
            JObject saved = JObject.Parse(File.ReadAllText(path));
            Assert.Equal("2", (string)saved["Version"]);
            Assert.Equal(new[] { "yes", "no" }, new[] { (string)saved["Workspaces"][0]["Accessible"], (string)saved["Workspaces"][1]["Accessible"] });
            Assert.Equal("https://portal.example/portal", (string)saved["Workspaces"][1]["Portal"]);
        }

        [Fact]
        public void SetupConfigFilePath_IsFalse_ForAMissingOrEmptyRegistry_AndLeavesItAsItWas()
        {
            string path = MainModule.getLocalConfigPath();
            Assert.False(MainModule.SetupConfigFilePath());
            Assert.False(File.Exists(path));

            WriteConfig("");
            Assert.False(MainModule.SetupConfigFilePath());
            Assert.Equal("", File.ReadAllText(path));
        }

        [Fact]
        public void HandelSavedSettings_AppliesTheSavedWorkspace_OrFlagsItNotFound()
        {
            string folder = Directory.CreateDirectory(Path.Combine(_root, "wsA")).FullName;
            string gdb = Path.Combine(folder, "RiMAP.gdb");
            WriteConfig(new JObject(new JProperty("Workspaces", new JArray(Workspace("Other", Path.Combine(_root, "wsB")), Workspace("A", folder, gdb)))).ToString());
            Assert.True(MainModule.SetupConfigFilePath());
            MainModule.RiMAPModuleSettings["RiMAPSavedWorkspace"] = folder;

            Assert.True(MainModule.HandelSavedSettings());

            Assert.Equal(folder, Settings.Default.RiMAP_SelectedWorkspace_Path);
            Assert.Equal("A", Settings.Default.RiMAP_SelectedWorkspace_Name);
            Assert.Equal(gdb, Settings.Default.RiMAP_SelectedDatabase_Path);
            Assert.Equal("RiMAP.gdb", Settings.Default.RiMAP_SelectedDatabase_Name);
            Assert.Equal(gdb, Settings.Default.RiMAP_Geodatabase_Path);
            Assert.Equal("FileGDB", Settings.Default.RiMAP_Geodatabase_Platform);
            Assert.Equal("https://portal.example/portal", Settings.Default.RiMAP_Portal_Url);
            Assert.False(MainModule.WspNotFound);

            // A saved workspace that the registry lists only with a missing folder is not applied.
            MainModule.RiMAPModuleSettings["RiMAPSavedWorkspace"] = Path.Combine(_root, "wsB");
            Assert.False(MainModule.HandelSavedSettings());
            Assert.True(MainModule.WspNotFound);
        }

        [Fact]
        public async Task SetMainModuleVariables_ListsTheAppliedWorkspaceDatabase_SoItCanBeSelectedByName()
        {
            // The module applies a saved workspace once a project is open.
            if (Project.Current == null)
                await Project.OpenAsync(Path.Combine(Path.GetTempPath(), "RiMAP.Tests.aprx"));
            string folder = Directory.CreateDirectory(Path.Combine(_root, "wsA")).FullName;
            string gdb = Path.Combine(folder, "RiMAP.gdb");
            WriteConfig(new JObject(new JProperty("Workspaces", new JArray(Workspace("A", folder, gdb)))).ToString());
            Assert.True(MainModule.SetupConfigFilePath());
            MainModule.RiMAPModuleSettings["RiMAPSavedWorkspace"] = folder;
            Assert.True(MainModule.HandelSavedSettings());

            // Then the module variables are set from it, as OnProjectOpened and ActivateStates go on.
            await MainModule.SetMainModuleVariables();
            Assert.Equal(gdb, MainModule.DBDict["RiMAP.gdb"]);

            MainModule.GeodatabasePath = string.Empty;
            MainModule.SetDBPathOnSelection("RiMAP.gdb");
            Assert.Equal(gdb, MainModule.GeodatabasePath);

            // A workspace saved without a database leaves the path empty, which the geodatabase check can't take: the
            // error fails the task that the callers drop, and no longer leaves an async void method to bring the host down.
            Settings.Default.RiMAP_SelectedDatabase_Path = "";
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(MainModule.SetMainModuleVariables);
        }

        [Fact]
        public void ParseWorkspace_FindsTheWorkspaceDatabase_OrFlagsANewOne()
        {
            string ws = Directory.CreateDirectory(Path.Combine(_root, "ws")).FullName;
            Directory.CreateDirectory(Path.Combine(ws, "Other.gdb"));   // only RiMAP.gdb counts
            Settings.Default.RiMAP_SelectedDatabase_Path = Path.Combine(ws, "RiMAP.gdb");
            Settings.Default.RiMAP_Geodatabase_Path = "";

            MainModule.ParseWorkspace(ws);
            Assert.True(MainModule.FlagCreateNewGdb);
            Assert.False(FrameworkApplication.State.Contains("active_state_addgdb"));
            Assert.Equal("", Settings.Default.RiMAP_Geodatabase_Path);

            // A geodatabase connection file, in any letter case, counts as the workspace's database.
            File.WriteAllText(Path.Combine(ws, "conn.SDE"), "DBMS=PostgreSQL");
            MainModule.ParseWorkspace(ws);
            Assert.False(MainModule.FlagCreateNewGdb);
            Assert.True(MainModule.FlagWSPDbAlreadyExists);
            Assert.True(FrameworkApplication.State.Contains("active_state_addgdb"));
            Assert.Equal(Settings.Default.RiMAP_SelectedDatabase_Path, Settings.Default.RiMAP_Geodatabase_Path);

            File.Delete(Path.Combine(ws, "conn.SDE"));
            Directory.CreateDirectory(Path.Combine(ws, "RiMAP.gdb"));
            MainModule.FlagCreateNewGdb = true;
            MainModule.ParseWorkspace(ws);
            Assert.False(MainModule.FlagCreateNewGdb);

            // A missing workspace folder leaves the workspace unconfigured.
            MainModule.WorkspaceConfigured = true;
            MainModule.ParseWorkspace(Path.Combine(_root, "missing"));
            Assert.False(MainModule.WorkspaceConfigured);
            FrameworkApplication.State.Deactivate("active_state_addgdb");
        }
    }
}
