/*
 * Keeps the add-in's shared static state in an ArcGIS Pro module and reads project (.rpp) XML into
 * observable lists for import. Opening a project runs GetRiMAPAddInConfig, which refreshes the
 * local JSON workspace config, and then applies a saved workspace through HandelSavedSettings,
 * ParseWorkspace, CheckandSelectPortal and SetMainModuleVariables, switching framework states at
 * each branch. An import calls ClearLists and then PopulateLists, which picks reader methods by
 * the file's minor version and awaits the camera, system, scan, project and trajectory readers in
 * that order. Each reader parses on a QueuedTask, adds items under _lockItemCollection, and
 * accumulates problem text and error, warning and support counters that PopulateLists judges per
 * ImportMode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Events;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Internal.Core;
using ArcGIS.Desktop.Internal.Mapping;
using ArcGIS.Desktop.Internal.Mapping.CommonControls;
using ArcGIS.Desktop.Mapping;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RiMAP.Common;
using RiMAP.Properties;
using RiMAP.UI.BatchGUI;
using RiMAP.UI.CustomXaml;
using RiMAP.UI.DMWindow;
using RiMAP.UI.Reporting;
using RiMAP.UI.RibbonTools;
using RiMAP.UI.SingleImport;
using RiMAP.UI.WorkspaceControls.WorkspaceConfigWindow;
using RiMAP.UI.WorkspaceControls.WorkspaceManagement;
using RiMAP.UI.WorkspaceControls.WorkspaceSelect;
using static RiMAP.UI.BatchGUI.BatchWizardDockpaneView;
using DockPane = ArcGIS.Desktop.Framework.Contracts.DockPane;
using MessageBox = System.Windows.MessageBox;



namespace RiMAP
{
    /// <summary>
    /// Most members are static, so ribbon controls, view models and library code read and write
    /// them directly, while the single framework-created instance, reached through Current,
    /// receives module callbacks and project events. Many setters push values into view models, and
    /// the reader methods share the same lists, dictionaries and counters, so clearing and reading
    /// must follow the order that ClearLists and PopulateLists use.
    /// </summary>
    internal class MainModule : ArcGIS.Desktop.Framework.Contracts.Module
    {
        /// <summary>
        /// Flips one framework state condition: an active state is deactivated and an inactive one
        /// is activated, so two calls in a row restore the original condition.
        /// </summary>
        public static void ToggleState(string stateID)
        {
            if (FrameworkApplication.State.Contains(stateID))
            {
                FrameworkApplication.State.Deactivate(stateID);
                return;
            }
            FrameworkApplication.State.Activate(stateID);
        }

        /// <summary>
        /// Puts the ribbon into its configured condition: the configured, import and
        /// active_state_dm states go on and the preconfigure and select states go off.
        /// CheckandSelectPortal then turns active_state_dm off and on again around its own lookup.
        /// SetMainModuleVariables is called without await, so the workspace map removal on the next
        /// line starts as soon as that method reaches its first await, before the geodatabase
        /// counts have been read.
        /// </summary>
        public static void ActivateStates()
        {
            log.Debug(".Activate States.");
            FrameworkApplication.State.Activate("configured_state");
            FrameworkApplication.State.Activate("active_state_import");
            FrameworkApplication.State.Activate("active_state_dm");
            FrameworkApplication.State.Deactivate("preconfigure_state");
            FrameworkApplication.State.Deactivate("select_state");
            CheckandSelectPortal(Settings.Default.RiMAP_Portal_Url);
            SetMainModuleVariables();
            ProLibrary.RemovePreviousWorkspaceMap();
            log.Debug("_Activate States_done");
        }

        /// <summary>
        /// Finds the configured portal whose PortalUri text equals portalUrl, makes it
        /// SelectedPortal, and checks its sign-on state on a QueuedTask. active_state_dm is turned
        /// off while this runs and turned back on at the end. A null or unmatched URL leaves
        /// SelectedPortal unchanged and only logs that nothing matched; portalGood starts out false
        /// and is only changed inside the queued sign-on check.
        /// </summary>
        public static bool CheckandSelectPortal(string portalUrl)
        {
            log.Debug(".Check and Select Portals. " + portalUrl);
            FrameworkApplication.State.Deactivate("active_state_dm");
            ArcGISPortal testPortal = null;
            bool portalGood = false;

            // There is no break, so if several portals have the same URI text the last one in the
            // list wins. Matching is plain string equality, so a stored URL that differs only in
            // letter case or by a trailing slash does not match.
            foreach (ArcGISPortal portal in ArcGISPortalManager.Current.GetPortals())
            {
                if (portal.PortalUri.ToString() == portalUrl)
                {
                    log.Debug("portaluri == selected portal");
                    testPortal = portal;
                }
            }

            log.Debug("We will now test portal: " + testPortal?.PortalUri);
            if (testPortal != null)
            {
                SelectedPortal = testPortal;
                // IsSignedOn is called on the Pro worker thread; the lambda only records the
                // answer in portalGood and writes the matching log lines.
                QueuedTask.Run(() =>
                {
                    if (testPortal.IsSignedOn())
                    {
                        log.Debug("Portal is signed on");
                        log.Debug("_Check and Select Portals_done and true");
                        portalGood = true;
                        return;
                    }
                    log.Warn("Portal is either inaccessible or not signed on. -> DM window deactivated");
                    log.Warn("_Check and Select Portals_done and false ");
                    portalGood = false;
                });
            }
            else
            {
                log.Debug("_Check and Select Portals_done no portal match input so default returned false. Test portal = null");
            }

            // Reached on both the matched and the unmatched path, so the state turned off at the
            // start of the method is restored either way.
            FrameworkApplication.State.Activate("active_state_dm");
            return portalGood;
        }

        /// <summary>
        /// Builds a DatabaseConnectionFile from filePath as a Uri, reads its connection properties
        /// and returns the name of the DBMS enum value. filePath must be a path that the Uri
        /// constructor accepts, otherwise the constructor throws before any database work happens.
        /// </summary>
        public static string GetDBPlatform(string filePath)
        {
            return DatabaseClient.GetDatabaseConnectionProperties(new DatabaseConnectionFile(new Uri(filePath))).DBMS.ToString();
        }

        /// <summary>
        /// Copies the selected workspace and database from the persisted Settings into the static
        /// properties, rebuilds the two ribbon combo boxes, resets the schema flags and reloads the
        /// project and trajectory counts. The count query runs only when the selected geodatabase
        /// exists. The current workspace folder is finally stored in the module settings through
        /// OnSaveCommitWorkspace. Errors are logged and rethrown, so they surface in the returned
        /// Task rather than at the call site.
        /// </summary>
        internal static async Task SetMainModuleVariables()
        {
            log.Debug(".Set Main Module Variables.");
            try
            {
                GeodatabasePath = Settings.Default.RiMAP_SelectedDatabase_Path;
                SelectedDatabaseName = Settings.Default.RiMAP_SelectedDatabase_Name;
                WorkspaceFolder = Settings.Default.RiMAP_SelectedWorkspace_Path;
                WorkspaceName = Settings.Default.RiMAP_SelectedWorkspace_Name;
                DatabasePlatform = Settings.Default.RiMAP_Geodatabase_Platform;
                // The ribbon lists the workspace folder, and its geodatabase as the one database,
                // selected; ClearRibbon empties the database list and DBDict first.
                WorkspaceFolderComboBox?.ClearItems();
                WorkspaceFolderComboBox?.AddItem(new ComboBoxItem(WorkspaceFolder));
                ClearRibbon();
                // DBDict maps the combo item text to its path so that SetDBPathOnSelection can
                // resolve the user's later choice; the indexer overwrites any entry that
                // ClearRibbon left behind when the database combo box wasn't assigned.
                DBDict[SelectedDatabaseName] = GeodatabasePath;
                var dbItem = new ComboBoxItem(SelectedDatabaseName);
                // The null-conditional calls let this method run before the ribbon controls exist;
                // in that case only DBDict and the static fields change.
                DatabaseConnectComboBox?.AddItem(dbItem);
                DatabaseConnectComboBox?.SelectItem(dbItem);
                ResetSchemaStatus();
                // Reset before the existence check so that a workspace without a geodatabase
                // reports (0, 0) instead of keeping the previous workspace's counts.
                ProjTrajCounts = new Tuple<long, long>(0, 0);

                if (await GeodataLibrary.GDBExistsAsync(Settings.Default.RiMAP_SelectedDatabase_Path))
                {
                    ProjTrajCounts = await UtilitiesLibrary.GetWspInfoCounts(Settings.Default.RiMAP_SelectedDatabase_Path);
                }

                OnSaveCommitWorkspace();
            }
            catch (Exception e)
            {
                log.Error("Error caught while setting main module variables: " + e.Message);
                throw;
            }
            log.Debug("_Set Main Module Variables_done");
        }

        /// <summary>
        /// Starts ProLibrary.CheckAndAddGDB without handing callers a Task, so ResetMapAndDB
        /// returns before the check has finished.
        /// </summary>
        internal static async void CheckForRiMAPWSPChange()
        {
            await ProLibrary.CheckAndAddGDB();
        }

        /// <summary>
        /// The previous workspace map is removed on every call; the geodatabase re-check runs only
        /// when ParseWorkspace has found an existing database in the workspace and raised
        /// FlagWSPDbAlreadyExists.
        /// </summary>
        internal static void ResetMapAndDB()
        {
            log.Info(".Reset Map and DB.");
            ProLibrary.RemovePreviousWorkspaceMap();
            if (FlagWSPDbAlreadyExists)
            {
                CheckForRiMAPWSPChange();
            }
        }

        /// <summary>
        /// Empties the four selected workspace and database entries in the in-memory Settings
        /// without calling Save; they only reach disk when a later Save runs, which the
        /// WorkspaceConfigured setter does right after this call in GetRiMAPAddInConfig.
        /// </summary>
        internal static void ClearWSPSettingVariables()
        {
            Settings.Default.RiMAP_SelectedWorkspace_Name = string.Empty;
            Settings.Default.RiMAP_SelectedWorkspace_Path = string.Empty;
            Settings.Default.RiMAP_SelectedDatabase_Name = string.Empty;
            Settings.Default.RiMAP_SelectedDatabase_Path = string.Empty;
        }

        /// <summary>
        /// Marks the project table, the extent, trajectory, location and overview feature classes,
        /// and the four project-to-class relationship classes as not found. ExtentProjectRCExists,
        /// OverviewProjectRCExists and TrajectoryProjectRCExists are not touched here and keep
        /// whatever value they held.
        /// </summary>
        internal static void ResetSchemaStatus()
        {
            ProjectTblExists = false;
            ExtentFCExists = false;
            TrajectoryFCExists = false;
            LocationFCExists = false;
            OverviewFCExists = false;
            ProjectTrajectoryRCExists = false;
            ProjectExtentRCExists = false;
            ProjectLocationRCExists = false;
            ProjectOverviewRCExists = false;
        }

        // the number of accessible directories in the config file.
        private static int _numAccessibleInConfig = 0;
        /// <summary>
        /// SetupConfigFilePath adds one per accessible workspace folder and does not zero the count
        /// first, so each call counts on top of the value already held.
        /// </summary>
        public static int NumAccessibleInConfig { get => _numAccessibleInConfig; set => _numAccessibleInConfig = value; }
        /// <summary>
        /// Builds the config file path from the local application data folder, a fixed log
        /// subfolder and a fixed JSON file name. Because the folder part already ends with a
        /// backslash, Path.Combine simply appends the file name. Nothing is created here; callers
        /// test File.Exists themselves.
        /// </summary>
        public static string getLocalConfigPath()
        {
            string localAppDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            string configFilePath = Path.Combine(localAppDataPath + $"\\WELNENEX\\RiMAP\\Log\\", "workspaceConfigJson.json");
            log.Debug("Config file path: " + configFilePath);

            return configFilePath;
        }


        /// <summary>
        /// Points ConfigFilePath at the local JSON config and, when the file exists and parses,
        /// rewrites it with a fresh Accessible value per workspace. Returns true only in that case:
        /// a missing file returns false without creating one, and a file that fails to parse
        /// returns false and is left untouched. Assigning ConfigFilePath also saves it to Settings,
        /// so the path is persisted even when false is returned.
        /// </summary>
        internal static bool SetupConfigFilePath()
        {
            log.Debug(".Set up Config File Path.");
            bool configExists = false;

            ConfigFilePath = getLocalConfigPath();

            JObject workspacesJsonObject = new JObject();
            JArray workspacesJArray = new JArray();


            if (File.Exists(ConfigFilePath))
            {
                log.Debug("Config file exists. Begin checks... ");
                configExists = true;
                using (StreamReader sr = File.OpenText(ConfigFilePath))
                {
                    try
                    {
                        // The cast throws for an empty file or for a root that isn't a JSON
                        // object, and both land in the catch below; a root object without a
                        // Workspaces key yields a null array here instead.
                        workspacesJsonObject = (JObject)JToken.ReadFrom(new JsonTextReader(sr));
                        workspacesJArray = (JArray)workspacesJsonObject["Workspaces"];
                    }
                    catch (Exception)
                    {
                        log.Info("The config file exists but it is empty.");
                        configExists = false;
                        return configExists;
                    }

                    // Each entry is expected to carry a Folder string, and the check is made
                    // against the file system at this moment, so a share that is offline during
                    // start-up is written back as not accessible.
                    foreach (var workspace in workspacesJArray)
                    {
                        var folder = workspace["Folder"].ToString();
                        // adjust the the accessible flag and check the version of the config file
                        if (Directory.Exists(folder))
                        {
                            log.Debug(folder + " found.");
                            // Stored as the strings yes and no rather than booleans, so any other
                            // reader of the file has to compare the text.
                            workspace["Accessible"] = "yes";
                            NumAccessibleInConfig++;
                        }
                        else
                        {
                            log.Debug(folder + " is not accessible. We change the accessibility flag");
                            workspace["Accessible"] = "no";
                        }
                    }
                }

                // Opened only after the reader's using block has closed the file, because
                // File.CreateText truncates it and needs it free. Writing the JObject goes through
                // its ToString, which produces indented JSON, so the whole document is replaced by
                // the updated version carrying the new Accessible flags.
                using (StreamWriter writer = File.CreateText(ConfigFilePath))
                {
                    writer.Write(workspacesJsonObject);
                }
            }

            log.Debug("_Set up Config File Path_done");
            return configExists;
        }

        /// <summary>
        /// Looks up the workspace saved in the project's module settings inside the JSON config
        /// and, when that folder still exists, applies the entry to Settings through
        /// ResetAddInSettings and returns true. The config must exist at ConfigFilePath, because
        /// File.OpenText throws otherwise. An unreadable config leaves an empty array, so nothing
        /// matches. If the project has a saved workspace that no accessible entry matches,
        /// WspNotFound is raised so callers can react.
        /// </summary>
        internal static bool HandelSavedSettings()
        {
            string savedWspSettingPath = string.Empty;
            bool workspaceConfigured = false;

            JObject workspacesJsonObject = new JObject();
            JArray workspacesJArray = new JArray();

            using (StreamReader r = File.OpenText(ConfigFilePath))
            {
                try
                {
                    workspacesJsonObject = (JObject)JToken.ReadFrom(new JsonTextReader(r));
                    workspacesJArray = (JArray)workspacesJsonObject["Workspaces"];
                }
                catch (Exception)
                {
                    log.Info("The config file exists but it is empty.");
                }

                // if we have a saved module setting...
                if (RiMAPModuleSettings.ContainsKey("RiMAPSavedWorkspace"))
                {
                    savedWspSettingPath = RiMAPModuleSettings["RiMAPSavedWorkspace"];
                    log.Debug("saved wsp settings were found: " + savedWspSettingPath);
                }

                // Every entry is scanned: if two entries share the folder text and the folder
                // exists, ResetAddInSettings runs twice and the later entry's values are the ones
                // saved.
                foreach (var workspace in workspacesJArray)
                {
                    var folder = workspace["Folder"].ToString();
                    // Exact string comparison, so a difference in letter case or a trailing
                    // separator between the saved setting and the config entry counts as no match.
                    if (folder == savedWspSettingPath)
                    {
                        if (Directory.Exists(folder))
                        {
                            ResetAddInSettings(workspace);
                            workspaceConfigured = true;
                        }
                        else
                        {
                            log.Debug(folder + " is not accessible");
                        }
                    }
                }
                // This method only ever sets WspNotFound to true; it has no path that sets it back
                // to false.
                if (!workspaceConfigured && RiMAPModuleSettings.ContainsKey("RiMAPSavedWorkspace"))
                {
                    log.Error("The saved workspace from the settings is not available in the config"); //example: if the temp folder got deleted then the config config would not have an accessible wsp.
                    WspNotFound = true;
                }

            }

            return workspaceConfigured;
        }

        // lets us check if the workspace was not found and make further decisions
        public static bool WspNotFound { get => _wspNotFound; set => _wspNotFound = value; }
        private static bool _wspNotFound = false;

        /// <summary>
        /// Copies one config entry into the persisted Settings: folder, name, database path and
        /// name, platform and portal URL, then saves. A file geodatabase path takes precedence over
        /// a database connection path, and the database name is the last path segment from
        /// FileInfo.Name. A missing key makes ToString throw, which is logged and returns before
        /// Save, leaving the values already assigned changed in memory only.
        /// </summary>
        internal static void ResetAddInSettings(JToken workspace)
        {
            log.Info(".Reset Add In Settings.");
            try
            {
                Settings.Default.RiMAP_SelectedWorkspace_Path = workspace["Folder"].ToString();
                Settings.Default.RiMAP_SelectedWorkspace_Name = workspace["Name"].ToString();

                // Example: a GDBPath of C:\Work\Site\Data.gdb stores that path and the name
                // Data.gdb. When both paths are empty neither branch runs, and the previously
                // selected database path and name stay in place.
                if (!string.IsNullOrEmpty(workspace["GDBPath"].ToString()))
                {
                    Settings.Default.RiMAP_SelectedDatabase_Path = workspace["GDBPath"].ToString();
                    System.IO.FileInfo gdbInfo = new System.IO.FileInfo(workspace["GDBPath"].ToString());
                    var gdbName = gdbInfo.Name;
                    Settings.Default.RiMAP_SelectedDatabase_Name = gdbName;
                }
                else if (!string.IsNullOrEmpty(workspace["DatabaseConnectionPath"].ToString()))
                {
                    Settings.Default.RiMAP_SelectedDatabase_Path = workspace["DatabaseConnectionPath"].ToString();
                    System.IO.FileInfo gdbInfo = new System.IO.FileInfo(workspace["DatabaseConnectionPath"].ToString());
                    var gdbName = gdbInfo.Name;
                    Settings.Default.RiMAP_SelectedDatabase_Name = gdbName;
                }

                Settings.Default.RiMAP_Geodatabase_Platform = workspace["DatabasePlatform"].ToString();
                Settings.Default.RiMAP_Portal_Url = workspace["Portal"].ToString();

                // Mirrors the selected database path into the geodatabase path setting, the same
                // setting that SetDBPathOnSelection and PersistSettings write.
                Settings.Default.RiMAP_Geodatabase_Path = Settings.Default.RiMAP_SelectedDatabase_Path;
                Settings.Default.Save();
            }
            catch (Exception e)
            {
                log.Error("An error occured while persisting workspace settings. This will interupt everything!: " + e);
                return;
            }

            log.Info("_Reset Add In Settings_done");
        }

        /// <summary>
        /// Write-through flag: each assignment also stores the value in Settings and calls Save, so
        /// every set touches the user settings file.
        /// </summary>
        public static bool WorkspaceConfigured
        {
            get { return _workspaceConfigured; }
            set
            {
                _workspaceConfigured = value;

                Settings.Default.RiMAP_Workspace_Configured = value;
                Settings.Default.Save();
            }
        }

        private static bool _workspaceConfigured = false;

        internal static List<string> ListWspNames
        {
            get { return _listWspNames; }
            set { _listWspNames = value; }
        }
        private static List<string> _listWspNames = new List<string>();


        internal static List<string> ListWspDb
        {
            get { return _listWspDb; }
            set { _listWspDb = value; }
        }
        private static List<string> _listWspDb = new List<string>();


        /// <summary>
        /// Looks the module up by its framework ID on first use and caches it; if FindModule
        /// returns null nothing is cached and the next access tries again.
        /// </summary>
        public static MainModule Current
        {
            get
            {
                return _this ?? (_this = (MainModule)FrameworkApplication.FindModule("RiMAP_Module"));
            }
        }
        private static MainModule _this = null;

        // The batch logger.
        public static readonly ILog logBatch = LogManager.GetLogger("BatchLogger");

        #region UI References
        /// <summary>
        /// View model references assigned from outside this class; they stay null until then.
        /// Several setters here use BatchWizardDockpane, DMProWindow and WorkspaceManagementVM
        /// without null checks, and ClearLists and PopulateLists use whichever view model matches
        /// ImportMode, so the relevant one must be set before those members run.
        /// </summary>
        internal static ImportDockpaneViewModel ImportDockpane { get; set; }
        internal static BatchLogWinViewModel BatchLogWin { get; set; }
        internal static BatchReportWinViewModel BatchReportWin { get; set; }
        internal static BatchWizardDockpaneViewModel BatchWizardDockpane { get; set; }
        internal static ImportBatchSubPanelViewModel ImportBatchSubPanelDockpane { get; set; }
        internal static DMProWindowViewModel DMProWindow { get; set; }
        internal static WorkspaceConfigViewModel WorkspaceConfigWindow { get; set; }
        internal static ShowCustomTextLabel customTextLabel { get; set; }
        internal static WorkspaceManagementViewModel WorkspaceManagementVM { get; set; }
        internal static WorkspaceSelectViewModel WorkspaceSelectVM { get; set; }
        internal static WorkspaceConfigProWindowBaseViewModel workspaceConfigBaseVM { get; set; }

        #endregion
        #region Logging Setup
        internal static ILog Log
        {
            get { return log; }
        }

        internal static ILog LogBatch
        {
            get { return logBatch; }
        }

        private readonly static ILog log = LogManager.GetLogger("LogFileLogger");
        #endregion

        #region Batch Lists
        /// <summary>
        /// Filled only in Batch mode by AddToBatchErrorList; ClearLists does not empty it.
        /// </summary>
        public static List<BatchErrorItem> BatchErrorList = new List<BatchErrorItem>();
        public static List<string> BatchProjOverwritesList = new List<string>();
        /// <summary>
        /// Holds the last statement passed to AddToBatchErrorList in the current phase, so
        /// consecutive identical statements reach the batch log once.
        /// </summary>
        public static string lastStatement = "";
        /// <summary>
        /// Only entries whose processPhase equals this value are echoed to the batch log; entries
        /// of other phases are still kept in BatchErrorList.
        /// </summary>
        public static string batchProcessPhase = "Validate";
        public static List<PortalFeatureServiceLayer> FSlayers = new List<PortalFeatureServiceLayer>();
        #endregion

        #region RiMAP Add In Import Variables
        /// <summary>
        /// Path of the project file being read; the reader methods pass it as the project path of
        /// every batch error they record, so it must be set before PopulateLists runs.
        /// </summary>
        internal static string MainRppItemPath
        {
            get { return _mainrppItemPath; }
            set
            {
                _mainrppItemPath = value;
                log.Info("MAIN MODULE Path to Rpp Item: " + MainRppItemPath);
            }
        }


        internal static string MainListItemPath
        {
            get { return _mainListItemPath; }
            set
            {
                _mainListItemPath = value;
                log.Info("MAIN MODULE Path to RMPL list Item: " + MainListItemPath);
                // Forwards the list path to the batch wizard view model, so BatchWizardDockpane
                // must already be assigned whenever this property is set.
                BatchWizardDockpane.ListPath = MainListItemPath;
            }
        }

        /// <summary>
        /// Writes messageText to the batch logger at Info level, and only while ImportMode is
        /// Batch; messageType does not change the output.
        /// </summary>
        public static void LogToBatch(string messageType, string messageText) //v1.4.11 for logging to the batch txt file.
        {
            if (ImportMode == "Batch")
            {
                logBatch.Info((messageText));
            }
        }

        /// <summary>
        /// Records an error in BatchErrorList whenever ImportMode is Batch, and echoes it to the
        /// batch log when it belongs to the current phase, differs from the previous statement and
        /// isn't a title. Example: two Validate entries with statement A while batchProcessPhase is
        /// Validate log A once; a title with statement B followed by a detail with statement B logs
        /// nothing, because the title updates lastStatement without logging. In any other mode the
        /// call does nothing.
        /// </summary>
        public static void AddToBatchErrorList(string processPhase, string projectPath, string statement, string errorVerbose = "", string contentType = "")
        { //v1.4.11
            //had to move this here for batch access to the error list
            if (ImportMode == "Batch")
            {
                BatchErrorItem batchErrorItem = new BatchErrorItem();
                batchErrorItem.processPhase = processPhase;
                batchErrorItem.projectPath = projectPath;
                batchErrorItem.statement = statement;
                batchErrorItem.errorVerbose = errorVerbose;
                batchErrorItem.contentType = contentType;
                // Stored before the logging check, so BatchErrorList keeps every Batch-mode entry,
                // including repeats and entries from other phases.
                BatchErrorList.Add(batchErrorItem);

                if (batchProcessPhase == processPhase)
                {
                    if (statement != lastStatement && contentType != "title")
                    { LogToBatch("Normal", "    " + statement); }
                    // Updated for every entry of the current phase, titles included, which is what
                    // suppresses a detail that repeats its title.
                    lastStatement = statement;
                }
            }
        }

        private static string _mainrppItemPath = "";
        private static string _mainListItemPath = "initial";
        #endregion

        #region Import Restriction Schemes
        // restriction schemes:
        // InActive state import: project = false, single = false, register=false, fc=false, process=false, file = false;
        // Base state import: project = true, single = false, register=false, fc=false, process=false, file = false;
        // Project State Import: project = true, single = false, register=false, fc=false, process=false, file = true;
        // Ready to import state import: project = true, single = false, register=false, fc=false, process=true, file = true
        // singleImport_ready state import: project = true, single = True, register=false, fc=false, process=true, file = true;


        internal static bool ActivateImportBtn
        {
            get { return _activateImportBtn; }
            // Pushes the value into the batch wizard's ImportReady, so BatchWizardDockpane must be
            // assigned before this is set.
            set
            {
                _activateImportBtn = value;
                BatchWizardDockpane.ImportReady = ActivateImportBtn;
            }
        }
        private static bool _activateImportBtn = false;

        internal static bool ActivateBackBtn
        {
            get { return _activateBackBtn; }
            // Same forwarding for the wizard's back button through BackActive, with the same
            // requirement that BatchWizardDockpane is assigned.
            set
            {
                _activateBackBtn = value;
                BatchWizardDockpane.BackActive = ActivateBackBtn;
            }
        }

        private static bool _activateBackBtn = false;

        internal static bool NoWSPAccessible
        {
            get { return _noWSPAccessible; }
            set { _noWSPAccessible = value; }
        }
        private static bool _noWSPAccessible = false;

        internal static bool DMsyncAvailable
        {
            get { return _DMsyncAvailable; }
            // Forwards to DMProWindow.IsSyncValid; setting this while DMProWindow is still null
            // throws a NullReferenceException.
            set
            {
                _DMsyncAvailable = value;
                DMProWindow.IsSyncValid = value;
            }
        }
        private static bool _DMsyncAvailable = false;
        #endregion

        //v1.4.4
        #region Portal Types Variables
        internal static ArcGISPortal SelectedPortal
        {
            get { return _selectedPortal; }
            // Stores any value, null included, but writes a log line only when a portal is set.
            set
            {
                _selectedPortal = value;
                if (SelectedPortal != null)
                {
                    log.Info($"!!new portal selected from MainModule {SelectedPortal.PortalUri}");
                }

            }
        }

        private static ArcGISPortal _selectedPortal;

        public static string PortalType
        {
            get { return _portalType; }
            set
            {
                _portalType = value;
                log.Debug(" Portal Type identified as " + PortalType);
            }
        }

        private static string _portalType = "AGOL";
        #endregion

        #region Import Variables
        internal static string ImportMode // v1.4.12 indicates that we are using single dockpane or batch subpanel. values = "Single" "Batch" "DMtab"
        {
            get { return _importMode; }
            // ClearLists and PopulateLists switch on this text; any other value, including the
            // initial empty one, matches no case, so neither of them touches a view model.
            set
            {
                _importMode = value;
                log.Info("Import Mode: " + ImportMode);
            }
        }

        private static string _importMode = "";


        /// <summary>
        /// Root folder of the project being read: PopulateLists derives FolderName05 from it, the
        /// trajectory and scan readers pass it to SearchForFile, and PopulateSystemDescription5
        /// looks for its 00_SYSTEM folder beneath it.
        /// </summary>
        internal static string CurrentFolderDirectory
        {
            get { return _currentFolderDirectory; }
            set
            {
                _currentFolderDirectory = value;
                log.Info("The Current Folder Directory is: " + CurrentFolderDirectory);
            }
        }

        internal static string CommentsInput
        {
            get { return _commentsInput; }
            set
            {
                _commentsInput = value;
                log.Debug("The input Comments are:: " + CommentsInput);
            }
        }

        private static string _currentFolderDirectory, _currentUnits, _chosenUnits, _folderName05, _projectType;
        private static string _commentsInput = "";

        /// <summary>
        /// The backing field is internal, so code that writes it directly skips the logging that
        /// the HaveCurrentListM setter does.
        /// </summary>
        internal static bool _haveCurrentListM = false;

        internal static bool HaveCurrentListM
        {
            get { return _haveCurrentListM; }
            set
            {
                log.Debug("Have Current lists changed to: " + value);
                _haveCurrentListM = value;
            }
        }

        internal static string CurrentUnits
        {
            get { return _currentUnits; }
            set { _currentUnits = value; }
        }
        internal static string ChosenUnits
        {
            get { return _chosenUnits; }
            set { _chosenUnits = value; }
        }
        internal static string FolderName05
        {
            get { return _folderName05; }
            set { _folderName05 = value; }
        }
        internal static string ProjectType
        {
            get { return _projectType; }
            set { _projectType = value; }
        }
        #endregion
        #region Add GDB to project

        internal static string StatusDashboardLink = string.Empty;
        internal static string DashboardLink = string.Empty;
        internal static string FSLink = string.Empty;
        internal static string WebAppLink = string.Empty;
        /// <summary>
        /// Set to true by a scan reader once it has gone through every record without an unhandled
        /// exception; PopulateLists requires it before accepting a project. ClearLists leaves it
        /// unchanged.
        /// </summary>
        internal static bool _passedTest = false; // test for at least 1 waveform and scan record returned.

        internal static int defaultProjection = 3857;

        /// <summary>
        /// Set by the trajectory readers: false at their start and true once any trajectory carries
        /// a .pofx file.
        /// </summary>
        internal static bool PofxFullAvailable
        {
            get { return _pofxFull; }
            set
            {
                _pofxFull = value;
                log.Debug("pofx Available set to " + PofxFullAvailable);
            }
        }
        /// <summary>
        /// Set by the scan readers from the first lasdata of the records; true switches every
        /// record to the per-lasdata pofx reading path.
        /// </summary>
        internal static bool PofxIndiAvailable
        {
            get { return _pofxIndi; }
            set
            {
                _pofxIndi = value;
                log.Debug("pofx Available set to " + PofxIndiAvailable);
            }
        }

        private static bool _pofxFull, _pofxIndi = false;
        /// <summary>
        /// Created in Initialize and dropped in Uninitialize, so it is null outside the module's
        /// lifetime.
        /// </summary>
        internal static HttpClient HttpClient
        {
            get { return _httpClient; }
        }

        public static string GeodatabasePath
        {
            get { return _gdbPath; }
            set
            {
                _gdbPath = value;
                log.Debug("Geodatabase path changed to: " + _gdbPath);
            }
        }
        private static string _gdbPath = string.Empty;

        internal static Geodatabase LocalGeodatabase
        {
            get { return _gdbLocal; }
            set { _gdbLocal = value; }
        }

        /// <summary>
        /// Project and trajectory counts from UtilitiesLibrary.GetWspInfoCounts;
        /// SetMainModuleVariables resets it to (0, 0) and refills it only when the selected
        /// geodatabase exists.
        /// </summary>
        public static Tuple<long, long> ProjTrajCounts { get { return _projtrajcounts; } set { _projtrajcounts = value; } }


        internal static Table LocalProjectTbl
        {
            get { return _tblProjectLocal; }
            set { _tblProjectLocal = value; }
        }
        internal static FeatureClass LocalExtentFC
        {
            get { return _fcExtentLocal; }
            set { _fcExtentLocal = value; }
        }
        internal static FeatureClass LocalTrajectoryFC
        {
            get { return _fcTrajectoryLocal; }
            set { _fcTrajectoryLocal = value; }
        }
        internal static FeatureClass LocalOverviewFC
        {
            get { return _fcOverviewLocal; }
            set { _fcOverviewLocal = value; }
        }
        internal static RelationshipClass LocalExtentProjectRC
        {
            get { return _rcExtentProjectLocal; }
            set { _rcExtentProjectLocal = value; }
        }
        internal static RelationshipClass LocalOverviewProjectRC
        {
            get { return _rcOverviewProjectLocal; }
            set { _rcOverviewProjectLocal = value; }
        }
        internal static RelationshipClass LocalTrajectoryProjectRC
        {
            get { return _rcTrajectoryProjectLocal; }
            set { _rcTrajectoryProjectLocal = value; }
        }

        internal static bool ProjectTblExists
        {
            get { return _projectTblExists; }
            set { _projectTblExists = value; }
        }
        internal static bool ExtentFCExists
        {
            get { return _extentFCExists; }
            set { _extentFCExists = value; }
        }
        internal static bool OverviewFCExists
        {
            get { return _overviewFCExists; }
            set { _overviewFCExists = value; }
        }
        internal static bool TrajectoryFCExists
        {
            get { return _trajFCExists; }
            set { _trajFCExists = value; }
        }
        internal static bool LocationFCExists
        {
            get { return _locationFCExists; }
            set { _locationFCExists = value; }
        }
        internal static bool ExtentProjectRCExists
        {
            get { return _extentProjectRCExists; }
            set { _extentProjectRCExists = value; }
        }
        internal static bool ProjectExtentRCExists
        {
            get { return _projectExtentRCExists; }
            set { _projectExtentRCExists = value; }
        }
        internal static bool ProjectLocationRCExists
        {
            get { return _projectLocationRCExists; }
            set { _projectLocationRCExists = value; }
        }
        internal static bool OverviewProjectRCExists
        {
            get { return _overviewProjectRCExists; }
            set { _overviewProjectRCExists = value; }
        }
        internal static bool ProjectOverviewRCExists
        {
            get { return _projectOverviewRCExists; }
            set { _projectOverviewRCExists = value; }
        }
        internal static bool TrajectoryProjectRCExists
        {
            get { return _trajectoryProjectRCExists; }
            set { _trajectoryProjectRCExists = value; }
        }
        internal static bool ProjectTrajectoryRCExists
        {
            get { return _projectTrajectoryRCExists; }
            set { _projectTrajectoryRCExists = value; }
        }

        /// <summary>
        /// Only the last declarator has an initializer, but bool fields default to false, so every
        /// flag here starts false.
        /// </summary>
        private static bool _projectTblExists, _extentFCExists, _overviewFCExists, _trajFCExists, _locationFCExists = false;

        private static bool _extentProjectRCExists, _projectExtentRCExists, _projectLocationRCExists,
                            _overviewProjectRCExists, _projectOverviewRCExists,
                            _trajectoryProjectRCExists, _projectTrajectoryRCExists = false;

        #endregion

        private static HttpClient _httpClient = null;

        #region Geodatabase Variables
        /// <summary>
        /// These geodatabase, table, feature class and relationship handles are disposed in
        /// OnProjectClosing when set; the local ones are also exposed through the internal
        /// properties above.
        /// </summary>
        private static Geodatabase _gdbLocal = null;
        private static Geodatabase _gdbPortal = null;
        private static Geodatabase _gdbBase = null;


        private static Table _tblProjectLocal = null;
        private static FeatureClass _fcExtentLocal = null;
        private static FeatureClass _fcTrajectoryLocal = null;
        private static FeatureClass _fcOverviewLocal = null;

        private static Table _tblProjectPortal = null;
        private static FeatureClass _fcExtentPortal = null;
        private static FeatureClass _fcTrajectoryPortal = null;
        private static FeatureClass _fcOverviewPortal = null;


        private static RelationshipClass _rcExtentProjectLocal = null;
        private static RelationshipClass _rcOverviewProjectLocal = null;
        private static RelationshipClass _rcTrajectoryProjectLocal = null;

        private static RelationshipClass _rcExtentProjectPortal = null;
        private static RelationshipClass _rcOverviewProjectPortal = null;
        private static RelationshipClass _rcTrajectoryProjectPortal = null;


        internal static string rimapFeatureServiceItemId = string.Empty;
        internal static string rimapFeatureServiceName = string.Empty;
        internal static string rimapFeatureServiceUrl = string.Empty;
        internal static string rimapProjectsWebMapItemId = string.Empty;
        internal static string rimapSearcherWebMapItemId = string.Empty;
        internal static string rimapSearcherAppItemID = string.Empty;
        internal static string rimapDashboardItemID = string.Empty;
        internal static string rimapStatusDashboardItemID = string.Empty;
        internal static string createFSjsonPath = string.Empty;

        internal static Dictionary<string, string> RecordsThatWereRemoved = new Dictionary<string, string>();

        /// <summary>
        /// Guards each check-then-add on the shared observable collections, so two readers on
        /// different threads cannot both pass the Any test and add the same item.
        /// </summary>
        internal static readonly object _lockItemCollection = new object();

        /// <summary>
        /// Names of records that a scan reader rejected for a missing rdb, rdbx, pofx or pof file;
        /// each rejected record is added once per read, because the reader leaves that record's
        /// lasdata loop right after adding it.
        /// </summary>
        internal static List<string> _recordsToRemove = new List<string>();

        /// <summary>
        /// Record position to record name, keyed by RecordCount; Add throws on a reused key, so
        /// ClearLists has to reset both before another read.
        /// </summary>
        internal static Dictionary<int, string> Recordsdict = new Dictionary<int, string>();
        /// <summary>
        /// Single-digit indexes of the original records that cut rxp files link to, one entry per
        /// cut lasdata.
        /// </summary>
        internal static List<int> refRxpOriginalintli = new List<int>();

        //for the flagging of potential issues
        internal static int _errorflag = 0;
        /// <summary>
        /// Warnings let a Single-mode import continue after the user confirms, while any error
        /// blocks it. _supportflag is raised at most once per read for an unrecognised scanner
        /// type, and _cutflag counts cut rxp links. ClearLists zeroes all four.
        /// </summary>
        internal static int _warningflag = 0;
        internal static int _supportflag = 0;
        internal static int _cutflag = 0;
        #endregion

        #region Trajectory and Scan Record Variables
        private static List<int> _selectedtrajlist = new List<int>();
        private static List<int> _trajNumbersReferencedList = new List<int>();
        private static Dictionary<int, string> _trajNumbersReferencedDict = new Dictionary<int, string>();
        private static Dictionary<int, string> _referencedTrajPaths = new Dictionary<int, string>();
        private static List<string> _notAvailableTrajName = new List<string>();
        private static Dictionary<string, double> _imageryAvailable = new Dictionary<string, double>();

        /// <summary>
        /// Full-project trajectory counts by file type, accumulated by the trajectory readers and
        /// zeroed in ClearLists.
        /// </summary>
        private static int _fullPofxTrajCount = 0;
        private static int _fullPofTrajCount = 0;
        internal static string _populateProblem = "";

        private static bool _overwriteFlag = false;

        private static double _totalCaptureDist = 0.0;
        private static string _totalCaptureTime = string.Empty;

        private static double _totalScannerOnDistance = 0.0;

        private static double _totalBatchProjects = 0.0;

        internal static bool OverwriteFlag
        {
            get { return _overwriteFlag; }
            set { _overwriteFlag = value; }
        }
        internal static double TotalCaptureDistance
        {
            get { return _totalCaptureDist; }
            set { _totalCaptureDist = value; }
        }
        internal static string TotalCaptureTime
        {
            get { return _totalCaptureTime; }
            set { _totalCaptureTime = value; }
        }
        internal static double TotalScannerOnDistance
        {
            get { return _totalScannerOnDistance; }
            set { _totalScannerOnDistance = value; }
        }
        internal static double TotalBatchProjects
        {
            get { return _totalBatchProjects; }
            set { _totalBatchProjects = value; }
        }

        private static List<int> SelectedTrajList
        {
            get { return _selectedtrajlist; }
            set { _selectedtrajlist = value; }
        }
        /// <summary>
        /// Distinct trajectory indexes referenced by lasdata nodes; PopulateLists rejects a project
        /// whose scan records leave this empty.
        /// </summary>
        internal static List<int> TrajNumbersReferencedList
        {
            get { return _trajNumbersReferencedList; }
            set { _trajNumbersReferencedList = value; }
        }
        /// <summary>
        /// Trajectory position to file name, filled by the trajectory readers; positions restart at
        /// zero on each read, so the dictionary must be cleared first or Add throws on a repeated
        /// key.
        /// </summary>
        internal static Dictionary<int, string> TrajNumbersReferencedDict
        {
            get { return _trajNumbersReferencedDict; }
            set { _trajNumbersReferencedDict = value; }
        }
        internal static Dictionary<int, string> ReferencedTrajPaths
        {
            get { return _referencedTrajPaths; }
            set { _referencedTrajPaths = value; }
        }
        /// <summary>
        /// Pof trajectory files that SearchForFile could not resolve under the current folder.
        /// </summary>
        internal static List<string> NotAvailableTrajName
        {
            get { return _notAvailableTrajName; }
            set { _notAvailableTrajName = value; }
        }
        /// <summary>
        /// Imagery counts under the keys raw and imageFiles; PopulateLists adds both keys when
        /// there is no camera data, which throws if they already exist, so ClearLists must run
        /// before every read.
        /// </summary>
        internal static Dictionary<string, double> ImageryAvailable
        {
            get { return _imageryAvailable; }
            set { _imageryAvailable = value; }
        }
        #endregion

        #region Populating lists
        private static bool _hasCameraData = false;
        private static bool _hasWaveformData = false;
        private static bool _waveformAnalyzed = false;
        private static ObservableCollection<rppScanRecord> _listOfScanRecords = new ObservableCollection<rppScanRecord>();
        private static ObservableCollection<rppCamRecord> _listOfCamRecords = new ObservableCollection<rppCamRecord>();
        private static ObservableCollection<rppProject> _listOfProjectInfo = new ObservableCollection<rppProject>();
        private static ObservableCollection<rppIMUDescription> _listOfIMUDescriptions = new ObservableCollection<rppIMUDescription>();
        private static ObservableCollection<rppSensorDescription> _listOfSensorDescriptions = new ObservableCollection<rppSensorDescription>();
        private static ObservableCollection<rppCamDescription> _listOfCamDescriptions = new ObservableCollection<rppCamDescription>();
        private static ObservableCollection<rppTrajectory> _listOfTrajectories = new ObservableCollection<rppTrajectory>();

        /// <summary>
        /// Counters filled by the scan readers and copied into the project record by the project
        /// readers; ClearLists zeroes the raw, rdb, waveform, record and tie point counts.
        /// </summary>
        private static int _rawCount;
        private static int _rdbCount;
        private static int _waveformCount;
        private static int _recordCount;
        private static int _tiePointCount;
        private static int _controlPointCount;

        private static Tuple<long, long> _projtrajcounts = new Tuple<long, long>(0, 0);

        internal static int WaveformCount
        {
            get { return _waveformCount; }
            set { _waveformCount = value; }
        }
        internal static int RecordCount
        {
            get { return _recordCount; }
            set { _recordCount = value; }
        }
        internal static int RawCount
        {
            get { return _rawCount; }
            set { _rawCount = value; }
        }
        internal static int RDBCount
        {
            get { return _rdbCount; }
            set { _rdbCount = value; }
        }
        internal static int TotalTiePointCount
        {
            get { return _tiePointCount; }
            set { _tiePointCount = value; }
        }
        internal static int ControlPointCount
        {
            get { return _controlPointCount; }
            set { _controlPointCount = value; }
        }

        internal static bool HasCameraData
        {
            get { return _hasCameraData; }
            set { _hasCameraData = value; }
        }
        internal static bool HasWaveformData
        {
            get { return _hasWaveformData; }
            set { _hasWaveformData = value; }
        }
        internal static bool WaveformAnalyzed
        {
            get { return _waveformAnalyzed; }
            set { _waveformAnalyzed = value; }
        }

        /// <summary>
        /// Exposed without setters so bindings keep pointing at the same instances; ClearLists
        /// empties them in place instead of replacing them.
        /// </summary>
        internal static ObservableCollection<rppScanRecord> ListOfScanRecords
        {
            get { return _listOfScanRecords; }
        }
        internal static ObservableCollection<rppCamRecord> ListOfCamRecords
        {
            get { return _listOfCamRecords; }
        }
        internal static ObservableCollection<rppProject> ListOfProjectInfo
        {
            get { return _listOfProjectInfo; }
        }
        internal static ObservableCollection<rppIMUDescription> ListOfIMUDescriptions
        {
            get { return _listOfIMUDescriptions; }
        }
        internal static ObservableCollection<rppSensorDescription> ListOfSensorDescriptions
        {
            get { return _listOfSensorDescriptions; }
        }
        internal static ObservableCollection<rppCamDescription> ListOfCamDescriptions
        {
            get { return _listOfCamDescriptions; }
        }
        internal static ObservableCollection<rppTrajectory> ListOfTrajectories
        {
            get { return _listOfTrajectories; }
        }
        #endregion

        /// <summary>
        /// Loads the project XML and returns the data attribute of the header's version element.
        /// When that element or attribute is missing it records problem text, a Validate batch
        /// error with content type rpp fail and an error flag, and returns an empty string. A file
        /// that cannot be loaded throws from Load, which sits outside the try. PopulateLists splits
        /// the result on dots and reads the second part, so an empty result makes that indexing
        /// throw into its own catch.
        /// </summary>
        internal static string GetRppVersions(string rppItemPath)
        {
            log.Info("...Get RPP version...");

            // version check for this RPP file
            string rppVersion = string.Empty;

            XmlDocument allDoc = new XmlDocument();
            allDoc.Load(rppItemPath);

            var ri_seq_root = allDoc.DocumentElement;
            try
            {
                // The XPath goes from the root element to its header child and then to any version
                // element below it, so a version element anywhere under the header is accepted.
                rppVersion = ri_seq_root.SelectSingleNode("header//version").Attributes["data"].Value;
            }
            catch (Exception e)
            {
                log.Error("Get version issue: " + e);
                _populateProblem += "\n    • There was a problem reading the header information. ";
                AddToBatchErrorList("Validate", MainRppItemPath, "The .rpp file version cannot be read.", e.Message, "rpp fail");
                _errorflag++;
            }

            return rppVersion;
        }

        // used to check the project date against the date of the associated las dataset if the las dataset exists. 
        // Used by the DM window's up-to-date check.
        public static DateTime GetProjectLastModifiedDate(string rppItemPath)
        {
            // Parses the first 19 characters of the header's modified value, which fits a
            // YYYY-MM-DD HH:MM:SS prefix, using the current culture's date rules. Any failure,
            // including a value shorter than 19 characters, is logged and returns
            // default(DateTime), the minimum date, so a failed read compares as older than any
            // real date.
            DateTime projectLastModifiedDate = new DateTime();

            try
            {
                XmlDocument allDoc = new XmlDocument();
                allDoc.Load(rppItemPath);

                projectLastModifiedDate = Convert.ToDateTime((allDoc.DocumentElement.SelectSingleNode("header//modified").Attributes["data"].Value).Substring(0, 19)); //* TIMESTAMP check
            }
            catch (Exception e)
            {
                log.Error("GetProjectLastModifiedDate issue: " + e);
            }

            return projectLastModifiedDate;
        }

        #region 1.4.* Populate versions


        /// <summary>
        /// Adds one rppCamRecord per camdevice object anywhere in the file, marked selected,
        /// skipping names already listed. The whole read runs on a QueuedTask. An IOException shows
        /// a connection message and is rethrown through the awaited task; any other error adds
        /// problem text, a Validate batch entry and an error flag.
        /// </summary>
        private async static Task PopulateCameraData4(string rppItemPath)
        {
            log.Debug("-- POPULATE CAMERA DATA --");
            await QueuedTask.Run(() =>
            {
                Stopwatch stopWatch0 = new Stopwatch();
                stopWatch0.Start();
                try
                {
                    XmlDocument sr0 = new XmlDocument();
                    sr0.Load(rppItemPath);
                    // The descendant axis from the root reaches camera devices wherever they sit,
                    // including those inside the system description.
                    foreach (XmlNode camNode in sr0.DocumentElement.SelectNodes("descendant::object[@kind='camdevice']"))
                    {
                        var camname = camNode.Attributes["name"].Value;
                        var dtype = camNode.SelectSingleNode("descendant::field[@name='device-type']").Attributes["data"].Value; //Welnenex device type
                        log.Info("Camera name: " + camname + ", acquisition camera: " + dtype);

                        // The Any check and the Add run as one step under the lock, so a repeated
                        // camera name is skipped even when another reader adds at the same time.
                        lock (_lockItemCollection)
                        {
                            if (!ListOfCamRecords.Any(x => x.CameraName == camname))
                            {
                                ListOfCamRecords.Add(new rppCamRecord
                                {
                                    // write attributes
                                    AcquisitionCamera = dtype,
                                    CameraName = camname,
                                    IsSelected = true
                                });
                            }
                        }
                    }
                    stopWatch0.Stop();
                    TimeSpan ts0 = stopWatch0.Elapsed;
                    log.Debug("TIMESPAN Camera Data Populate lists time (ms): " + ts0.TotalMilliseconds);
                }
                catch (IOException)
                {
                    log.Error("Network issue caught during Populate");
                    MessageBox.Show("The network path was not found. Please check your connection.");
                    // Rethrown out of the queued lambda, so the awaited task faults and the
                    // exception reaches the catch in PopulateLists.
                    throw;
                }
                catch (Exception e)
                {
                    log.Error("Camera Data Populate issue: " + e);
                    _populateProblem += "\n    • There was a problem reading the camera information. ";
                    AddToBatchErrorList("Validate", MainRppItemPath, "Error with reading the camera information.", e.Message, "detail");
                    _errorflag++;
                }

            });
        }

        /// <summary>
        /// Reads the SYSTEM object's navigation, lidar and camera device groups into the IMU,
        /// sensor and camera description lists, skipping names already listed. A failure on a
        /// single device is only logged, so one malformed device doesn't drop the others; a failure
        /// outside the device loops, such as a missing SYSTEM object, adds problem text, a Validate
        /// batch entry and an error flag. The stopwatch starts before the QueuedTask, so its time
        /// includes waiting for the worker thread.
        /// </summary>
        private async static Task PopulateSystemDescription4(string rppItemPath)
        {
            log.Debug("-- POPULATE SYSTEM DESCRIPTION --");
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            await QueuedTask.Run(() =>
            {
                try
                {
                    XmlDocument sr = new XmlDocument();
                    sr.Load(rppItemPath);
                    // SelectSingleNode returns null when there is no SYSTEM object; the next line
                    // then throws NullReferenceException, which the outer catch reports as a
                    // system description problem.
                    var sys_node = sr.DocumentElement.SelectSingleNode("descendant::object[@kind='SYSTEM']"); //get 00_SYSTEM
                    // for navigation devices
                    foreach (XmlNode node in sys_node.SelectNodes("descendant::object[@kind='NAVDEVICES']"))
                    {
                        foreach (XmlNode sysdevice in node.SelectNodes("descendant::object[@kind='navdevice']"))
                        {
                            var imuname = sysdevice.Attributes["name"].Value;
                            // Per-device try: the device type and serial number must both be
                            // present, or this IMU is skipped with a log entry and no problem
                            // text.
                            try
                            { // for imu devices

                                var dtype = sysdevice.SelectSingleNode("descendant::field[@name='device-type']").Attributes["data"].Value;
                                var sn = sysdevice.SelectSingleNode("descendant::field[@name='serial-number']").Attributes["data"].Value;

                                log.Info($"IMU info:: name: {imuname}, type: {dtype} ");
                                lock (_lockItemCollection)
                                {
                                    if (!ListOfIMUDescriptions.Any(x => x.IMUName == imuname))
                                    {
                                        ListOfIMUDescriptions.Add(new rppIMUDescription
                                        {
                                            // write attributes
                                            IMUName = imuname,
                                            IMUType = dtype,
                                            IMUSerialNumber = sn
                                        });
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                log.Error("Systems Populate IMU issue: " + e);
                            }
                        }
                    }
                    // loop for LAS devices (this means there could be more than one scanner in the system, we need to account for this
                    // descendant nodes under 00_SYSTEM include LASDEVICES and CAMDEVICES
                    foreach (XmlNode node in sys_node.SelectNodes("descendant::object[@kind='LASDEVICES']"))
                    {
                        foreach (XmlNode sysdevice in node.SelectNodes("descendant::object[@kind='lasdevice']"))
                        {
                            // All five lookups below must succeed: a device missing its type,
                            // serial number, wavelength field or navdevice link throws and is
                            // skipped with only a log entry, even though only the type and serial
                            // number are stored.
                            try
                            { // for lidar devices
                                string scannername = sysdevice.Attributes["name"].Value; // get group name for Lidar
                                var dtype1 = sysdevice.SelectSingleNode("descendant::field[@name='device-type']").Attributes["data"].Value;
                                var sn = sysdevice.SelectSingleNode("descendant::field[@name='serial-number']").Attributes["data"].Value;
                                var wl = sysdevice.SelectSingleNode("descendant::field[@name='laser-wave-length']").Attributes["data"].Value;
                                var navDevNode = sysdevice.SelectSingleNode("descendant::link[@kind='navdevice']").Attributes["node"].Value;
                                log.Info($"Scanner info:: name: {scannername}, scanner type: {dtype1}, scanner serial number: {sn}");

                                // The tuple is used as buffer value, buffer unit, scanner
                                // category, scan pattern, channel count, sensor count and a
                                // message; a buffer value of 0.0 is treated as an unrecognised
                                // scanner type whose message goes into the problem text.
                                Tuple<double, string, string, string, int, int, string> scannerSystemResultTuple = RppLibrary.RetrieveScannerSystemDetails(dtype1);

                                // Only checked while no support problem has been raised in this
                                // read, so only the first unrecognised scanner adds its message
                                // and flags. Example: scanner A unrecognised, then scanner B
                                // recognised: A raises _errorflag and _supportflag to 1, and B is
                                // still added to the list but skips this block, so ProjectType is
                                // not taken from B.
                                if (_supportflag < 1)
                                {
                                    if (scannerSystemResultTuple.Item1 == 0.0)
                                    {
                                        _populateProblem += scannerSystemResultTuple.Item7;
                                        _errorflag++; 
                                        _supportflag++;
                                    }
                                    else
                                    {
                                        log.Debug(scannerSystemResultTuple.Item7);
                                        log.Info($"    Scanner Category: {scannerSystemResultTuple.Item3}, Buffer value: {scannerSystemResultTuple.Item1} {scannerSystemResultTuple.Item2}");
                                        log.Info($"    Scanner acquisition info: scan pattern: {scannerSystemResultTuple.Item4}, number of Channels: {scannerSystemResultTuple.Item5}, number of sensors: {scannerSystemResultTuple.Item6}");
                                        // With several recognised scanners and no support problem,
                                        // the last one read decides ProjectType.
                                        ProjectType = scannerSystemResultTuple.Item3;
                                    }
                                }
                                lock (_lockItemCollection)
                                {
                                    if (!ListOfSensorDescriptions.Any(x => x.ScannerName == scannername))
                                    {

                                        // Added even when the type was unrecognised, carrying the
                                        // 0.0 buffer value and whatever else the tuple reports.
                                        ListOfSensorDescriptions.Add(new rppSensorDescription
                                        {
                                            // write attributes
                                            ScannerName = scannername,
                                            ScannerType = dtype1,
                                            ScannerBufferValue = scannerSystemResultTuple.Item1,
                                            ScannerBufferUnit = scannerSystemResultTuple.Item2,
                                            ScannerCategory = scannerSystemResultTuple.Item3,
                                            ScanPattern = scannerSystemResultTuple.Item4,
                                            NumberOfScanChannels = scannerSystemResultTuple.Item5,
                                            NumberOfSensors = scannerSystemResultTuple.Item6,
                                            ScannerSerialNumber = sn
                                        });
                                    }
                                }
                            }
                            catch (IOException)
                            {
                                // Rethrown to the outer catch below, which handles every
                                // Exception, so after this message the whole system read is also
                                // recorded as a problem and the remaining devices are not read.
                                log.Error("Network issue caught during Populate");
                                MessageBox.Show("The network path was not found. Please check your connection.");
                                throw;
                            }
                            catch (Exception e)
                            {
                                log.Error("Systems Populate Las Device Info issue: " + e);
                            }
                        }
                    }
                    // for camera modules (there can be more than one camera module within the same sensor system)
                    foreach (XmlNode node in sys_node.SelectNodes("descendant::object[@kind='CAMDEVICES']"))
                    {
                        foreach (XmlNode sysdevice in node.SelectNodes("descendant::object[@kind='camdevice']"))
                        {
                            var camname = sysdevice.Attributes["name"].Value; // get group name for camera
                            try
                            { // for cam devices
                                var dtype2 = sysdevice.SelectSingleNode("descendant::field[@name='device-type']").Attributes["data"].Value;
                                var sn = sysdevice.SelectSingleNode("descendant::field[@name='serial-number']").Attributes["data"].Value;
                                log.Info("Camera Info:: camera name: " + camname + ", camera type: " + dtype2);
                                lock (_lockItemCollection)
                                {
                                    if (!ListOfCamDescriptions.Any(x => x.CameraName == camname))
                                    {
                                        ListOfCamDescriptions.Add(new rppCamDescription
                                        {
                                            // write attributes
                                            CameraName = camname,
                                            CameraType = dtype2,
                                            CameraSerialNumber = sn
                                        });
                                    }
                                }
                            }
                            catch (IOException)
                            {
                                // Same path as the lidar case: after the message, the outer
                                // general catch records a system description problem and the
                                // remaining cameras are not read.
                                log.Error("Network issue caught during Populate");
                                MessageBox.Show("The network path was not found. Please check your connection.");
                                throw;
                            }
                            catch (Exception e)
                            {
                                log.Error("Systems Populate Camera Info issue: " + e);
                            }
                        }
                    }
                    stopWatch.Stop();
                    TimeSpan ts = stopWatch.Elapsed;
                    log.Debug("TIMESPAN System Description Populate lists time (ms): " + ts.TotalMilliseconds);
                }
                catch (Exception e)
                {
                    log.Error("System Description Populate issue: " + e);
                    _populateProblem += "\n    • There was a problem reading the system description. ";
                    AddToBatchErrorList("Validate", MainRppItemPath, "Error with reading the system description.", e.Message, "detail");
                    _errorflag++;
                }
            });
        }

        /// <summary>
        /// Reads the header and project-level fields into one rppProject. The tie point, waveform,
        /// raw and rdb counts stored with it come from static counters filled by PopulateScanData4,
        /// so this must run after the scan reader, as PopulateLists does; control points are
        /// counted here. A missing header element or field, or an altitude that doesn't parse,
        /// throws and is recorded as an unreadable file with an rpp fail batch entry and an error
        /// flag.
        /// </summary>
        public async static Task PopulateProjectInfo4(string rppItemPath)
        {
            log.Debug("-- POPULATE PROJECT --");
            await QueuedTask.Run(() =>
            {
                Stopwatch stopWatch1 = new Stopwatch();
                stopWatch1.Start();
                try
                {
                    XmlDocument sr1 = new XmlDocument();
                    sr1.Load(rppItemPath);
                    var project_doc_root = sr1.DocumentElement;
                    // read header for version
                    var acquSoft = project_doc_root.SelectSingleNode("header//creator").Attributes["data"].Value;//: Software used to do initial orientation, produce POFs
                    var acquDate = project_doc_root.SelectSingleNode("header//created").Attributes["data"].Value; // used for import , YYYY-MM-DD HH:MM:SS CRS
                    // Keeps the text before the first space. Example: a created value of
                    // YYYY-MM-DD HH:MM:SS followed by more text keeps only YYYY-MM-DD.
                    string acquDate0 = acquDate.Split(' ')[0]; // YYYY-MM-DD CRS
                    var lastEditSoft = project_doc_root.SelectSingleNode("header//modifier").Attributes["data"].Value; //Software used to edit the project (Lidar Mapper or RiPROCESS)
                    var lastEditDate = project_doc_root.SelectSingleNode("header//modified").Attributes["data"].Value;

                    // content/object picks the first object element under the content child of the
                    // root, and its name attribute is taken as the project name.
                    var projname = project_doc_root.SelectSingleNode("content/object").Attributes["name"].Value;//: Name of the project
                    var minAlt = project_doc_root.SelectSingleNode("descendant::field[@name='min-altitude']").Attributes["data"].Value;
                    var maxAlt = project_doc_root.SelectSingleNode("descendant::field[@name='max-altitude']").Attributes["data"].Value;
                    // Parsed with the invariant culture so a dot decimal separator reads the same
                    // on systems whose separator is a comma.
                    var minA = double.Parse(minAlt, CultureInfo.InvariantCulture);
                    var maxA = double.Parse(maxAlt, CultureInfo.InvariantCulture);
                    var absPOP = project_doc_root.SelectSingleNode("descendant::field[@name='pop']").Attributes["data"].Value;
                    var importCrsN = project_doc_root.SelectSingleNode("descendant::field[@name='gsm-import-crs-name']").Attributes["data"].Value;
                    var importCrs = project_doc_root.SelectSingleNode("descendant::field[@name='gsm-import-crs-code']").Attributes["data"].Value;
                    var projCrsN = project_doc_root.SelectSingleNode("descendant::field[@name='gsm-project-crs-name']").Attributes["data"].Value;
                    var projCrs = project_doc_root.SelectSingleNode("descendant::field[@name='gsm-project-crs-code']").Attributes["data"].Value;
                    var ExportCRSName = project_doc_root.SelectSingleNode("descendant::field[@name='gsm-export-crs-name']").Attributes["data"].Value;
                    var ExportCRS = project_doc_root.SelectSingleNode("descendant::field[@name='gsm-export-crs-code']").Attributes["data"].Value;

                    // just counters to use later to populate the FC

                    int countControl = 0;
                    // Counts every control-point object in the whole file, so the number covers
                    // all records.
                    foreach (var _ in project_doc_root.SelectNodes("descendant::object[@kind='control-point']"))
                    {
                        countControl++;
                    }

                    log.Debug("number of CONTROL POINTS: " + countControl.ToString());
                    log.Debug("Total number of TIE POINTS: " + TotalTiePointCount.ToString());
                    log.Debug("Total waveform count: " + WaveformCount.ToString());

                    log.Info("Project Info:: project name: " + projname + ", project acqui date/time: " + acquDate + ", project acqui date: " + acquDate0 +
                        $" projectCRS: {projCrs}, ExportCRS: {ExportCRS}, ExportCRSName: {ExportCRSName}");
                    log.Info("        last modified by: " + lastEditSoft + " at " + lastEditDate);

                    lock (_lockItemCollection)
                    {
                        if (!ListOfProjectInfo.Any(x => x.ProjectName == projname))
                        {
                            // The stored name replaces spaces and hyphens with underscores, so
                            // My-Proj 2 is stored as My_Proj_2.
                            ListOfProjectInfo.Add(new rppProject
                            {
                                AcquisitionSoftware = acquSoft,
                                AcquisitionDate = acquDate0,
                                AcquisitionDateTime = acquDate,
                                LastModifiedDate = lastEditDate,
                                LastModifiedSoftware = lastEditSoft,
                                RiPROCESSVersion = RppLibrary.Version(lastEditSoft),
                                ProjectName = projname.Replace(" ", "_").Replace("-", "_"),
                                MinimumAltitude = minA,
                                MaximumAltitude = maxA,
                                POPMatrix = absPOP,
                                ImportCRSCode = importCrs,
                                ImportCRSName = importCrsN,
                                ProjectCRSCode = projCrs,
                                ProjectCRSName = projCrsN,
                                ExportCRSCode = ExportCRS,
                                ExportCRSName = ExportCRSName,
                                TieObjects = TotalTiePointCount,
                                ControlObjects = countControl,
                                WaveformsAvailable = WaveformCount,
                                RawRXPCount = RawCount,
                                RDBCount = RDBCount
                            });
                        }
                    }
                    stopWatch1.Stop();
                    TimeSpan ts1 = stopWatch1.Elapsed;
                    log.Debug("TIMESPAN Project Info Populate lists time (ms): " + ts1.TotalMilliseconds);
                }
                catch (IOException)
                {
                    log.Error("Network issue caught during Populate");
                    MessageBox.Show("The network path was not found. Please check your connection.");
                    throw;
                }
                catch (Exception e)
                {
                    log.Error("Project Info Populate issue: " + e);
                    _populateProblem += "\n    • There was a problem reading the project information. ";
                    AddToBatchErrorList("Validate", MainRppItemPath, "The .rpp file cannot be read.", e.Message, "rpp fail");
                    _errorflag++;
                }
            });
        }

        // navigation data aka trajectory
        private async static Task PopulateTrajectoryInfo4(string rppItemPath)
        {
            // Makes two passes over the children of each folder in the first POSDATA object. The
            // first pass numbers every trajectory, records its .pofx or .pof file name per number
            // in TrajNumbersReferencedDict and picks the type: pofx if any trajectory has one,
            // otherwise pof. The second pass adds an rppTrajectory for each trajectory of the
            // chosen type and resolves its current path. The first pass runs outside any try, so a
            // missing POSDATA object or an unloadable file faults the task and reaches
            // PopulateLists.
            log.Debug("-- POPULATE TRAJECTORY INFO --");
            await QueuedTask.Run(() =>
            {
                Stopwatch stopWatch2 = new Stopwatch();
                stopWatch2.Start();

                int trajNum = 0;
                XmlDocument sr2 = new XmlDocument();
                sr2.Load(rppItemPath);
                var data_node = sr2.DocumentElement;
                string fullTrajectoryType = string.Empty;
                // Reset here rather than in ClearLists, so each read starts without a pofx.
                PofxFullAvailable = false;

                // find out whether we are dealing with POFX trajectories, or POF
                foreach (var posData in data_node.SelectSingleNode("descendant::object[@kind='POSDATA']")) //this is a container (folder)
                {
                    // Iterating an XmlNode yields its child nodes: the POSDATA object's children
                    // are folders and their children are the trajectories.
                    foreach (XmlNode trajectory in (XmlNode)posData) //each trajectory within this root folder
                    {
                        // A trajectory carrying both file types is counted as pofx only, because
                        // the pof test sits in the else branch.
                        if (trajectory.SelectSingleNode("descendant::file[@ext='.pofx']") != null)
                        {
                            log.Debug("*********Full trajectory POFX  found!");
                            _fullPofxTrajCount += 1;
                            fullTrajectoryType = "pofx";
                            PofxFullAvailable = true;

                            var trajpofxName = trajectory.SelectSingleNode("descendant::file[@ext='.pofx']").Attributes["name"].Value;
                            // Keys are the running trajectory number across all folders, and
                            // trajectories with neither file still advance it, so keys can have
                            // gaps. Example: children holding a pofx, nothing and a pof get keys 0
                            // and 2.
                            TrajNumbersReferencedDict.Add(trajNum, trajpofxName);
                        }
                        else if (trajectory.SelectSingleNode("descendant::file[@ext='.pof']") != null)
                        {
                            log.Debug("****Full trajectory POF found");
                            var trajpofName = trajectory.SelectSingleNode("descendant::file[@ext='.pof']").Attributes["name"].Value;
                            TrajNumbersReferencedDict.Add(trajNum, trajpofName);

                            // Once pofx is chosen it stays: pof then pofx ends as pofx, and pofx
                            // then pof also stays pofx, because this line only fills an empty
                            // type.
                            if (string.IsNullOrEmpty(fullTrajectoryType))
                            {
                                fullTrajectoryType = "pof";
                            }
                            _fullPofTrajCount += 1;
                        }
                        trajNum++;
                    }
                }

                // No trajectory has either file type: recorded as an error, and neither second
                // pass below runs.
                if (string.IsNullOrEmpty(fullTrajectoryType))
                {
                    log.Debug("ok so..._istrajpof = " + _fullPofTrajCount + " and _istrajpofx = " + _fullPofxTrajCount);
                    _populateProblem += "\n    • Could not find the full project trajectory file."; //v1.4.12 trying to be less redundant
                    log.Error("NO POFX or POF file for the full trajectory was found!");
                    _errorflag++;
                }

                log.Info($"totalTrajs in project: {trajNum}");
                log.Info("Total POFX trajectories in project: " + _fullPofxTrajCount);
                log.Info("Total POF trajectories in project: " + _fullPofTrajCount);
                log.Info($"sum of above: {_fullPofTrajCount + _fullPofxTrajCount}");
                log.Info($"Numbers DICTIONARY count: {TrajNumbersReferencedDict.Count()}");

                foreach (KeyValuePair<int, string> entry in TrajNumbersReferencedDict)
                {

                    log.Info($"        {entry.Key} : {entry.Value}");
                }
                // now add info to trajlist CLASS with the appropriate information
                if (fullTrajectoryType == "pofx")
                {
                    log.Info("At least one POFX full trajectory was found! We will therefore work solely with the POFX/POFX's...");
                    //NEW(v.1.4.9)
                    #region add POFx trajs to list
                    try
                    {
                        // j advances for every child in the same order as trajNum did in the first
                        // pass, so each TrajNumber equals that trajectory's key in
                        // TrajNumbersReferencedDict.
                        int j = 0;

                        if (_fullPofxTrajCount == 0.0)
                        {
                            log.Error("Trajectory Populate issue: No pofx files were found.");
                            _populateProblem += "\n    • No trajectory POFX file found for the project.";
                            _errorflag++;
                        }
                        else
                        {
                            foreach (XmlNode data_node1 in data_node.SelectSingleNode("descendant::object[@kind='POSDATA']")) //this is a container (folder)
                            {
                                log.Debug("at least found posdata");
                                foreach (XmlNode trajectory in data_node1) //each trajectory within this root folder
                                {
                                    log.Debug("at least found node of posdata");
                                    if (trajectory.SelectSingleNode("descendant::file[@ext='.pofx']") != null)
                                    {
                                        log.Debug("at least found pofx ext");
                                        string trajtstarttime = "", trajtstoptime = "", trajpofxCurrpath = "";
                                        int trajprojref = 0;

                                        var trajpofxOriginalpath = trajectory.SelectSingleNode("descendant::file[@ext='.pofx']").Attributes["path"].Value;
                                        log.Debug("==== test debug: pofx path: " + trajpofxOriginalpath);

                                        var trajpofxname = trajectory.SelectSingleNode("descendant::file[@ext='.pofx']").Attributes["name"].Value;
                                        var pofxid = trajectory.SelectSingleNode("descendant::file[@item='pofx-file']").Attributes["id"].Value;
                                        log.Debug("==== test debug: pofx name: " + trajpofxname);

                                        var trajtname = trajectory.Attributes["name"].Value;

                                        // Missing time fields leave empty start and stop times
                                        // instead of rejecting the trajectory.
                                        try
                                        {
                                            trajtstarttime = trajectory.SelectSingleNode("descendant::field[@name='time-start']").Attributes["data"].Value;
                                            trajtstoptime = trajectory.SelectSingleNode("descendant::field[@name='time-end']").Attributes["data"].Value;
                                        }
                                        catch
                                        {
                                            log.Warn("    NO TIME INFO FOR POFX TRAJECTORY WAS FOUND.");
                                        }

                                        try
                                        {
                                            // The fourth character of the navdevice link's node
                                            // value is read as a single-digit project index; if
                                            // the link is missing or the character isn't a digit,
                                            // the index stays 0. It only feeds the log line below,
                                            // which indexes ListOfProjectInfo, so the project
                                            // reader must already have filled that list; an empty
                                            // list makes the lookup throw and the whole pofx
                                            // section is reported as a trajectory problem.
                                            trajprojref = int.Parse(trajectory.SelectSingleNode("descendant::link[@name= 'navdevice']").Attributes["node"].Value.Substring(3, 1), CultureInfo.InvariantCulture);
                                        }
                                        catch (Exception ex)
                                        {
                                            log.Error("==== test failed: " + ex);
                                        }

                                        // load file
                                        string[] path0 = Regex.Split(trajpofxOriginalpath.Trim(), FolderName05); //removing everything before FolderName05

                                        // SearchForFile receives the full path recorded in the
                                        // project file, the FolderName05 folder name and
                                        // CurrentFolderDirectory; a false Item1 is treated as not
                                        // found, and Item2 is used as the current path otherwise.
                                        Tuple<bool, string> poftuple1 = RppLibrary.SearchForFile(Path.Combine(trajpofxOriginalpath, trajpofxname + ".pofx"), FolderName05, CurrentFolderDirectory);
                                        if (poftuple1.Item1)
                                        {
                                            trajpofxCurrpath = poftuple1.Item2;
                                        }
                                        else
                                        {
                                            // An unresolved pofx is removed from
                                            // TrajNumbersReferencedDict so it no longer counts as
                                            // a valid full trajectory, yet the trajectory is still
                                            // added below with an empty current path.
                                            log.Error("POFX path was invalid for trajectory " + trajpofxname + ".");
                                            int key0 = -1;
                                            // Reverse lookup by file name; if several numbers
                                            // share the name, only the last match is removed.
                                            foreach (KeyValuePair<int, string> entry in TrajNumbersReferencedDict)
                                            {
                                                if (entry.Value == trajpofxname)
                                                {
                                                    key0 = entry.Key;
                                                    log.Debug($" we shall thus remove this pofx ( {key0} ) from the referenced list");
                                                }
                                            }

                                            // -1 marks that no entry carried this name, in which
                                            // case nothing is removed.
                                            if (key0 != -1) TrajNumbersReferencedDict.Remove(key0);
                                            log.Debug($" tete ({key0}) was removed so now we have: {TrajNumbersReferencedDict.Count} refernced trajectories");
                                        }

                                        log.Info($"Trajectory Info: trajectory name: {trajtname}, trajectory number (index): {j} of total trajectories: {trajNum}, asssociated project: {ListOfProjectInfo[trajprojref].ProjectName}");

                                        // Populate the trajectory dictionary in order to add all the options!
                                        lock (_lockItemCollection)
                                        {
                                            // Deduplicated by the pofx-file id attribute, so a
                                            // trajectory already listed by an earlier read in the
                                            // same session is not added again unless ClearLists
                                            // ran in between.
                                            if (!ListOfTrajectories.Any(x => x.POFxId == pofxid))
                                            {
                                                // The stored trajectory name turns spaces and
                                                // hyphens into underscores and drops brackets.
                                                // Example: Traj (1)-a becomes Traj_1_a.
                                                ListOfTrajectories.Add(new rppTrajectory
                                                {
                                                    TrajName = trajtname.Replace(" ", "_").Replace("-", "_").Replace("(", "").Replace(")", ""),
                                                    POFxCurrentPath = trajpofxCurrpath,
                                                    POFxId = pofxid,
                                                    POFxFullPathinRPP = Path.Combine(trajpofxOriginalpath, trajpofxname + ".pofx"),
                                                    StartTime = trajtstarttime,
                                                    StopTime = trajtstoptime,
                                                    TrajNumber = j
                                                });
                                            }
                                        }
                                    } //end of POFx IF
                                    j++;
                                } //end of node descendant
                            } //end of posdata descendant
                        }

                        // Every pofx was unresolved and removed: the read is flagged as an error
                        // even though ListOfTrajectories may still hold entries with empty paths.
                        if (TrajNumbersReferencedDict.Count == 0)
                        {
                            _populateProblem += "\n    • No valid full trajectory was found.";
                            _errorflag++;
                        }

                        stopWatch2.Stop();
                        TimeSpan ts2 = stopWatch2.Elapsed;
                        log.Debug("TIMESPAN Trajectory Populate lists (ms): " + ts2.TotalMilliseconds);
                    } //end of try
                    catch (Exception e)
                    {
                        log.Error("Trajectory Populate issue Exception caught: " + e);
                        _populateProblem += "\n    • There was a problem reading the trajectory file. ";
                        AddToBatchErrorList("Validate", MainRppItemPath, "Error with reading the pofx trajectory file.", e.Message, "detail");
                        _errorflag++;
                    }
                    #endregion

                }
                // Now we are faced with either G2 1.5 traj data: pof or 1.4.* with no pofx...so we are looking for the pof
                if (fullTrajectoryType == "pof")
                {
                    // Runs only when no trajectory had a pofx, so in a project mixing both types
                    // the pof-only trajectories are not listed.
                    try
                    {
                        // z numbers the children the same way trajNum did, so each pof trajectory
                        // keeps its key from the first pass.
                        int z = 0;
                        if (_fullPofTrajCount == 0.0)
                        {
                            log.Error("at least pof...Trajectory Populate issue: No pof files were found.");
                            _populateProblem += "\n    •  No raw trajectory POF file found for the project.";
                            _errorflag++;
                        }
                        else
                        {
                            foreach (XmlNode posData in data_node.SelectSingleNode("descendant::object[@kind='POSDATA']")) //this is a container (folder)
                            {
                                foreach (XmlNode traj in posData) //each trajectory within this root folder
                                {
                                    if (traj.SelectSingleNode("descendant::file[@ext='.pof']") != null)
                                    {
                                        string t1tstarttime = "", t1tstoptime = "", t1pofCurrpath = "";

                                        //load file
                                        var t1posdataOriginalPath = traj.SelectSingleNode("descendant::file[@ext='.pof']").Attributes["path"].Value;
                                        var t1posdataname = traj.SelectSingleNode("descendant::file[@ext='.pof']").Attributes["name"].Value;

                                        var pofid = traj.SelectSingleNode("descendant::file[@item='pof-file']").Attributes["id"].Value;
                                        var t1tname = traj.Attributes["name"].Value;

                                        try
                                        {
                                            t1tstarttime = traj.SelectSingleNode("descendant::field[@name='time-start']").Attributes["data"].Value;
                                            t1tstoptime = traj.SelectSingleNode("descendant::field[@name='time-end']").Attributes["data"].Value;
                                        }
                                        catch
                                        {
                                            log.Warn("    NO TIME INFO FOR POF TRAJECTORY WAS FOUND.");
                                        }

                                        // get index value of device for later on and add to file name
                                        var index1 = int.Parse(traj.SelectSingleNode("descendant::link[@name= 'navdevice']").Attributes["node"].Value.Substring(3, 1), CultureInfo.InvariantCulture);

                                        string[] path2 = Regex.Split(t1posdataOriginalPath.Trim(), FolderName05);

                                        Tuple<bool, string> poftuple3 = RppLibrary.SearchForFile(Path.Combine(t1posdataOriginalPath, t1posdataname + ".pof"), FolderName05, CurrentFolderDirectory);
                                        if (poftuple3.Item1)
                                        {
                                            t1pofCurrpath = poftuple3.Item2;
                                        }
                                        else
                                        {
                                            log.Error("POF path was invalid for trajectory " + t1posdataname + ".");
                                            // An unresolved pof is listed in NotAvailableTrajName
                                            // but kept in TrajNumbersReferencedDict, so it still
                                            // counts toward a valid full trajectory; the pofx
                                            // branch removes it instead.
                                            NotAvailableTrajName.Add(t1posdataname);

                                        }

                                        // index1 comes from the fourth character of the navdevice
                                        // link and has no try of its own, so a missing link or a
                                        // non-digit there throws to the catch below and ends the
                                        // whole pof section with a trajectory problem; the lookup
                                        // here also needs ListOfProjectInfo filled.
                                        log.Info($"Trajectory Info: trajectory name: {t1tname}, trajectory number (index): {z} of total trajectories: {trajNum}, asssociated project: {ListOfProjectInfo[index1].ProjectName}");

                                        // Populate the trajectory dictionary in order to add all the options!
                                        lock (_lockItemCollection)
                                        {
                                            if (!ListOfTrajectories.Any(x => x.POFxId == pofid))
                                            {
                                                ListOfTrajectories.Add(new rppTrajectory
                                                {
                                                    TrajName = t1tname.Replace(" ", "_").Replace("-", "_").Replace("(", "").Replace(")", ""),
                                                    POFxCurrentPath = t1pofCurrpath,
                                                    POFxId = pofid,
                                                    POFxFullPathinRPP = Path.Combine(t1posdataOriginalPath, t1posdataname + ".pof"),
                                                    StartTime = t1tstarttime,
                                                    StopTime = t1tstoptime,
                                                    TrajNumber = z
                                                });
                                            }
                                        }
                                    }
                                    z++;
                                }
                            }
                        }
                        if (TrajNumbersReferencedDict.Count == 0)
                        {
                            _populateProblem += "\n    • No valid full trajectory was found.";
                            _errorflag++;
                        }
                        stopWatch2.Stop();
                        TimeSpan ts2 = stopWatch2.Elapsed;
                        log.Debug("TIMESPAN Trajectory Populate lists (ms): " + ts2.TotalMilliseconds);
                    }
                    catch (IOException)
                    {
                        log.Error("Network issue caught during Populate");
                        MessageBox.Show("The network path was not found. Please check your connection.");
                        throw;
                    }
                    catch (Exception e)
                    {
                        log.Error("Trajectory Populate issue Exception caught: " + e);
                        _populateProblem += "\n    • There was a problem reading the trajectory file. ";
                        AddToBatchErrorList("Validate", MainRppItemPath, "Error with reading the pof trajectory file.", e.Message, "detail");
                        _errorflag++;
                    }

                } // = pof
            });
        }

        /// <summary>
        /// Builds one rppScanRecord per lasdata object of every record. The first lasdata of the
        /// records decides the mode for all of them: if any has a pofx file, each lasdata needs an
        /// rdbx and a pofx file; otherwise it needs an rdb object and a pof file. A lasdata missing
        /// a required file adds a warning, lists its record in _recordsToRemove and leaves that
        /// record's loop, skipping its remaining lasdata. Optional fields fall back to -1, empty
        /// text or a fixed default.
        /// </summary>
        private async static Task PopulateScanData4(string rppItemPath)
        {
            log.Debug("-- POPULATE SCAN DATA --");

            await QueuedTask.Run(() =>
            {
                Stopwatch stopWatch3 = new Stopwatch();
                stopWatch3.Start();

                try
                {
                    // Shared across all records: after the first lasdata without an rxp file,
                    // every later lasdata is checked for sdf files only.
                    bool isRXPexists = true;
                    XmlDocument sr3 = new XmlDocument();
                    sr3.Load(rppItemPath);
                    XmlElement records_root = sr3.DocumentElement;

                    var record_nodes = records_root.SelectNodes("descendant::object[@kind='record']");

                    // Only ever set to true here; ClearLists is what sets it back to false.
                    if (records_root.SelectNodes("descendant::object[@kind='camdata']").Count > 0)
                    {
                        HasCameraData = true;
                    }

                    PofxIndiAvailable = false;
                    // Each record contributes only its first lasdata to this test, because both
                    // branches break. Example: record A's first lasdata has no pofx and record B's
                    // first has one, so the flag turns true at B and the loop stops at the next
                    // record.
                    foreach (XmlNode node in record_nodes)
                    {
                        if (PofxIndiAvailable) { break; }
                        foreach (XmlNode node1 in node.SelectNodes("descendant::object[@kind='lasdata']"))
                        {
                            if (node1.SelectSingleNode("descendant::file[@item='pofx-file']") != null)
                            {
                                log.Debug("IndiPOFX found");
                                PofxIndiAvailable = true;
                                break;
                            }
                            log.Debug("No indi POFX were found");
                            break;
                        }
                    }
                    log.Info("Child count represents the amount of nodes of information in a Record. Each record should have at least 1. These node represent lasdata, camdata, etc. ");

                    foreach (XmlNode node in record_nodes) //each record
                    {
                        var recordname = node.Attributes["name"].Value;
                        var recordkind = node.Attributes["kind"].Value;
                        log.Info($"{RecordCount} Record name: {recordname}, kind: {recordkind}");
                        // Every record is numbered, including records later rejected for missing
                        // files.
                        Recordsdict.Add(RecordCount, recordname);
                        RecordCount++;

                        if (PofxIndiAvailable) //for singled post-processed pofx
                        {
                            foreach (XmlNode node1 in node.SelectNodes("descendant::object[@kind='lasdata']")) //each lasdata within a record file
                            {
                                log.Debug("###########POFX###########");
                                string rdsName = "", rdsXName = "", rdsCurrpath = "", rdsext = "";
                                int countTies = 0;
                                var lasdataStartTime = "";
                                var lasdataEndTime = "";
                                var lasdataPofxIndCurrpath = "";
                                var lasdataPofxExt = "";
                                var lasdataPofxFileName = "";

                                var lasdataSourceID = "";
                                var lasdataprr = -1.0;
                                var lasdataName = "";
                                var lasdataFoA = "KLS";

                                double lasDataStartGSpeed = -1.0, lasDataStopGSpeed = -1.0, lasDataAveGSpeed = -1.0, lasDataAveAltitude = -1.0;

                                string lasdataOriginalTrajRef = "";

                                int lasdataTrajReference = -1, lasdataProjectReference = -1, lasdataScanReference = -1;

                                int lasdataRxpReference = -1;

                                //for cut rxp's
                                string lasdataRXPOrigRef = null;


                                lasdataName = node1.Attributes["name"].Value;

                                log.Info("    Las data name: " + lasdataName + " in record " + recordname);

                                //test for cut rxp's
                                try
                                {
                                    // A cut rxp carries a link to its original; the twelfth
                                    // character from the end of that link's node value is read as
                                    // a single-digit record index. A non-digit or a value shorter
                                    // than 12 characters throws something other than
                                    // NullReferenceException, which escapes this catch and ends
                                    // the whole scan read through the outer handler.
                                    if (node1.SelectSingleNode("descendant::link[@name='rxp-file-original']") != null)
                                    {

                                        lasdataRXPOrigRef = node1.SelectSingleNode("descendant::link[@name='rxp-file-original']").Attributes["node"].Value;
                                        log.Debug("     A CUT RXP file!!!! with a link to : " + lasdataRXPOrigRef);
                                        _cutflag++;
                                        lasdataRxpReference = int.Parse(lasdataRXPOrigRef.Substring(lasdataRXPOrigRef.Length - 12, 1), CultureInfo.InvariantCulture);
                                        refRxpOriginalintli.Add(lasdataRxpReference); //for cut rxp's to reference the original record
                                        log.Debug("     linked rxp record at index: " + lasdataRxpReference);
                                    }
                                }
                                catch (NullReferenceException)
                                {
                                }

                                if (isRXPexists)
                                {
                                    try
                                    {
                                        // The name and path lookups only test presence, since a
                                        // missing rxp file element throws NullReferenceException;
                                        // the count then adds every rxp file element under this
                                        // lasdata.
                                        var lasdatatrxpName = node1.SelectSingleNode("descendant::file[@ext='.rxp']").Attributes["name"].Value;
                                        var lasdatatrxpPath = node1.SelectSingleNode("descendant::file[@ext='.rxp']").Attributes["path"].Value;

                                        RawCount += node1.SelectNodes("descendant::file[@ext = '.rxp']").Count;
                                        log.Info("Number of rxps (raw) in rpp so far: " + RawCount);
                                    }
                                    catch (NullReferenceException) //no rxp file
                                    {
                                        isRXPexists = false;
                                        log.Info("      No RXP found.");
                                    }
                                }
                                // Also runs in the same pass that just found no rxp, so that
                                // lasdata is counted by its sdf files instead.
                                if (!isRXPexists)
                                {
                                    log.Info("No RXP raw files, search for SDF...");
                                    try
                                    {
                                        var lasdatatsdfName = node1.SelectSingleNode("descendant::file[@ext='.sdf']").Attributes["name"].Value;
                                        var lasdatatsdfPath = node1.SelectSingleNode("descendant::file[@ext='.sdf']").Attributes["path"].Value;

                                        RawCount += node1.SelectNodes("descendant::file[@ext = '.sdf']").Count;
                                        log.Info("Number of sdf's (raw) in rpp so far: " + RawCount);
                                    }
                                    catch (NullReferenceException) //no sdf file?? it should be one or the other
                                    {
                                        log.Info("      No SDF found.");
                                    }
                                }

                                // Required in pofx mode: the rdb object and the rdbx file's name,
                                // path and extension. Any missing part adds a warning and a batch
                                // entry, marks the record for removal and leaves this record's
                                // lasdata loop.
                                try
                                {
                                    rdsName = node1.SelectSingleNode("descendant::object[@kind='rdb-file']").Attributes["name"].Value;
                                    rdsXName = node1.SelectSingleNode("descendant::file[@ext='.rdbx']").Attributes["name"].Value;
                                    rdsCurrpath = node1.SelectSingleNode("descendant::file[@ext='.rdbx']").Attributes["path"].Value;
                                    rdsext = node1.SelectSingleNode("descendant::file[@ext='.rdbx']").Attributes["ext"].Value;
                                    log.Info($"    FOR RDB: {rdsName}...rdbx name: {rdsXName + rdsext}; path: {rdsCurrpath}");
                                    // Adds every rdbx file element under this lasdata, not just
                                    // the one read above.
                                    RDBCount += node1.SelectNodes("descendant::file[@ext = '.rdbx']").Count; //other children
                                }
                                catch (NullReferenceException)
                                {
                                    log.Error($"    {recordname} does not have a valid rdbx file for {lasdataName}.");
                                    _populateProblem = _populateProblem + "\n    • " + recordname + " does not have a valid rdbx file for " + lasdataName + ".";
                                    AddToBatchErrorList("Validate", MainRppItemPath, "Warning: invalid rdbx file for:" + lasdataName, recordname + " does not have a valid rdbx file for " + lasdataName + ".", "detail");
                                    _warningflag++;
                                    _recordsToRemove.Add(recordname);
                                    break;
                                }

                                try
                                {
                                    // countTies is per lasdata and goes into its record;
                                    // TotalTiePointCount sums across the whole read for the
                                    // project record.
                                    foreach (XmlNode node01 in node1.SelectNodes("descendant::object[@kind='tie-point']"))
                                    {
                                        countTies += 1;
                                        TotalTiePointCount += 1;
                                        log.Debug(" Tie points used for this rdb: " + countTies);
                                    }
                                }
                                catch
                                {
                                    log.Info("      No tie point.");
                                }
                                //waveform analysis fields
                                try
                                {
                                    // The sdcx and sbx checks count separately, so a lasdata with
                                    // both files adds 2 to WaveformCount and one with neither adds
                                    // 0.
                                    string sdcxName = node1.SelectSingleNode("descendant::file[@ext='.sdcx']").Attributes["name"].Value;
                                    var sdcxPath = node1.SelectSingleNode("descendant::file[@ext='.sdcx']").Attributes["path"].Value;
                                    log.Info($"    FOR RDB: {rdsName}...an SDCX was FOUND name: {sdcxName}.sdcx");
                                    WaveformAnalyzed = true;
                                    WaveformCount += 1;
                                }
                                catch (NullReferenceException)
                                {
                                    log.Info("    " + recordname + " does not have an SDCX file. We therefore don't know if waveforms were collected.");
                                }

                                try //for sbxs
                                {
                                    log.Debug($"Checking for SBX waveform files");
                                    string sbxName = node1.SelectSingleNode("descendant::file[@ext='.sbx']").Attributes["name"].Value;
                                    var sbxPath = node1.SelectSingleNode("descendant::file[@ext='.sbx']").Attributes["path"].Value;
                                    log.Info($"    FOR RDB: {rdsName}...an SDCX was FOUND name: {sbxName}.sbx");
                                    WaveformAnalyzed = true;
                                    WaveformCount += 1;
                                }
                                catch (NullReferenceException)
                                {
                                    log.Info("    " + recordname + " does not have an SBX file. We therefore don't know if waveforms were collected or processed in the newer version.");
                                }

                                //pofx indi
                                try
                                {
                                    // SearchForFile looks under the fixed processing rdb subfolder
                                    // of CurrentFolderDirectory; its Item2 is kept before Item1 is
                                    // checked, and an unresolved file rejects the record in the
                                    // same way as a missing one.
                                    lasdataPofxFileName = node1.SelectSingleNode("descendant::file[@item='pofx-file']").Attributes["name"].Value;
                                    lasdataPofxExt = node1.SelectSingleNode("descendant::file[@item='pofx-file']").Attributes["ext"].Value;

                                    var lasdataindipofxOriginalpath = node1.SelectSingleNode("descendant::file[@item='pofx-file']").Attributes["path"].Value;

                                    Tuple<bool, string> pofindituple = RppLibrary.SearchForFile(Path.Combine(lasdataindipofxOriginalpath, lasdataPofxFileName + lasdataPofxExt), @"06_WELNENEX_PROC\07_RDB", CurrentFolderDirectory);
                                    lasdataPofxIndCurrpath = pofindituple.Item2;
                                    if (!pofindituple.Item1)
                                    {
                                        log.Error($"Cannot find rdbx pofx: {lasdataPofxFileName} in path {lasdataindipofxOriginalpath}.");

                                        _populateProblem = _populateProblem + "\n    • Cannot find pofx file " + lasdataPofxFileName;
                                        AddToBatchErrorList("Validate", MainRppItemPath, "Warning: Cannot find pofx file " + lasdataPofxFileName, $"No associated POFX file for {rdsXName} in {recordname} was found.", "detail");
                                        _warningflag++;
                                        _recordsToRemove.Add(recordname);
                                        break;
                                    }
                                    else
                                    {
                                        log.Info($"    rdbpofx name: {lasdataPofxFileName} in path: {lasdataPofxIndCurrpath}");
                                    }
                                }
                                catch (NullReferenceException)
                                {
                                    if (rdsXName != "")
                                    {
                                        _populateProblem += "\n    • " + $"No associated POFX file for {rdsXName} in {recordname} was found.";
                                        AddToBatchErrorList("Validate", MainRppItemPath, "Warning: No associated POFX file for " + rdsXName + " in " + recordname, $"No associated POFX file for {rdsXName} in {recordname} was found.", "detail");
                                    }
                                    else { 
                                        _populateProblem = _populateProblem + "\n    • Couldn't find a valid rdbx or pofx for record " + recordname + ".";
                                        AddToBatchErrorList("Validate", MainRppItemPath, "Warning: no valid rdbx or pofx for record " + recordname + ".", "Couldn't find a valid rdbx or pofx for record " + recordname + ".", "detail");
                                    }
                                    _warningflag++;
                                    _recordsToRemove.Add(recordname);
                                    break;
                                }

                                // scanner tags
                                // extra information (for the table attributes)
                                try
                                {
                                    // The source ID and the PRR share one try: without a
                                    // file-source-id field both keep their defaults, empty text
                                    // and -1.0.
                                    lasdataSourceID = node1.SelectSingleNode("descendant::field[@name='file-source-id']").Attributes["data"].Value;
                                    double prrv;
                                    //v1.4.14 had to add this for NAN handling
                                    _ = double.TryParse(node1.SelectSingleNode("descendant::field[@name='laser-prr']").Attributes["data"].Value, CultureInfo.InvariantCulture, out prrv);
                                    // A PRR of NaN parses to double.NaN and is stored as -1.0;
                                    // text that fails to parse leaves TryParse's out value at 0.0,
                                    // which is stored as it is.
                                    if (double.IsNaN(prrv))
                                    {
                                        prrv = -1.0;
                                    }

                                    lasdataprr = prrv;
                                }
                                catch (NullReferenceException)
                                {
                                    //no source tag with this name so we set to the -1.0 from above
                                    log.Warn($"    source ID: {lasdataSourceID} and PRR: {lasdataprr}");
                                }

                                // field of application
                                try
                                {
                                    // A missing field keeps the fixed default set above; the bare
                                    // catch swallows any exception from this lookup.
                                    lasdataFoA = node1.SelectSingleNode("descendant::field[@name='field-of-application']").Attributes["data"].Value;
                                }
                                catch
                                {
                                    log.Debug("No field-of-application found, given default of KLS.");
                                }

                                // references to projects, other devices and trajectory file
                                try
                                {
                                    // The lasdevice link's node value gives two single-digit
                                    // indexes: the second-to-last character is the scanner index
                                    // and the fourth character the project index. The
                                    // pof-file-original link's second-to-last character gives the
                                    // trajectory index. Example: a value whose fourth character is
                                    // 0 and second-to-last is 2 gives project 0 and scanner 2.
                                    // Only a missing link is caught here; a non-digit throws
                                    // FormatException to the outer handler.
                                    var lasdataOriginalScanDevice = node1.SelectSingleNode("descendant::link[@kind='lasdevice']").Attributes["node"].Value;
                                    var lasdataOScannerRef = lasdataOriginalScanDevice.Substring(lasdataOriginalScanDevice.Length - 2, 1);
                                    lasdataScanReference = int.Parse(lasdataOScannerRef, CultureInfo.InvariantCulture);

                                    var lasdataOriginalProject = lasdataOriginalScanDevice.Substring(3, 1);
                                    lasdataProjectReference = int.Parse(lasdataOriginalProject, CultureInfo.InvariantCulture);

                                    lasdataOriginalTrajRef = node1.SelectSingleNode("descendant::link[@name= 'pof-file-original']").Attributes["node"].Value;
                                    var lasdataOtrajref = lasdataOriginalTrajRef.Substring(lasdataOriginalTrajRef.Length - 2, 1);

                                    lasdataTrajReference = int.Parse(lasdataOtrajref, CultureInfo.InvariantCulture);


                                    log.Debug($"    REFERENCING: scanner[{lasdataOScannerRef}], project[{lasdataOriginalProject}], trajectory[{lasdataOtrajref}]");
                                    // Kept distinct so each referenced trajectory appears once;
                                    // PopulateLists only checks that the list isn't empty.
                                    if (!TrajNumbersReferencedList.Contains(lasdataTrajReference))
                                    {
                                        TrajNumbersReferencedList.Add(lasdataTrajReference);
                                    }
                                }
                                catch (NullReferenceException)
                                {
                                    log.Warn($"    No node reference was found. scanner {lasdataScanReference}, project {lasdataProjectReference}, trajectory {lasdataTrajReference}");
                                }

                                // traj start-stop times
                                // rdb specific traj start and stop times, and also avg ground speed
                                try
                                {
                                    // Times come from the pof-file object inside this lasdata. A
                                    // missing one adds problem text and a batch entry but no
                                    // warning or error count, so on its own it neither blocks the
                                    // import nor triggers the Single-mode prompt.
                                    lasdataStartTime = node1.SelectSingleNode("descendant::object[@kind='pof-file']").SelectSingleNode("descendant::field[@name='time-start']").Attributes["data"].Value;
                                    lasdataEndTime = node1.SelectSingleNode("descendant::object[@kind='pof-file']").SelectSingleNode("descendant::field[@name='time-end']").Attributes["data"].Value;
                                }
                                catch (NullReferenceException)
                                {
                                    _populateProblem += "\n    • No start or stop time is available for the rdbx pofx.";
                                    AddToBatchErrorList("Validate", MainRppItemPath, "Warning: no start or stop time for rdbx pofx.", "No start or stop time is available for the rdbx pofx.", "detail");
                                    log.Warn("    NO START OR STOP TIME IS AVAILABLE FOR POFX.");
                                }

                                try
                                {
                                    // Speeds are taken as absolute values and averaged to two
                                    // decimals: start -10.4 and end 12.0 give 11.2. A non-numeric
                                    // value throws FormatException, which this handler does not
                                    // catch.
                                    var lasdataStartGSpeedt = node1.SelectSingleNode("descendant::field[@name='ground-speed-start']").Attributes["data"].Value;
                                    var lasdataEndGSpeedt = node1.SelectSingleNode("descendant::field[@name='ground-speed-end']").Attributes["data"].Value;
                                    lasDataStartGSpeed = Math.Abs(double.Parse(lasdataStartGSpeedt, CultureInfo.InvariantCulture));
                                    lasDataStopGSpeed = Math.Abs(double.Parse(lasdataEndGSpeedt, CultureInfo.InvariantCulture));
                                    lasDataAveGSpeed = Math.Round((lasDataStartGSpeed + lasDataStopGSpeed) / 2.0, 2);
                                    log.Info($"    SPEED: start: {lasdataStartGSpeedt}, stop: {lasdataEndGSpeedt}, average: {lasDataAveGSpeed}");
                                }
                                catch (NullReferenceException)
                                {
                                    log.Warn("    NO GROUND SPEED AVAILABLE.");
                                }

                                try
                                {
                                    // Altitude average rounded to four decimals: 100.5 and 101.0
                                    // give 100.75.
                                    var lasdataStartAltt = node1.SelectSingleNode("descendant::field[@name='altitude-start']").Attributes["data"].Value;
                                    var lasdataStartAlt = double.Parse(lasdataStartAltt, CultureInfo.InvariantCulture);
                                    var lasdataEndAltt = node1.SelectSingleNode("descendant::field[@name='altitude-end']").Attributes["data"].Value;
                                    var lasdataEndAlt = double.Parse(lasdataEndAltt, CultureInfo.InvariantCulture);
                                    lasDataAveAltitude = Math.Round((lasdataStartAlt + lasdataEndAlt) / 2.0, 4);
                                    log.Info($"    ALITITUDE: start: {lasdataStartAltt} stop: {lasdataEndAltt}, average: {lasDataAveAltitude}");
                                }
                                catch (NullReferenceException)
                                {
                                    log.Error("Null Exception caught: no altitude information available.");
                                }

                                // RDB file path for quick access to raw images or anything else...
                                string rdbFolderPattern = "(07_RDB)";
                                // Splitting on a capturing group keeps the delimiter in the
                                // result, and the last element is the text after the last 07_RDB.
                                // Example: D:\old\proc\07_RDB\rec1\ splits into D:\old\proc\,
                                // 07_RDB and \rec1\, so the stored path becomes
                                // CurrentFolderDirectory, the fixed processing and rdb subfolders,
                                // \rec1\, then the rdbx name and extension.
                                string[] path3 = Regex.Split(rdsCurrpath.Trim(), rdbFolderPattern);

                                lock (_lockItemCollection)
                                {
                                    // Deduplicated by rdbx name; a second lasdata pointing at the
                                    // same rdbx still adds to the totals above but is not listed
                                    // twice.
                                    if (!ListOfScanRecords.Any(x => x.RDBXName == rdsXName))
                                    {
                                        ListOfScanRecords.Add(new rppScanRecord
                                        {
                                            RDBName = rdsName,
                                            LASDataName = lasdataName,
                                            RecordName = recordname,
                                            RDBXName = rdsXName,
                                            RDBFullPath = CurrentFolderDirectory + "\\06_WELNENEX_PROC\\07_RDB" + (path3[path3.Count() - 1]) + rdsXName + rdsext,
                                            RDBPofxIndiPath = lasdataPofxIndCurrpath,
                                            IsSelected = false,
                                            ScanDataName = lasdataName,
                                            OriginalTrajRef = lasdataOriginalTrajRef,
                                            TrajectoryReference = lasdataTrajReference,
                                            RXPReference = lasdataRxpReference,
                                            FileSourceID = lasdataSourceID,
                                            PRR = lasdataprr,
                                            FieldOfApplication = lasdataFoA,
                                            ScannerReference = lasdataScanReference,
                                            ProjectReference = lasdataProjectReference,
                                            TrajStartTime = lasdataStartTime,
                                            TrajStopTime = lasdataEndTime,
                                            // Get duration in seconds
                                            ScanDuration = RppLibrary.CaptureDuration(lasdataStartTime, lasdataEndTime),
                                            AltAve = lasDataAveAltitude,
                                            StartGSpeed = lasDataStartGSpeed,
                                            StopGSpeed = lasDataStopGSpeed,
                                            AveGSpeed = lasDataAveGSpeed,
                                            NumTiePoints = countTies
                                        });
                                    }
                                }

                            } // lasdata
                        }
                        else //target defined individual pof
                        {
                            // Pof mode: the same steps as above, except that the rdb object
                            // replaces the rdbx file, the pof file is searched under a second
                            // fixed processing subfolder, and there is no sbx check and no
                            // file-source-id.
                            foreach (XmlNode node1 in node.SelectNodes("descendant::object[@kind='lasdata']")) //each lasdata within a record file
                            {
                                log.Debug("~~~~~~~POF~~~~~~~");

                                string rdsName = "", rdsCurrpath = "", rdsext = "", lasdataExt = "", lasdataPofFileName = "", lasdataPofCurrpath = "";
                                int countTies = 0;
                                var lasdataStartTime = "";
                                var lasdataEndTime = "";
                                var lasdataprr = -1.0;
                                var lasdataName = "";
                                var lasdataFoA = "KLS";

                                double lasDataStartGSpeed = -1.0, lasDataStopGSpeed = -1.0, lasDataAveGSpeed = -1.0, lasDataAveAltitude = -1.0;

                                string lasdataOriginalTrajRef = "";

                                int lasdataTrajReference = -1, lasdataProjectReference = -1, lasdataScanReference = -1;

                                int lasdataRxpReference = -1;

                                lasdataName = node1.Attributes["name"].Value;

                                log.Info("    Las data name: " + lasdataName + " in record " + recordname);

                                //test for cut rxp's
                                try
                                {
                                    if (node1.SelectSingleNode("descendant::link[@name='rxp-file-original']") != null)
                                    {

                                        string lasdataRXPOrigRef = node1.SelectSingleNode("descendant::link[@name='rxp-file-original']").Attributes["node"].Value;
                                        log.Debug("     A CUT RXP file!!!! with a link to : " + lasdataRXPOrigRef);
                                        _cutflag++;
                                        lasdataRxpReference = int.Parse(lasdataRXPOrigRef.Substring(lasdataRXPOrigRef.Length - 12, 1), CultureInfo.InvariantCulture);
                                        refRxpOriginalintli.Add(lasdataRxpReference); //for cut rxp's to reference the original record
                                        log.Debug("     linked rxp record at index: " + lasdataRxpReference);
                                    }
                                }
                                catch (NullReferenceException) //rxp-originals will reference the original... only look at the modified rxps, and utilized that original file value...
                                {
                                }

                                if (isRXPexists)
                                {
                                    try
                                    {
                                        var lasdataRxpName = node1.SelectSingleNode("descendant::file[@ext='.rxp']").Attributes["name"].Value;
                                        var lasdataRxpPath = node1.SelectSingleNode("descendant::file[@ext='.rxp']").Attributes["path"].Value;

                                        RawCount += node1.SelectNodes("descendant::file[@ext = '.rxp']").Count;
                                        log.Info("Number of rxps (raw) in rpp so far: " + RawCount);
                                    }
                                    catch (NullReferenceException) //no rxp file
                                    {
                                        isRXPexists = false;
                                        log.Info("      No RXP found.");
                                    }
                                }
                                if (!isRXPexists)
                                {
                                    log.Info("No RXP raw files, search for SDF...");
                                    try
                                    {
                                        var lasdataSdfName = node1.SelectSingleNode("descendant::file[@ext='.sdf']").Attributes["name"].Value;
                                        var lasdataSdfPath = node1.SelectSingleNode("descendant::file[@ext='.sdf']").Attributes["path"].Value;

                                        RawCount += node1.SelectNodes("descendant::file[@ext = '.sdf']").Count;
                                        log.Info("Number of sdf's (raw) in rpp so far: " + RawCount);
                                    }
                                    catch (NullReferenceException) //no sdf file?? it should be one or the other
                                    {
                                        log.Info("      No SDF found.");
                                    }
                                }

                                try
                                {
                                    rdsName = node1.SelectSingleNode("descendant::object[@kind='rdb-file']").Attributes["name"].Value;
                                    log.Info("    rds name: " + rdsName + " ");
                                    // Counts rdb-file objects here, whereas pofx mode counts rdbx
                                    // file elements.
                                    RDBCount += node1.SelectNodes("descendant::object[@kind='rdb-file']").Count; //other children
                                }
                                catch (NullReferenceException)
                                {
                                    log.Warn($"    {recordname} does not have a valid rds file for {lasdataName}.");
                                    // This rejection adds problem text and a warning but no batch
                                    // error entry.
                                    _populateProblem = _populateProblem + "\n• " + recordname + " does not have a valid rds file for " + lasdataName + ".";

                                    _warningflag++;
                                    _recordsToRemove.Add(recordname);
                                    break;
                                }

                                try
                                {
                                    foreach (XmlNode node01 in node1.SelectNodes("descendant::object[@kind='tie-point']"))
                                    {
                                        countTies += 1;
                                        TotalTiePointCount += 1;
                                        log.Debug(" Tie points used for this rdb: " + countTies);
                                    }
                                }
                                catch
                                {
                                    log.Info("      No tie point.");
                                }
                                //waveform analysis fields
                                try
                                {
                                    string sdcxName = node1.SelectSingleNode("descendant::file[@ext='.sdcx']").Attributes["name"].Value;
                                    var sdcxPath = node1.SelectSingleNode("descendant::file[@ext='.sdcx']").Attributes["path"].Value;
                                    log.Info($"    FOR RDB: {rdsName}...an SDCX was FOUND name: {sdcxName}.sdcx");
                                    WaveformAnalyzed = true;
                                    WaveformCount += 1;
                                }
                                catch (NullReferenceException)
                                {
                                    log.Info("    " + recordname + $" does not have an SDCX file. We therefore don't know if waveforms were collected.");
                                }

                                //pof
                                try
                                {
                                    lasdataPofFileName = node1.SelectSingleNode("descendant::file[@item='pof-file']").Attributes["name"].Value;
                                    var lasdataPofOriginalPath = node1.SelectSingleNode("descendant::file[@item='pof-file']").Attributes["path"].Value;
                                    lasdataExt = node1.SelectSingleNode("descendant::file[@item='pof-file']").Attributes["ext"].Value;
                                    log.Info("    POF path in rpp " + lasdataPofOriginalPath);

                                    Tuple<bool, string> pofituple = RppLibrary.SearchForFile(Path.Combine(lasdataPofOriginalPath, lasdataPofFileName + lasdataExt), @"06_WELNENEX_PROC\02_SDW", CurrentFolderDirectory);
                                    // Not found: warning and rejection with problem text only,
                                    // while the NullReferenceException path below also adds a
                                    // batch entry.
                                    if (!pofituple.Item1)
                                    {
                                        log.Error("   NO POF FOUND AT PATH");
                                        _populateProblem = _populateProblem + "\n    • " + $"No associated POF file found for {lasdataPofFileName} in record {recordname}.";
                                        _warningflag++;
                                        _recordsToRemove.Add(recordname);
                                        break;
                                    }
                                    else
                                    {
                                        lasdataPofCurrpath = pofituple.Item2;
                                    }
                                }
                                catch (NullReferenceException)
                                {
                                    log.Warn("    NO POF FILE FOUND!");
                                    _populateProblem = _populateProblem + "\n    • No associated POF file found for " + lasdataName;
                                    AddToBatchErrorList("Validate", MainRppItemPath, "No associated POF file found for " + lasdataName, "No associated POF file found for " + lasdataName, "detail");
                                    _warningflag++;
                                    _recordsToRemove.Add(recordname);
                                    break;
                                }

                                // extra information...
                                try
                                {
                                    // v1.4.14 had to add this for NAN handling 
                                    _ = double.TryParse(node1.SelectSingleNode("descendant::field[@name='laser-prr']").Attributes["data"].Value, CultureInfo.InvariantCulture, out var prrv);
                                    // Same NaN-to-minus-one rule as pofx mode; this mode keeps no
                                    // source ID.
                                    if (double.IsNaN(prrv))
                                    {
                                        prrv = -1.0;
                                    }
                                    lasdataprr = prrv;
                                }
                                catch (NullReferenceException)
                                {
                                    //no tag with this name so we set to the -1.0 from above
                                    log.Warn("    no PRR was found.");
                                }

                                // field of application
                                try
                                {
                                    lasdataFoA = node1.SelectSingleNode("descendant::field[@name='field-of-application']").Attributes["data"].Value;
                                }
                                catch
                                {
                                    log.Debug("No field-of-application found, given default of KLS.");
                                }

                                try
                                { // get node reference of traj
                                    var lasdataOriginalScannerRef1 = node1.SelectSingleNode("descendant::link[@kind='lasdevice']").Attributes["node"].Value;
                                    var lasdataOscannerRef = lasdataOriginalScannerRef1.Substring(lasdataOriginalScannerRef1.Length - 2, 1);
                                    lasdataScanReference = int.Parse(lasdataOscannerRef, CultureInfo.InvariantCulture);

                                    var lasdataOriginalProject = lasdataOriginalScannerRef1.Substring(3, 1);
                                    lasdataProjectReference = int.Parse(lasdataOriginalProject, CultureInfo.InvariantCulture);

                                    lasdataOriginalTrajRef = node1.SelectSingleNode("descendant::link[@name= 'pof-file-original']").Attributes["node"].Value;
                                    var lasdataOtrajref = lasdataOriginalTrajRef.Substring(lasdataOriginalTrajRef.Length - 2, 1);

                                    lasdataTrajReference = int.Parse(lasdataOtrajref, CultureInfo.InvariantCulture);


                                    log.Debug($"    REFERENCING: scanner[{lasdataOscannerRef}], project[{lasdataOriginalProject}], trajectory[{lasdataOtrajref}]");
                                    if (!TrajNumbersReferencedList.Contains(lasdataTrajReference))
                                    {
                                        TrajNumbersReferencedList.Add(lasdataTrajReference);
                                    }
                                }
                                catch (NullReferenceException)
                                {
                                    log.Warn("    No node reference/references found.");
                                }

                                // rdb specific traj start and stop times
                                try
                                {
                                    lasdataStartTime = node1.SelectSingleNode("descendant::object[@kind='pof-file']").SelectSingleNode("descendant::field[@name='time-start']").Attributes["data"].Value;
                                    lasdataEndTime = node1.SelectSingleNode("descendant::object[@kind='pof-file']").SelectSingleNode("descendant::field[@name='time-end']").Attributes["data"].Value;

                                }
                                catch (NullReferenceException)
                                {
                                    log.Warn("    NO START OR STOP TIMES AVAILABLE IN RPP.");
                                }

                                try
                                {
                                    // Speed and altitude share one try: a missing speed field also
                                    // skips the altitude, and a missing altitude keeps the speeds
                                    // already computed while the average altitude stays -1.0.
                                    string lasdataStartGSpeedt = node1.SelectSingleNode("descendant::field[@name='ground-speed-start']").Attributes["data"].Value;
                                    var lasdataEndGSpeedt = node1.SelectSingleNode("descendant::field[@name='ground-speed-end']").Attributes["data"].Value;
                                    lasDataStartGSpeed = Math.Abs(double.Parse(lasdataStartGSpeedt, CultureInfo.InvariantCulture));
                                    lasDataStopGSpeed = Math.Abs(double.Parse(lasdataEndGSpeedt, CultureInfo.InvariantCulture));
                                    lasDataAveGSpeed = Math.Round((lasDataStartGSpeed + lasDataStopGSpeed) / 2.0, 2);
                                    log.Info($"    SPEED: start: {lasdataStartGSpeedt}, stop: {lasdataEndGSpeedt}, average: {lasDataAveGSpeed}");
                                    string lasdataStartAltt = node1.SelectSingleNode("descendant::field[@name='altitude-start']").Attributes["data"].Value;
                                    var lasdataStartAlt = double.Parse(lasdataStartAltt, CultureInfo.InvariantCulture);
                                    var lasdataEndAltt = node1.SelectSingleNode("descendant::field[@name='altitude-end']").Attributes["data"].Value;
                                    var lasdataEndAlt = double.Parse(lasdataEndAltt, CultureInfo.InvariantCulture);
                                    lasDataAveAltitude = Math.Round((lasdataStartAlt + lasdataEndAlt) / 2.0, 4);
                                    log.Info($"    ALITITUDE: start: {lasdataStartAltt} stop: {lasdataEndAltt}, average: {lasDataAveAltitude}");
                                }
                                catch (NullReferenceException)
                                {
                                    log.Warn("    NO SPEED NOR ALTITUDE CAPTURED FOR SCAN.");
                                }

                                lock (_lockItemCollection)
                                {
                                    // Deduplicated by rdb name in this mode.
                                    if (!ListOfScanRecords.Any(x => x.RDBName == rdsName))
                                    {
                                        ListOfScanRecords.Add(new rppScanRecord
                                        {
                                            LASDataName = lasdataName,
                                            RecordName = recordname,
                                            RDBName = rdsName,
                                            RDBFullPath = rdsCurrpath + rdsName + rdsext,
                                            RDBPofxIndiPath = lasdataPofCurrpath,
                                            IsSelected = false,
                                            ScanDataName = lasdataName,
                                            OriginalTrajRef = lasdataOriginalTrajRef,
                                            TrajectoryReference = lasdataTrajReference,
                                            PRR = lasdataprr,
                                            FieldOfApplication = lasdataFoA,
                                            ScannerReference = lasdataScanReference,
                                            ProjectReference = lasdataProjectReference,
                                            TrajStartTime = lasdataStartTime,
                                            TrajStopTime = lasdataEndTime,
                                            // Get duration in seconds
                                            ScanDuration = RppLibrary.CaptureDuration(lasdataStartTime, lasdataEndTime),
                                            AltAve = lasDataAveAltitude,
                                            StartGSpeed = lasDataStartGSpeed,
                                            StopGSpeed = lasDataStopGSpeed,
                                            AveGSpeed = lasDataAveGSpeed,
                                            NumTiePoints = countTies
                                        });
                                    }
                                }
                            } // lasdata
                        }
                    } // each record --lasdata loop
                    // Reached only when the record loop completes; an exception in any record
                    // skips this line and leaves _passedTest as it was.
                    _passedTest = true;
                    stopWatch3.Stop();
                    TimeSpan ts3 = stopWatch3.Elapsed;
                    log.Debug("number of TIE points: " + TotalTiePointCount);
                    log.Debug("number of waveforms: " + WaveformCount);
                    log.Debug("TIMESPAN Scan Data Populate lists time (ms): " + ts3.TotalMilliseconds);
                }
                catch (IOException)
                {
                    log.Error("Network issue caught during Populate");
                    MessageBox.Show("The network path was not found. Please check your connection.");
                    throw;
                }
                catch (Exception e)
                {
                    log.Error("Scan Data Populate issue: " + e.Message);
                    log.Error("StackTrace: " + e.StackTrace);
                    _populateProblem += "\n    • There was a problem reading the scan data. ";
                    AddToBatchErrorList("Validate", MainRppItemPath, "Error with reading the scan data.", e.Message, "detail");
                    _errorflag++;
                }
            });
        }
        #endregion

        #region 1.5 populate versions


        /// <summary>
        /// Same logic as PopulateCameraData4, kept as a separate method for files whose minor
        /// version is 5 or more.
        /// </summary>
        private async static Task PopulateCameraData5(string rppItemPath)
        {
            log.Debug("-- POPULATE CAMERA DATA 1.5--");
            await QueuedTask.Run(() =>
            {
                Stopwatch stopWatch0 = new Stopwatch();
                stopWatch0.Start();
                try
                {
                    XmlDocument sr0 = new XmlDocument();
                    sr0.Load(rppItemPath);
                    // Camera devices are still read from the project XML, while the newer system
                    // reader takes the other devices from .risd files.
                    foreach (XmlNode camNode in sr0.DocumentElement.SelectNodes("descendant::object[@kind='camdevice']"))
                    {
                        var camname = camNode.Attributes["name"].Value;
                        var dtype = camNode.SelectSingleNode("descendant::field[@name='device-type']").Attributes["data"].Value; //Welnenex device type
                        log.Info("Camera name: " + camname + ", acquisition camera: " + dtype);

                        lock (_lockItemCollection)
                        {
                            if (!ListOfCamRecords.Any(x => x.CameraName == camname))
                            {
                                ListOfCamRecords.Add(new rppCamRecord
                                {
                                    // write attributes
                                    AcquisitionCamera = dtype,
                                    CameraName = camname,
                                    IsSelected = true
                                });
                            }
                        }
                    }
                    stopWatch0.Stop();
                    TimeSpan ts0 = stopWatch0.Elapsed;
                    log.Debug("TIMESPAN Camera Data Populate lists time (ms): " + ts0.TotalMilliseconds);
                }
                catch (IOException)
                {
                    log.Error("Network issue caught during Populate");
                    MessageBox.Show("The network path was not found. Please check your connection.");
                    throw;
                }
                catch (Exception e)
                {
                    log.Error("Camera Data Populate issue: " + e);
                    _populateProblem += "\n    • There was a problem reading the camera information. ";
                    AddToBatchErrorList("Validate", MainRppItemPath, "Error with reading the camera information.", e.Message, "detail");
                    _errorflag++;
                }

            });
        }

        /// <summary>
        /// Reads system details from the .risd files in the 00_SYSTEM folder of
        /// CurrentFolderDirectory rather than from the project XML. Each file goes to
        /// RppLibrary.ReadRisd with the library path from CheckRdblib, and its semicolon-separated
        /// result is parsed on a QueuedTask into IMU and sensor descriptions. A missing folder, no
        /// .risd files or a failed library check throws before any file is read, outside any try,
        /// so the exception reaches PopulateLists. Files are handled one by one, so one bad result
        /// only flags that file.
        /// </summary>
        private async static Task PopulateSystemDescription5(string rppItemPath)
        {
            log.Debug("-- POPULATE WELNENEX SYSTEM DESCRIPTION 1.5--");

            List<string> risdfilelist = new List<string>();
            string[] readResult = Array.Empty<string>();

            int j = 0;

            if (Directory.Exists(CurrentFolderDirectory + @"\00_SYSTEM"))
            {
                var listrisdfiles = Directory.GetFiles(CurrentFolderDirectory + @"\00_SYSTEM");
                foreach (string item in listrisdfiles)
                {
                    // EndsWith is case-sensitive here, so a file ending in .RISD is not picked up.
                    if (item.EndsWith(".risd"))
                    {
                        // add files to read
                        risdfilelist.Add(item);
                        j++;
                    }
                }
                // throw exception if no files are found
                if (risdfilelist.IsNullOrEmpty()) { throw new Exception("no risd files found"); }
            }
            else { throw new Exception("no 00_SYSTEM file found"); }

            // CheckRdblib's first item gates the read and its second is either the library path
            // passed to ReadRisd or the text appended to the exception.
            Tuple<bool, string> rdblibTuple = RppLibrary.CheckRdblib();
            string pythonLib = string.Empty;
            if (!rdblibTuple.Item1) { throw new Exception("Problem finding library. " + rdblibTuple.Item2); }
            else { pythonLib = rdblibTuple.Item2; }
            log.Info($"{j} risd files found...");
            foreach (string risdfile in risdfilelist)
            {
                log.Debug($"populate risd {risdfile}");

                // ReadRisd runs on the calling thread, outside the QueuedTask; only the parsing
                // and the list updates are queued.
                var res = RppLibrary.ReadRisd(pythonLib, risdfile);
                // Fields by position: 0 version, 1 field of application, 2 and 3 navigation device
                // name and type, 4 to 8 scanner name, type, channel count, serial number and
                // wavelength. A result with fewer than nine parts throws IndexOutOfRangeException,
                // which the lambda's general catch records as a system description problem.
                readResult = res.Split(';');

                await QueuedTask
                    .Run(() =>
                    {
                        try
                        {
                            var risdversion = readResult[0];
                            var fieldofaction = readResult[1];

                            log.Info($"risd version: {risdversion}");
                            log.Debug($"field of application: {fieldofaction}");

                            // Every file overwrites ProjectType, so with several .risd files the
                            // last one decides; the scanner category below only fills it when the
                            // field of application was empty.
                            ProjectType = fieldofaction;

                            // ------- NAVIGATION SECTION------
                            // identify the navigation device used for the lidar
                            var navDeviceName = readResult[2];
                            var navDeviceType = readResult[3];
                            log.Debug($"Navigation device name: {navDeviceName}, type: {navDeviceType}");
                            lock (_lockItemCollection)
                            {
                                if (!ListOfIMUDescriptions.Any(x => x.IMUName == navDeviceName))
                                {
                                    ListOfIMUDescriptions.Add(new rppIMUDescription
                                    {
                                        // write attributes
                                        IMUName = navDeviceName,
                                        IMUType = navDeviceType
                                    });
                                }
                            }
                            // ------- LIDAR DEVICE SECTION------
                            var scannerName = readResult[4];
                            var scannerType = readResult[5];
                            // The channel count comes from the file rather than the tuple and must
                            // be an integer, or the file is recorded as a problem.
                            var scannerChannels = int.Parse(readResult[6], CultureInfo.InvariantCulture);
                            var scannerSerialNumber = readResult[7];
                            var scannerWavelength = readResult[8];
                            log.Debug($"Lidar device name: {scannerName}, type: {scannerType}, channels: {scannerChannels}, serial number: {scannerSerialNumber}, wavelength: {scannerWavelength}");

                            // retrieve info from dictionary
                            var scannerSystemResultTuple = RppLibrary.RetrieveScannerSystemDetails(scannerType);

                            // Same rule as the older reader: once _supportflag is 1, later files
                            // skip this check and keep their ProjectType from the field of
                            // application.
                            if (_supportflag < 1)
                            {
                                if (scannerSystemResultTuple.Item1 == 0.0)
                                {
                                    _populateProblem += scannerSystemResultTuple.Item7;
                                    _errorflag++; 
                                    _supportflag++;
                                }
                                else
                                {
                                    log.Debug(scannerSystemResultTuple.Item7);
                                    log.Info($"    Scanner Category: {scannerSystemResultTuple.Item3} (check with foa: {fieldofaction}), Buffer value: {scannerSystemResultTuple.Item1} {scannerSystemResultTuple.Item2}");
                                    log.Info($"    Scanner acquisition info: scan pattern: {scannerSystemResultTuple.Item4}, number of Channels: {scannerSystemResultTuple.Item5}, number of sensors: {scannerSystemResultTuple.Item6}");
                                    if (string.IsNullOrEmpty(ProjectType))
                                    {
                                        ProjectType = scannerSystemResultTuple.Item3;
                                    }
                                }
                            }

                            lock (_lockItemCollection)
                            {
                                if (!ListOfSensorDescriptions.Any(x => x.ScannerName == scannerName))
                                {

                                    ListOfSensorDescriptions.Add(new rppSensorDescription
                                    {
                                        ScannerName = scannerName,
                                        ScannerType = scannerType,
                                        ScannerBufferValue = scannerSystemResultTuple.Item1,
                                        ScannerBufferUnit = scannerSystemResultTuple.Item2,
                                        ScannerCategory = scannerSystemResultTuple.Item3,
                                        ScanPattern = scannerSystemResultTuple.Item4,
                                        NumberOfScanChannels = scannerChannels,
                                        NumberOfSensors = scannerSystemResultTuple.Item6,
                                        ScannerSerialNumber = scannerSerialNumber
                                    });
                                }
                            }
                        }
                        catch (IOException)
                        {
                            log.Error("Network issue caught during Populate");
                            MessageBox.Show("The network path was not found. Please check your connection.");
                            throw;
                        }
                        catch (Exception e)
                        {
                            log.Error("System Description Populate issue: " + e);
                            _populateProblem += "\n    • There was a problem reading the system description. ";
                            AddToBatchErrorList("Validate", MainRppItemPath, "Error with reading the system description.", e.Message, "detail");
                            _errorflag++;
                        }
                    });
            }
        }

        /// <summary>
        /// Identical to PopulateProjectInfo4, including its use of the scan counters, so it also
        /// has to run after PopulateScanData5.
        /// </summary>
        public async static Task PopulateProjectInfo5(string rppItemPath)
        {
            log.Debug("-- POPULATE PROJECT --");
            await QueuedTask.Run(() =>
            {
                Stopwatch stopWatch1 = new Stopwatch();
                stopWatch1.Start();
                try
                {
                    XmlDocument sr1 = new XmlDocument();
                    sr1.Load(rppItemPath);
                    var project_doc_root = sr1.DocumentElement;
                    // read header for version
                    var acquSoft = project_doc_root.SelectSingleNode("header//creator").Attributes["data"].Value;//: Software used to do initial orientation, produce POFs
                    var acquDate = project_doc_root.SelectSingleNode("header//created").Attributes["data"].Value; // used for import , YYYY-MM-DD HH:MM:SS CRS
                    string acquDate0 = acquDate.Split(' ')[0]; // YYYY-MM-DD CRS
                    var lastEditSoft = project_doc_root.SelectSingleNode("header//modifier").Attributes["data"].Value; //Software used to edit the project (Lidar Mapper or RiPROCESS)
                    var lastEditDate = project_doc_root.SelectSingleNode("header//modified").Attributes["data"].Value;

                    var projname = project_doc_root.SelectSingleNode("content/object").Attributes["name"].Value;//: Name of the project
                    var minAlt = project_doc_root.SelectSingleNode("descendant::field[@name='min-altitude']").Attributes["data"].Value;
                    var maxAlt = project_doc_root.SelectSingleNode("descendant::field[@name='max-altitude']").Attributes["data"].Value;
                    var minA = double.Parse(minAlt, CultureInfo.InvariantCulture);
                    var maxA = double.Parse(maxAlt, CultureInfo.InvariantCulture);
                    var absPOP = project_doc_root.SelectSingleNode("descendant::field[@name='pop']").Attributes["data"].Value;
                    var importCrsN = project_doc_root.SelectSingleNode("descendant::field[@name='gsm-import-crs-name']").Attributes["data"].Value;
                    var importCrs = project_doc_root.SelectSingleNode("descendant::field[@name='gsm-import-crs-code']").Attributes["data"].Value;
                    var projCrsN = project_doc_root.SelectSingleNode("descendant::field[@name='gsm-project-crs-name']").Attributes["data"].Value;
                    var projCrs = project_doc_root.SelectSingleNode("descendant::field[@name='gsm-project-crs-code']").Attributes["data"].Value;
                    var ExportCRSName = project_doc_root.SelectSingleNode("descendant::field[@name='gsm-export-crs-name']").Attributes["data"].Value;
                    var ExportCRS = project_doc_root.SelectSingleNode("descendant::field[@name='gsm-export-crs-code']").Attributes["data"].Value;

                    // just counters to use later to populate the FC

                    int countControl = 0;
                    foreach (var _ in project_doc_root.SelectNodes("descendant::object[@kind='control-point']"))
                    {
                        countControl++;
                    }

                    log.Debug("number of CONTROL POINTS: " + countControl.ToString());
                    log.Debug("Total number of TIE POINTS: " + TotalTiePointCount.ToString());
                    log.Debug("Total waveform count: " + WaveformCount.ToString());

                    log.Info("Project Info:: project name: " + projname + ", project acqui date/time: " + acquDate + ", project acqui date: " + acquDate0 +
                        $" projectCRS: {projCrs}, ExportCRS: {ExportCRS}, ExportCRSName: {ExportCRSName}");
                    log.Info("        last modified by: " + lastEditSoft + " at " + lastEditDate);

                    lock (_lockItemCollection)
                    {
                        if (!ListOfProjectInfo.Any(x => x.ProjectName == projname))
                        {
                            ListOfProjectInfo.Add(new rppProject
                            {
                                AcquisitionSoftware = acquSoft,
                                AcquisitionDate = acquDate0,
                                AcquisitionDateTime = acquDate,
                                LastModifiedDate = lastEditDate,
                                LastModifiedSoftware = lastEditSoft,
                                RiPROCESSVersion = RppLibrary.Version(lastEditSoft),
                                ProjectName = projname.Replace(" ", "_").Replace("-", "_"),
                                MinimumAltitude = minA,
                                MaximumAltitude = maxA,
                                POPMatrix = absPOP,
                                ImportCRSCode = importCrs,
                                ImportCRSName = importCrsN,
                                ProjectCRSCode = projCrs,
                                ProjectCRSName = projCrsN,
                                ExportCRSCode = ExportCRS,
                                ExportCRSName = ExportCRSName,
                                TieObjects = TotalTiePointCount,
                                ControlObjects = countControl,
                                WaveformsAvailable = WaveformCount,
                                RawRXPCount = RawCount,
                                RDBCount = RDBCount
                            });
                        }
                    }
                    stopWatch1.Stop();
                    TimeSpan ts1 = stopWatch1.Elapsed;
                    log.Debug("TIMESPAN Project Info Populate lists time (ms): " + ts1.TotalMilliseconds);
                }
                catch (IOException)
                {
                    log.Error("Network issue caught during Populate");
                    MessageBox.Show("The network path was not found. Please check your connection.");
                    throw;
                }
                catch (Exception e)
                {
                    log.Error("Project Info Populate issue: " + e);
                    _populateProblem += "\n    • There was a problem reading the project information. ";
                    AddToBatchErrorList("Validate", MainRppItemPath, "The .rpp file cannot be read.", e.Message, "rpp fail");
                    _errorflag++;
                }
            });
        }

        // navigation data aka trajectory
        private async static Task PopulateTrajectoryInfo5(string rppItemPath)
        {
            // Same two-pass logic as PopulateTrajectoryInfo4, with the same numbering, type choice
            // and handling of unresolved files.
            log.Debug("-- POPULATE TRAJECTORY INFO --");
            await QueuedTask.Run(() =>
            {
                Stopwatch stopWatch2 = new Stopwatch();
                stopWatch2.Start();

                int trajNum = 0;
                XmlDocument sr2 = new XmlDocument();
                sr2.Load(rppItemPath);
                var data_node = sr2.DocumentElement;
                string fullTrajectoryType = string.Empty;
                // Reset at the start of every read, so a previous project's pofx state does not
                // carry into this one.
                PofxFullAvailable = false;

                // find out whether we are dealing with POFX trajectories, or POF
                foreach (var posData in data_node.SelectSingleNode("descendant::object[@kind='POSDATA']")) //this is a container (folder)
                {
                    // The POSDATA object's children are folders; iterating each one yields its
                    // trajectories.
                    foreach (XmlNode trajectory in (XmlNode)posData) //each trajectory within this root folder
                    {
                        if (trajectory.SelectSingleNode("descendant::file[@ext='.pofx']") != null)
                        {
                            log.Debug("*********Full trajectory POFX  found!");
                            _fullPofxTrajCount += 1;
                            fullTrajectoryType = "pofx";
                            PofxFullAvailable = true;

                            var trajpofxName = trajectory.SelectSingleNode("descendant::file[@ext='.pofx']").Attributes["name"].Value;
                            // Keyed by the running number across folders; a key already present
                            // from an uncleared earlier read makes Add throw, which is outside any
                            // try here.
                            TrajNumbersReferencedDict.Add(trajNum, trajpofxName);
                        }
                        else if (trajectory.SelectSingleNode("descendant::file[@ext='.pof']") != null)
                        {
                            log.Debug("****Full trajectory POF found");
                            var trajpofName = trajectory.SelectSingleNode("descendant::file[@ext='.pof']").Attributes["name"].Value;
                            TrajNumbersReferencedDict.Add(trajNum, trajpofName);

                            // Only fills an empty type, so a pofx found anywhere wins over every
                            // pof.
                            if (string.IsNullOrEmpty(fullTrajectoryType))
                            {
                                fullTrajectoryType = "pof";
                            }
                            _fullPofTrajCount += 1;
                        }
                        trajNum++;
                    }
                }

                if (string.IsNullOrEmpty(fullTrajectoryType))
                {
                    log.Debug("ok so..._istrajpof = " + _fullPofTrajCount + " and _istrajpofx = " + _fullPofxTrajCount);
                    _populateProblem += "\n    • Could not find the full project trajectory file."; //v1.4.12 trying to be less redundant
                    log.Error("NO POFX or POF file for the full trajectory was found!");
                    _errorflag++;
                }

                log.Info($"totalTrajs in project: {trajNum}");
                log.Info("Total POFX trajectories in project: " + _fullPofxTrajCount);
                log.Info("Total POF trajectories in project: " + _fullPofTrajCount);
                log.Info($"sum of above: {_fullPofTrajCount + _fullPofxTrajCount}");
                log.Info($"Numbers DICTIONARY count: {TrajNumbersReferencedDict.Count()}");

                foreach (KeyValuePair<int, string> entry in TrajNumbersReferencedDict)
                {

                    log.Info($"        {entry.Key} : {entry.Value}");
                }
                // now add info to trajlist CLASS with the appropriate information
                if (fullTrajectoryType == "pofx")
                {
                    log.Info("At least one POFX full trajectory was found! We will therefore work solely with the POFX/POFX's...");
                    //NEW(v.1.4.9)
                    #region add POFx trajs to list
                    try
                    {
                        // j follows the first pass's numbering so TrajNumber matches the
                        // dictionary key.
                        int j = 0;

                        if (_fullPofxTrajCount == 0.0)
                        {
                            log.Error("Trajectory Populate issue: No pofx files were found.");
                            _populateProblem += "\n    • No trajectory POFX file found for the project.";
                            _errorflag++;
                        }
                        else
                        {
                            foreach (XmlNode data_node1 in data_node.SelectSingleNode("descendant::object[@kind='POSDATA']")) //this is a container (folder)
                            {
                                log.Debug("at least found posdata");
                                foreach (XmlNode trajectory in data_node1) //each trajectory within this root folder
                                {
                                    log.Debug("at least found node of posdata");
                                    if (trajectory.SelectSingleNode("descendant::file[@ext='.pofx']") != null)
                                    {
                                        log.Debug("at least found pofx ext");
                                        string trajtstarttime = "", trajtstoptime = "", trajpofxCurrpath = "";
                                        int trajprojref = 0;

                                        var trajpofxOriginalpath = trajectory.SelectSingleNode("descendant::file[@ext='.pofx']").Attributes["path"].Value;
                                        log.Debug("==== test debug: pofx path: " + trajpofxOriginalpath);

                                        var trajpofxname = trajectory.SelectSingleNode("descendant::file[@ext='.pofx']").Attributes["name"].Value;
                                        var pofxid = trajectory.SelectSingleNode("descendant::file[@item='pofx-file']").Attributes["id"].Value;
                                        log.Debug("==== test debug: pofx name: " + trajpofxname);

                                        var trajtname = trajectory.Attributes["name"].Value;

                                        try
                                        {
                                            trajtstarttime = trajectory.SelectSingleNode("descendant::field[@name='time-start']").Attributes["data"].Value;
                                            trajtstoptime = trajectory.SelectSingleNode("descendant::field[@name='time-end']").Attributes["data"].Value;
                                        }
                                        catch
                                        {
                                            log.Warn("    NO TIME INFO FOR POFX TRAJECTORY WAS FOUND.");
                                        }

                                        // load file
                                        string[] path0 = Regex.Split(trajpofxOriginalpath.Trim(), FolderName05); //removing everything before FolderName05

                                        // Item1 false means the pofx is treated as not found and
                                        // its key is removed below; Item2 is otherwise the current
                                        // path.
                                        Tuple<bool, string> poftuple1 = RppLibrary.SearchForFile(Path.Combine(trajpofxOriginalpath, trajpofxname + ".pofx"), FolderName05, CurrentFolderDirectory);
                                        if (poftuple1.Item1)
                                        {
                                            trajpofxCurrpath = poftuple1.Item2;
                                        }
                                        else
                                        {
                                            log.Error("POFX path was invalid for trajectory " + trajpofxname + ".");
                                            int key0 = -1;
                                            foreach (KeyValuePair<int, string> entry in TrajNumbersReferencedDict)
                                            {
                                                if (entry.Value == trajpofxname)
                                                {
                                                    key0 = entry.Key;
                                                    log.Debug($" we shall thus remove this pofx ( {key0} ) from the referenced list");
                                                }
                                            }

                                            if (key0 != -1) TrajNumbersReferencedDict.Remove(key0);
                                            log.Debug($" tete ({key0}) was removed so now we have: {TrajNumbersReferencedDict.Count} refernced trajectories");
                                        }

                                        // Indexes ListOfProjectInfo with the parsed project index,
                                        // so the project reader must have added an entry at that
                                        // position or the pofx section ends as a trajectory
                                        // problem.
                                        log.Info($"Trajectory Info: trajectory name: {trajtname}, trajectory number (index): {j} of total trajectories: {trajNum}, asssociated project: {ListOfProjectInfo[trajprojref].ProjectName}");

                                        // Populate the trajectory dictionary in order to add all the options!
                                        lock (_lockItemCollection)
                                        {
                                            // Deduplicated by the file's id attribute, as in the
                                            // older reader.
                                            if (!ListOfTrajectories.Any(x => x.POFxId == pofxid))
                                            {
                                                ListOfTrajectories.Add(new rppTrajectory
                                                {
                                                    TrajName = trajtname.Replace(" ", "_").Replace("-", "_").Replace("(", "").Replace(")", ""),
                                                    POFxCurrentPath = trajpofxCurrpath,
                                                    POFxId = pofxid,
                                                    POFxFullPathinRPP = Path.Combine(trajpofxOriginalpath, trajpofxname + ".pofx"),
                                                    StartTime = trajtstarttime,
                                                    StopTime = trajtstoptime,
                                                    TrajNumber = j
                                                });
                                            }
                                        }
                                    } //end of POFx IF
                                    j++;
                                } //end of node descendant
                            } //end of posdata descendant
                        }

                        if (TrajNumbersReferencedDict.Count == 0)
                        {
                            _populateProblem += "\n    • No valid full trajectory was found.";
                            _errorflag++;
                        }

                        stopWatch2.Stop();
                        TimeSpan ts2 = stopWatch2.Elapsed;
                        log.Debug("TIMESPAN Trajectory Populate lists (ms): " + ts2.TotalMilliseconds);
                    } //end of try
                    catch (Exception e)
                    {
                        log.Error("Trajectory Populate issue Exception caught: " + e);
                        _populateProblem += "\n    • There was a problem reading the trajectory file. ";
                        AddToBatchErrorList("Validate", MainRppItemPath, "Error with reading the pofx trajectory file.", e.Message, "detail");
                        _errorflag++;
                    }
                    #endregion

                }
                // Now we are faced with either G2 1.5 traj data: pof or 1.4.* with no pofx...so we are looking for the pof
                if (fullTrajectoryType == "pof")
                {
                    try
                    {
                        // z follows the first pass's numbering so TrajNumber matches the
                        // dictionary key.
                        int z = 0;
                        if (_fullPofTrajCount == 0.0)
                        {
                            log.Error("at least pof...Trajectory Populate issue: No pof files were found.");
                            _populateProblem += "\n    •  No raw trajectory POF file found for the project.";
                            _errorflag++;
                        }
                        else
                        {
                            foreach (XmlNode posData in data_node.SelectSingleNode("descendant::object[@kind='POSDATA']")) //this is a container (folder)
                            {
                                foreach (XmlNode traj in posData) //each trajectory within this root folder
                                {
                                    if (traj.SelectSingleNode("descendant::file[@ext='.pof']") != null)
                                    {
                                        string t1tstarttime = "", t1tstoptime = "", t1pofCurrpath = "";

                                        //load file
                                        var t1posdataOriginalPath = traj.SelectSingleNode("descendant::file[@ext='.pof']").Attributes["path"].Value;
                                        var t1posdataname = traj.SelectSingleNode("descendant::file[@ext='.pof']").Attributes["name"].Value;

                                        var pofid = traj.SelectSingleNode("descendant::file[@item='pof-file']").Attributes["id"].Value;
                                        var t1tname = traj.Attributes["name"].Value;

                                        try
                                        {
                                            t1tstarttime = traj.SelectSingleNode("descendant::field[@name='time-start']").Attributes["data"].Value;
                                            t1tstoptime = traj.SelectSingleNode("descendant::field[@name='time-end']").Attributes["data"].Value;
                                        }
                                        catch
                                        {
                                            log.Warn("    NO TIME INFO FOR POF TRAJECTORY WAS FOUND.");
                                        }

                                        // get index value of device for later on and add to file name
                                        var index1 = int.Parse(traj.SelectSingleNode("descendant::link[@name= 'navdevice']").Attributes["node"].Value.Substring(3, 1), CultureInfo.InvariantCulture);

                                        string[] path2 = Regex.Split(t1posdataOriginalPath.Trim(), FolderName05);

                                        Tuple<bool, string> poftuple3 = RppLibrary.SearchForFile(Path.Combine(t1posdataOriginalPath, t1posdataname + ".pof"), FolderName05, CurrentFolderDirectory);
                                        if (poftuple3.Item1)
                                        {
                                            t1pofCurrpath = poftuple3.Item2;
                                        }
                                        else
                                        {
                                            log.Error("POF path was invalid for trajectory " + t1posdataname + ".");
                                            // The trajectory stays in the dictionary and is still
                                            // listed with an empty current path.
                                            NotAvailableTrajName.Add(t1posdataname);

                                        }

                                        // A missing or non-digit navdevice index above throws
                                        // before this line and ends the pof section with a
                                        // trajectory problem.
                                        log.Info($"Trajectory Info: trajectory name: {t1tname}, trajectory number (index): {z} of total trajectories: {trajNum}, asssociated project: {ListOfProjectInfo[index1].ProjectName}");

                                        // Populate the trajectory dictionary in order to add all the options!
                                        lock (_lockItemCollection)
                                        {
                                            if (!ListOfTrajectories.Any(x => x.POFxId == pofid))
                                            {
                                                ListOfTrajectories.Add(new rppTrajectory
                                                {
                                                    TrajName = t1tname.Replace(" ", "_").Replace("-", "_").Replace("(", "").Replace(")", ""),
                                                    POFxCurrentPath = t1pofCurrpath,
                                                    POFxId = pofid,
                                                    POFxFullPathinRPP = Path.Combine(t1posdataOriginalPath, t1posdataname + ".pof"),
                                                    StartTime = t1tstarttime,
                                                    StopTime = t1tstoptime,
                                                    TrajNumber = z
                                                });
                                            }
                                        }
                                    }
                                    z++;
                                }
                            }
                        }
                        if (TrajNumbersReferencedDict.Count == 0)
                        {
                            _populateProblem += "\n    • No valid full trajectory was found.";
                            _errorflag++;
                        }
                        stopWatch2.Stop();
                        TimeSpan ts2 = stopWatch2.Elapsed;
                        log.Debug("TIMESPAN Trajectory Populate lists (ms): " + ts2.TotalMilliseconds);
                    }
                    catch (IOException)
                    {
                        log.Error("Network issue caught during Populate");
                        MessageBox.Show("The network path was not found. Please check your connection.");
                        throw;
                    }
                    catch (Exception e)
                    {
                        log.Error("Trajectory Populate issue Exception caught: " + e);
                        _populateProblem += "\n    • There was a problem reading the trajectory file. ";
                        AddToBatchErrorList("Validate", MainRppItemPath, "Error with reading the pof trajectory file.", e.Message, "detail");
                        _errorflag++;
                    }

                } // = pof
            });
        }

        /// <summary>
        /// Same per-record, per-lasdata logic as PopulateScanData4, with one difference in pofx
        /// mode: the scanner and project indexes come from the link named risd-file instead of the
        /// lasdevice link, and a missing reference is logged as an error. Pof mode still reads the
        /// lasdevice link.
        /// </summary>
        private async static Task PopulateScanData5(string rppItemPath)
        {
            log.Debug("-- POPULATE SCAN DATA --");

            await QueuedTask.Run(() =>
            {
                Stopwatch stopWatch3 = new Stopwatch();
                stopWatch3.Start();

                try
                {
                    // Shared across records as in the older reader: one lasdata without an rxp
                    // switches every later lasdata to sdf counting.
                    bool isRXPexists = true;
                    XmlDocument sr3 = new XmlDocument();
                    sr3.Load(rppItemPath);
                    XmlElement records_root = sr3.DocumentElement;

                    var record_nodes = records_root.SelectNodes("descendant::object[@kind='record']");

                    if (records_root.SelectNodes("descendant::object[@kind='camdata']").Count > 0)
                    {
                        HasCameraData = true;
                    }

                    PofxIndiAvailable = false;
                    // Only the first lasdata of each record is inspected, and the loop stops once
                    // a pofx is found.
                    foreach (XmlNode node in record_nodes)
                    {
                        if (PofxIndiAvailable) { break; }
                        foreach (XmlNode node1 in node.SelectNodes("descendant::object[@kind='lasdata']"))
                        {
                            if (node1.SelectSingleNode("descendant::file[@item='pofx-file']") != null)
                            {
                                log.Debug("IndiPOFX found");
                                PofxIndiAvailable = true;
                                break;
                            }
                            log.Debug("No indi POFX were found");
                            break;
                        }
                    }
                    log.Info("Child count represents the amount of nodes of information in a Record. Each record should have at least 1. These node represent lasdata, camdata, etc. ");

                    foreach (XmlNode node in record_nodes) //each record
                    {
                        var recordname = node.Attributes["name"].Value;
                        var recordkind = node.Attributes["kind"].Value;
                        log.Info($"{RecordCount} Record name: {recordname}, kind: {recordkind}");
                        // Recordsdict keys follow RecordCount, so both must start from zero, which
                        // ClearLists ensures.
                        Recordsdict.Add(RecordCount, recordname);
                        RecordCount++;

                        if (PofxIndiAvailable) //for singled post-processed pofx
                        {
                            foreach (XmlNode node1 in node.SelectNodes("descendant::object[@kind='lasdata']")) //each lasdata within a record file
                            {
                                log.Debug("###########POFX###########");
                                string rdsName = "", rdsXName = "", rdsCurrpath = "", rdsext = "";
                                int countTies = 0;
                                var lasdataStartTime = "";
                                var lasdataEndTime = "";
                                var lasdataPofxIndCurrpath = "";
                                var lasdataPofxExt = "";
                                var lasdataPofxFileName = "";

                                var lasdataSourceID = "";
                                var lasdataprr = -1.0;
                                var lasdataName = "";
                                var lasdataFoA = "KLS";

                                double lasDataStartGSpeed = -1.0, lasDataStopGSpeed = -1.0, lasDataAveGSpeed = -1.0, lasDataAveAltitude = -1.0;

                                string lasdataOriginalTrajRef = "";

                                int lasdataTrajReference = -1, lasdataProjectReference = -1, lasdataScanReference = -1;

                                int lasdataRxpReference = -1;

                                //for cut rxp's
                                string lasdataRXPOrigRef = null;


                                lasdataName = node1.Attributes["name"].Value;

                                log.Info("    Las data name: " + lasdataName + " in record " + recordname);

                                //test for cut rxp's
                                try
                                {
                                    if (node1.SelectSingleNode("descendant::link[@name='rxp-file-original']") != null)
                                    {

                                        lasdataRXPOrigRef = node1.SelectSingleNode("descendant::link[@name='rxp-file-original']").Attributes["node"].Value;
                                        log.Debug("     A CUT RXP file!!!! with a link to : " + lasdataRXPOrigRef);
                                        _cutflag++;
                                        // A value too short or with a non-digit at that position
                                        // throws past this NullReferenceException handler and ends
                                        // the whole read.
                                        lasdataRxpReference = int.Parse(lasdataRXPOrigRef.Substring(lasdataRXPOrigRef.Length - 12, 1), CultureInfo.InvariantCulture);
                                        refRxpOriginalintli.Add(lasdataRxpReference); //for cut rxp's to reference the original record
                                        log.Debug("     linked rxp record at index: " + lasdataRxpReference);
                                    }
                                }
                                catch (NullReferenceException)
                                {
                                }

                                if (isRXPexists)
                                {
                                    try
                                    {
                                        var lasdatatrxpName = node1.SelectSingleNode("descendant::file[@ext='.rxp']").Attributes["name"].Value;
                                        var lasdatatrxpPath = node1.SelectSingleNode("descendant::file[@ext='.rxp']").Attributes["path"].Value;

                                        RawCount += node1.SelectNodes("descendant::file[@ext = '.rxp']").Count;
                                        log.Info("Number of rxps (raw) in rpp so far: " + RawCount);
                                    }
                                    catch (NullReferenceException) //no rxp file
                                    {
                                        isRXPexists = false;
                                        log.Info("      No RXP found.");
                                    }
                                }
                                if (!isRXPexists)
                                {
                                    log.Info("No RXP raw files, search for SDF...");
                                    try
                                    {
                                        var lasdatatsdfName = node1.SelectSingleNode("descendant::file[@ext='.sdf']").Attributes["name"].Value;
                                        var lasdatatsdfPath = node1.SelectSingleNode("descendant::file[@ext='.sdf']").Attributes["path"].Value;

                                        RawCount += node1.SelectNodes("descendant::file[@ext = '.sdf']").Count;
                                        log.Info("Number of sdf's (raw) in rpp so far: " + RawCount);
                                    }
                                    catch (NullReferenceException) //no sdf file?? it should be one or the other
                                    {
                                        log.Info("      No SDF found.");
                                    }
                                }

                                // A missing rdb object or rdbx file rejects the whole record and
                                // skips its remaining lasdata.
                                try
                                {
                                    rdsName = node1.SelectSingleNode("descendant::object[@kind='rdb-file']").Attributes["name"].Value;
                                    rdsXName = node1.SelectSingleNode("descendant::file[@ext='.rdbx']").Attributes["name"].Value;
                                    rdsCurrpath = node1.SelectSingleNode("descendant::file[@ext='.rdbx']").Attributes["path"].Value;
                                    rdsext = node1.SelectSingleNode("descendant::file[@ext='.rdbx']").Attributes["ext"].Value;
                                    log.Info($"    FOR RDB: {rdsName}...rdbx name: {rdsXName + rdsext}; path: {rdsCurrpath}");
                                    RDBCount += node1.SelectNodes("descendant::file[@ext = '.rdbx']").Count; //other children
                                }
                                catch (NullReferenceException)
                                {
                                    log.Error($"    {recordname} does not have a valid rdbx file for {lasdataName}.");
                                    _populateProblem = _populateProblem + "\n    • " + recordname + " does not have a valid rdbx file for " + lasdataName + ".";
                                    AddToBatchErrorList("Validate", MainRppItemPath, "Warning: invalid rdbx file for:" + lasdataName, recordname + " does not have a valid rdbx file for " + lasdataName + ".", "detail");
                                    _warningflag++;
                                    _recordsToRemove.Add(recordname);
                                    break;
                                }

                                try
                                {
                                    foreach (XmlNode node01 in node1.SelectNodes("descendant::object[@kind='tie-point']"))
                                    {
                                        countTies += 1;
                                        TotalTiePointCount += 1;
                                        log.Debug(" Tie points used for this rdb: " + countTies);
                                    }
                                }
                                catch
                                {
                                    log.Info("      No tie point.");
                                }
                                //waveform analysis fields
                                try
                                {
                                    string sdcxName = node1.SelectSingleNode("descendant::file[@ext='.sdcx']").Attributes["name"].Value;
                                    var sdcxPath = node1.SelectSingleNode("descendant::file[@ext='.sdcx']").Attributes["path"].Value;
                                    log.Info($"    FOR RDB: {rdsName}...an SDCX was FOUND name: {sdcxName}.sdcx");
                                    WaveformAnalyzed = true;
                                    WaveformCount += 1;
                                }
                                catch (NullReferenceException)
                                {
                                    log.Info("    " + recordname + " does not have an SDCX file. We therefore don't know if waveforms were collected.");
                                }

                                // Counted separately from the sdcx check, so one lasdata can add
                                // two waveforms.
                                try //for sbxs
                                {
                                    log.Debug($"Checking for SBX waveform files");
                                    string sbxName = node1.SelectSingleNode("descendant::file[@ext='.sbx']").Attributes["name"].Value;
                                    var sbxPath = node1.SelectSingleNode("descendant::file[@ext='.sbx']").Attributes["path"].Value;
                                    log.Info($"    FOR RDB: {rdsName}...an SDCX was FOUND name: {sbxName}.sbx");
                                    WaveformAnalyzed = true;
                                    WaveformCount += 1;
                                }
                                catch (NullReferenceException)
                                {
                                    log.Info("    " + recordname + " does not have an SBX file. We therefore don't know if waveforms were collected or processed in the newer version.");
                                }

                                //pofx indi
                                try
                                {
                                    lasdataPofxFileName = node1.SelectSingleNode("descendant::file[@item='pofx-file']").Attributes["name"].Value;
                                    lasdataPofxExt = node1.SelectSingleNode("descendant::file[@item='pofx-file']").Attributes["ext"].Value;

                                    var lasdataindipofxOriginalpath = node1.SelectSingleNode("descendant::file[@item='pofx-file']").Attributes["path"].Value;

                                    // Searched under the fixed processing rdb subfolder of
                                    // CurrentFolderDirectory; Item2 is stored before the found
                                    // check.
                                    Tuple<bool, string> pofindituple = RppLibrary.SearchForFile(Path.Combine(lasdataindipofxOriginalpath, lasdataPofxFileName + lasdataPofxExt), @"06_WELNENEX_PROC\07_RDB", CurrentFolderDirectory);
                                    lasdataPofxIndCurrpath = pofindituple.Item2;
                                    if (!pofindituple.Item1)
                                    {
                                        log.Error($"Cannot find rdbx pofx: {lasdataPofxFileName} in path {lasdataindipofxOriginalpath}.");

                                        _populateProblem = _populateProblem + "\n    • Cannot find pofx file " + lasdataPofxFileName;
                                        AddToBatchErrorList("Validate", MainRppItemPath, "Warning: Cannot find pofx file " + lasdataPofxFileName, $"No associated POFX file for {rdsXName} in {recordname} was found.", "detail");
                                        _warningflag++;
                                        _recordsToRemove.Add(recordname);
                                        break;
                                    }
                                    else
                                    {
                                        log.Info($"    rdbpofx name: {lasdataPofxFileName} in path: {lasdataPofxIndCurrpath}");
                                    }
                                }
                                catch (NullReferenceException)
                                {
                                    if (rdsXName != "")
                                    {
                                        _populateProblem += "\n    • " + $"No associated POFX file for {rdsXName} in {recordname} was found.";
                                        AddToBatchErrorList("Validate", MainRppItemPath, "Warning: No associated POFX file for " + rdsXName + " in " + recordname, $"No associated POFX file for {rdsXName} in {recordname} was found.", "detail");
                                    }
                                    else { 
                                        _populateProblem = _populateProblem + "\n    • Couldn't find a valid rdbx or pofx for record " + recordname + ".";
                                        AddToBatchErrorList("Validate", MainRppItemPath, "Warning: no valid rdbx or pofx for record " + recordname + ".", "Couldn't find a valid rdbx or pofx for record " + recordname + ".", "detail");
                                    }
                                    _warningflag++;
                                    _recordsToRemove.Add(recordname);
                                    break;
                                }

                                // scanner tags
                                // extra information (for the table attributes)
                                try
                                {
                                    lasdataSourceID = node1.SelectSingleNode("descendant::field[@name='file-source-id']").Attributes["data"].Value;
                                    double prrv;
                                    //v1.4.14 had to add this for NAN handling
                                    _ = double.TryParse(node1.SelectSingleNode("descendant::field[@name='laser-prr']").Attributes["data"].Value, CultureInfo.InvariantCulture, out prrv);
                                    // NaN becomes -1.0, while unparsable text leaves 0.0.
                                    if (double.IsNaN(prrv))
                                    {
                                        prrv = -1.0;
                                    }

                                    lasdataprr = prrv;
                                }
                                catch (NullReferenceException)
                                {
                                    //no source tag with this name so we set to the -1.0 from above
                                    log.Warn($"    source ID: {lasdataSourceID} and PRR: {lasdataprr}");
                                }

                                // field of application
                                try
                                {
                                    lasdataFoA = node1.SelectSingleNode("descendant::field[@name='field-of-application']").Attributes["data"].Value;
                                }
                                catch
                                {
                                    log.Debug("No field-of-application found, given default of KLS.");
                                }

                                // references to projects, other devices and trajectory file
                                try
                                {
                                    // The risd-file link's node value is read with the same
                                    // character positions as the lasdevice link in the older
                                    // reader: second-to-last for the scanner, fourth for the
                                    // project.
                                    var lasdataOriginalScanDevice = node1.SelectSingleNode("descendant::link[@name= 'risd-file']").Attributes["node"].Value;
                                    var lasdataOScannerRef = lasdataOriginalScanDevice.Substring(lasdataOriginalScanDevice.Length - 2, 1);
                                    lasdataScanReference = int.Parse(lasdataOScannerRef, CultureInfo.InvariantCulture);

                                    var lasdataOriginalProject = lasdataOriginalScanDevice.Substring(3, 1);
                                    lasdataProjectReference = int.Parse(lasdataOriginalProject, CultureInfo.InvariantCulture);

                                    lasdataOriginalTrajRef = node1.SelectSingleNode("descendant::link[@name= 'pof-file-original']").Attributes["node"].Value;
                                    var lasdataOtrajref = lasdataOriginalTrajRef.Substring(lasdataOriginalTrajRef.Length - 2, 1);

                                    lasdataTrajReference = int.Parse(lasdataOtrajref, CultureInfo.InvariantCulture);

                                    if (!TrajNumbersReferencedList.Contains(lasdataTrajReference))
                                    {
                                        TrajNumbersReferencedList.Add(lasdataTrajReference);
                                    }
                                }
                                catch (NullReferenceException)
                                {
                                    log.Error($"    No node reference was found. scanner {lasdataScanReference}, project {lasdataProjectReference}, trajectory {lasdataTrajReference}");
                                }

                                // traj start-stop times
                                // rdb specific traj start and stop times, and also avg ground speed
                                try
                                {
                                    // A missing time adds problem text and a batch entry but no
                                    // counter, so the record is still accepted.
                                    lasdataStartTime = node1.SelectSingleNode("descendant::object[@kind='pof-file']").SelectSingleNode("descendant::field[@name='time-start']").Attributes["data"].Value;
                                    lasdataEndTime = node1.SelectSingleNode("descendant::object[@kind='pof-file']").SelectSingleNode("descendant::field[@name='time-end']").Attributes["data"].Value;
                                }
                                catch (NullReferenceException)
                                {
                                    _populateProblem += "\n    • No start or stop time is available for the rdbx pofx.";
                                    AddToBatchErrorList("Validate", MainRppItemPath, "Warning: no start or stop time for rdbx pofx.", "No start or stop time is available for the rdbx pofx.", "detail");
                                    log.Warn("    NO START OR STOP TIME IS AVAILABLE FOR POFX.");
                                }

                                try
                                {
                                    var lasdataStartGSpeedt = node1.SelectSingleNode("descendant::field[@name='ground-speed-start']").Attributes["data"].Value;
                                    var lasdataEndGSpeedt = node1.SelectSingleNode("descendant::field[@name='ground-speed-end']").Attributes["data"].Value;
                                    lasDataStartGSpeed = Math.Abs(double.Parse(lasdataStartGSpeedt, CultureInfo.InvariantCulture));
                                    lasDataStopGSpeed = Math.Abs(double.Parse(lasdataEndGSpeedt, CultureInfo.InvariantCulture));
                                    // Absolute start and end speeds averaged to two decimals, as
                                    // in the older reader.
                                    lasDataAveGSpeed = Math.Round((lasDataStartGSpeed + lasDataStopGSpeed) / 2.0, 2);
                                    log.Info($"    SPEED: start: {lasdataStartGSpeedt}, stop: {lasdataEndGSpeedt}, average: {lasDataAveGSpeed}");
                                }
                                catch (NullReferenceException)
                                {
                                    log.Warn("    NO GROUND SPEED AVAILABLE.");
                                }

                                try
                                {
                                    var lasdataStartAltt = node1.SelectSingleNode("descendant::field[@name='altitude-start']").Attributes["data"].Value;
                                    var lasdataStartAlt = double.Parse(lasdataStartAltt, CultureInfo.InvariantCulture);
                                    var lasdataEndAltt = node1.SelectSingleNode("descendant::field[@name='altitude-end']").Attributes["data"].Value;
                                    var lasdataEndAlt = double.Parse(lasdataEndAltt, CultureInfo.InvariantCulture);
                                    lasDataAveAltitude = Math.Round((lasdataStartAlt + lasdataEndAlt) / 2.0, 4);
                                    log.Info($"    ALITITUDE: start: {lasdataStartAltt} stop: {lasdataEndAltt}, average: {lasDataAveAltitude}");
                                }
                                catch (NullReferenceException)
                                {
                                    log.Error("Null Exception caught: no altitude information available.");
                                }

                                // RDB file path for quick access to raw images or anything else...
                                string rdbFolderPattern = "(07_RDB)";
                                // The text after the last 07_RDB in the recorded path is appended
                                // to the fixed subfolders under CurrentFolderDirectory.
                                string[] path3 = Regex.Split(rdsCurrpath.Trim(), rdbFolderPattern);

                                lock (_lockItemCollection)
                                {
                                    // Deduplicated by rdbx name in pofx mode.
                                    if (!ListOfScanRecords.Any(x => x.RDBXName == rdsXName))
                                    {
                                        ListOfScanRecords.Add(new rppScanRecord
                                        {
                                            RDBName = rdsName,
                                            LASDataName = lasdataName,
                                            RecordName = recordname,
                                            RDBXName = rdsXName,
                                            RDBFullPath = CurrentFolderDirectory + "\\06_WELNENEX_PROC\\07_RDB" + (path3[path3.Count() - 1]) + rdsXName + rdsext,
                                            RDBPofxIndiPath = lasdataPofxIndCurrpath,
                                            IsSelected = false,
                                            ScanDataName = lasdataName,
                                            OriginalTrajRef = lasdataOriginalTrajRef,
                                            TrajectoryReference = lasdataTrajReference,
                                            RXPReference = lasdataRxpReference,
                                            FileSourceID = lasdataSourceID,
                                            PRR = lasdataprr,
                                            FieldOfApplication = lasdataFoA,
                                            ScannerReference = lasdataScanReference,
                                            ProjectReference = lasdataProjectReference,
                                            TrajStartTime = lasdataStartTime,
                                            TrajStopTime = lasdataEndTime,
                                            // Get duration in seconds
                                            ScanDuration = RppLibrary.CaptureDuration(lasdataStartTime, lasdataEndTime),
                                            AltAve = lasDataAveAltitude,
                                            StartGSpeed = lasDataStartGSpeed,
                                            StopGSpeed = lasDataStopGSpeed,
                                            AveGSpeed = lasDataAveGSpeed,
                                            NumTiePoints = countTies
                                        });
                                    }
                                }

                            } // lasdata
                        }
                        else //target defined individual pof
                        {
                            // Pof mode of the newer reader; it reads the lasdevice link for its
                            // scanner and project indexes.
                            foreach (XmlNode node1 in node.SelectNodes("descendant::object[@kind='lasdata']")) //each lasdata within a record file
                            {
                                log.Debug("~~~~~~~POF~~~~~~~");

                                string rdsName = "", rdsCurrpath = "", rdsext = "", lasdataExt = "", lasdataPofFileName = "", lasdataPofCurrpath = "";
                                int countTies = 0;
                                var lasdataStartTime = "";
                                var lasdataEndTime = "";
                                var lasdataprr = -1.0;
                                var lasdataName = "";
                                var lasdataFoA = "KLS";

                                double lasDataStartGSpeed = -1.0, lasDataStopGSpeed = -1.0, lasDataAveGSpeed = -1.0, lasDataAveAltitude = -1.0;

                                string lasdataOriginalTrajRef = "";

                                int lasdataTrajReference = -1, lasdataProjectReference = -1, lasdataScanReference = -1;

                                int lasdataRxpReference = -1;

                                lasdataName = node1.Attributes["name"].Value;

                                log.Info("    Las data name: " + lasdataName + " in record " + recordname);

                                //test for cut rxp's
                                try
                                {
                                    if (node1.SelectSingleNode("descendant::link[@name='rxp-file-original']") != null)
                                    {

                                        string lasdataRXPOrigRef = node1.SelectSingleNode("descendant::link[@name='rxp-file-original']").Attributes["node"].Value;
                                        log.Debug("     A CUT RXP file!!!! with a link to : " + lasdataRXPOrigRef);
                                        _cutflag++;
                                        lasdataRxpReference = int.Parse(lasdataRXPOrigRef.Substring(lasdataRXPOrigRef.Length - 12, 1), CultureInfo.InvariantCulture);
                                        refRxpOriginalintli.Add(lasdataRxpReference); //for cut rxp's to reference the original record
                                        log.Debug("     linked rxp record at index: " + lasdataRxpReference);
                                    }
                                }
                                catch (NullReferenceException) //rxp-originals will reference the original... only look at the modified rxps, and utilized that original file value...
                                {
                                }

                                if (isRXPexists)
                                {
                                    try
                                    {
                                        var lasdataRxpName = node1.SelectSingleNode("descendant::file[@ext='.rxp']").Attributes["name"].Value;
                                        var lasdataRxpPath = node1.SelectSingleNode("descendant::file[@ext='.rxp']").Attributes["path"].Value;

                                        RawCount += node1.SelectNodes("descendant::file[@ext = '.rxp']").Count;
                                        log.Info("Number of rxps (raw) in rpp so far: " + RawCount);
                                    }
                                    catch (NullReferenceException) //no rxp file
                                    {
                                        isRXPexists = false;
                                        log.Info("      No RXP found.");
                                    }
                                }
                                if (!isRXPexists)
                                {
                                    log.Info("No RXP raw files, search for SDF...");
                                    try
                                    {
                                        var lasdataSdfName = node1.SelectSingleNode("descendant::file[@ext='.sdf']").Attributes["name"].Value;
                                        var lasdataSdfPath = node1.SelectSingleNode("descendant::file[@ext='.sdf']").Attributes["path"].Value;

                                        RawCount += node1.SelectNodes("descendant::file[@ext = '.sdf']").Count;
                                        log.Info("Number of sdf's (raw) in rpp so far: " + RawCount);
                                    }
                                    catch (NullReferenceException) //no sdf file?? it should be one or the other
                                    {
                                        log.Info("      No SDF found.");
                                    }
                                }

                                try
                                {
                                    rdsName = node1.SelectSingleNode("descendant::object[@kind='rdb-file']").Attributes["name"].Value;
                                    log.Info("    rds name: " + rdsName + " ");
                                    // Counts rdb-file objects rather than rdbx file elements in
                                    // this mode.
                                    RDBCount += node1.SelectNodes("descendant::object[@kind='rdb-file']").Count; //other children
                                }
                                catch (NullReferenceException)
                                {
                                    log.Warn($"    {recordname} does not have a valid rds file for {lasdataName}.");
                                    _populateProblem = _populateProblem + "\n• " + recordname + " does not have a valid rds file for " + lasdataName + ".";

                                    _warningflag++;
                                    _recordsToRemove.Add(recordname);
                                    break;
                                }

                                try
                                {
                                    foreach (XmlNode node01 in node1.SelectNodes("descendant::object[@kind='tie-point']"))
                                    {
                                        countTies += 1;
                                        TotalTiePointCount += 1;
                                        log.Debug(" Tie points used for this rdb: " + countTies);
                                    }
                                }
                                catch
                                {
                                    log.Info("      No tie point.");
                                }
                                //waveform analysis fields
                                try
                                {
                                    string sdcxName = node1.SelectSingleNode("descendant::file[@ext='.sdcx']").Attributes["name"].Value;
                                    var sdcxPath = node1.SelectSingleNode("descendant::file[@ext='.sdcx']").Attributes["path"].Value;
                                    log.Info($"    FOR RDB: {rdsName}...an SDCX was FOUND name: {sdcxName}.sdcx");
                                    WaveformAnalyzed = true;
                                    WaveformCount += 1;
                                }
                                catch (NullReferenceException)
                                {
                                    log.Info("    " + recordname + $" does not have an SDCX file. We therefore don't know if waveforms were collected.");
                                }

                                //pof
                                try
                                {
                                    lasdataPofFileName = node1.SelectSingleNode("descendant::file[@item='pof-file']").Attributes["name"].Value;
                                    var lasdataPofOriginalPath = node1.SelectSingleNode("descendant::file[@item='pof-file']").Attributes["path"].Value;
                                    lasdataExt = node1.SelectSingleNode("descendant::file[@item='pof-file']").Attributes["ext"].Value;
                                    log.Info("    POF path in rpp " + lasdataPofOriginalPath);

                                    // Searched under the second fixed processing subfolder; not
                                    // found rejects the record.
                                    Tuple<bool, string> pofituple = RppLibrary.SearchForFile(Path.Combine(lasdataPofOriginalPath, lasdataPofFileName + lasdataExt), @"06_WELNENEX_PROC\02_SDW", CurrentFolderDirectory);
                                    if (!pofituple.Item1)
                                    {
                                        log.Error("   NO POF FOUND AT PATH");
                                        _populateProblem = _populateProblem + "\n    • " + $"No associated POF file found for {lasdataPofFileName} in record {recordname}.";
                                        _warningflag++;
                                        _recordsToRemove.Add(recordname);
                                        break;
                                    }
                                    else
                                    {
                                        lasdataPofCurrpath = pofituple.Item2;
                                    }
                                }
                                catch (NullReferenceException)
                                {
                                    log.Warn("    NO POF FILE FOUND!");
                                    _populateProblem = _populateProblem + "\n    • No associated POF file found for " + lasdataName;
                                    AddToBatchErrorList("Validate", MainRppItemPath, "No associated POF file found for " + lasdataName, "No associated POF file found for " + lasdataName, "detail");
                                    _warningflag++;
                                    _recordsToRemove.Add(recordname);
                                    break;
                                }

                                // extra information...
                                try
                                {
                                    // v1.4.14 had to add this for NAN handling 
                                    _ = double.TryParse(node1.SelectSingleNode("descendant::field[@name='laser-prr']").Attributes["data"].Value, CultureInfo.InvariantCulture, out var prrv);
                                    if (double.IsNaN(prrv))
                                    {
                                        prrv = -1.0;
                                    }
                                    lasdataprr = prrv;
                                }
                                catch (NullReferenceException)
                                {
                                    //no tag with this name so we set to the -1.0 from above
                                    log.Warn("    no PRR was found.");
                                }

                                // field of application
                                try
                                {
                                    lasdataFoA = node1.SelectSingleNode("descendant::field[@name='field-of-application']").Attributes["data"].Value;
                                }
                                catch
                                {
                                    log.Debug("No field-of-application found, given default of KLS.");
                                }

                                try
                                { // get node reference of lasdevice and proj
                                    var lasdataOriginalScannerRef1 = node1.SelectSingleNode("descendant::link[@kind='lasdevice']").Attributes["node"].Value;
                                    var lasdataOscannerRef = lasdataOriginalScannerRef1.Substring(lasdataOriginalScannerRef1.Length - 2, 1);
                                    lasdataScanReference = int.Parse(lasdataOscannerRef, CultureInfo.InvariantCulture);

                                    var lasdataOriginalProject = lasdataOriginalScannerRef1.Substring(3, 1);
                                    lasdataProjectReference = int.Parse(lasdataOriginalProject, CultureInfo.InvariantCulture);

                                    lasdataOriginalTrajRef = node1.SelectSingleNode("descendant::link[@name= 'pof-file-original']").Attributes["node"].Value;
                                    var lasdataOtrajref = lasdataOriginalTrajRef.Substring(lasdataOriginalTrajRef.Length - 2, 1);

                                    lasdataTrajReference = int.Parse(lasdataOtrajref, CultureInfo.InvariantCulture);


                                    log.Debug($"    REFERENCING: scanner[{lasdataOscannerRef}], project[{lasdataOriginalProject}], trajectory[{lasdataOtrajref}]");
                                    if (!TrajNumbersReferencedList.Contains(lasdataTrajReference))
                                    {
                                        TrajNumbersReferencedList.Add(lasdataTrajReference);
                                    }
                                }
                                catch (NullReferenceException)
                                {
                                    log.Warn("    No node reference/references found.");
                                }

                                // rdb specific traj start and stop times
                                try
                                {
                                    lasdataStartTime = node1.SelectSingleNode("descendant::object[@kind='pof-file']").SelectSingleNode("descendant::field[@name='time-start']").Attributes["data"].Value;
                                    lasdataEndTime = node1.SelectSingleNode("descendant::object[@kind='pof-file']").SelectSingleNode("descendant::field[@name='time-end']").Attributes["data"].Value;

                                }
                                catch (NullReferenceException)
                                {
                                    log.Warn("    NO START OR STOP TIMES AVAILABLE IN RPP.");
                                }

                                // A missing speed also skips the altitude, because both share this
                                // try.
                                try
                                {
                                    string lasdataStartGSpeedt = node1.SelectSingleNode("descendant::field[@name='ground-speed-start']").Attributes["data"].Value;
                                    var lasdataEndGSpeedt = node1.SelectSingleNode("descendant::field[@name='ground-speed-end']").Attributes["data"].Value;
                                    lasDataStartGSpeed = Math.Abs(double.Parse(lasdataStartGSpeedt, CultureInfo.InvariantCulture));
                                    lasDataStopGSpeed = Math.Abs(double.Parse(lasdataEndGSpeedt, CultureInfo.InvariantCulture));
                                    lasDataAveGSpeed = Math.Round((lasDataStartGSpeed + lasDataStopGSpeed) / 2.0, 2);
                                    log.Info($"    SPEED: start: {lasdataStartGSpeedt}, stop: {lasdataEndGSpeedt}, average: {lasDataAveGSpeed}");
                                    string lasdataStartAltt = node1.SelectSingleNode("descendant::field[@name='altitude-start']").Attributes["data"].Value;
                                    var lasdataStartAlt = double.Parse(lasdataStartAltt, CultureInfo.InvariantCulture);
                                    var lasdataEndAltt = node1.SelectSingleNode("descendant::field[@name='altitude-end']").Attributes["data"].Value;
                                    var lasdataEndAlt = double.Parse(lasdataEndAltt, CultureInfo.InvariantCulture);
                                    lasDataAveAltitude = Math.Round((lasdataStartAlt + lasdataEndAlt) / 2.0, 4);
                                    log.Info($"    ALITITUDE: start: {lasdataStartAltt} stop: {lasdataEndAltt}, average: {lasDataAveAltitude}");
                                }
                                catch (NullReferenceException)
                                {
                                    log.Warn("    NO SPEED NOR ALTITUDE CAPTURED FOR SCAN.");
                                }

                                lock (_lockItemCollection)
                                {
                                    // Deduplicated by rdb name in pof mode.
                                    if (!ListOfScanRecords.Any(x => x.RDBName == rdsName))
                                    {
                                        ListOfScanRecords.Add(new rppScanRecord
                                        {
                                            LASDataName = lasdataName,
                                            RecordName = recordname,
                                            RDBName = rdsName,
                                            RDBFullPath = rdsCurrpath + rdsName + rdsext,
                                            RDBPofxIndiPath = lasdataPofCurrpath,
                                            IsSelected = false,
                                            ScanDataName = lasdataName,
                                            OriginalTrajRef = lasdataOriginalTrajRef,
                                            TrajectoryReference = lasdataTrajReference,
                                            PRR = lasdataprr,
                                            FieldOfApplication = lasdataFoA,
                                            ScannerReference = lasdataScanReference,
                                            ProjectReference = lasdataProjectReference,
                                            TrajStartTime = lasdataStartTime,
                                            TrajStopTime = lasdataEndTime,
                                            // Get duration in seconds
                                            ScanDuration = RppLibrary.CaptureDuration(lasdataStartTime, lasdataEndTime),
                                            AltAve = lasDataAveAltitude,
                                            StartGSpeed = lasDataStartGSpeed,
                                            StopGSpeed = lasDataStopGSpeed,
                                            AveGSpeed = lasDataAveGSpeed,
                                            NumTiePoints = countTies
                                        });
                                    }
                                }
                            } // lasdata
                        }
                    } // each record --lasdata loop
                    // Set only after every record finished without an unhandled exception.
                    _passedTest = true;
                    stopWatch3.Stop();
                    TimeSpan ts3 = stopWatch3.Elapsed;
                    log.Debug("number of TIE points: " + TotalTiePointCount);
                    log.Debug("number of waveforms: " + WaveformCount);
                    log.Debug("TIMESPAN Scan Data Populate lists time (ms): " + ts3.TotalMilliseconds);
                }
                catch (IOException)
                {
                    log.Error("Network issue caught during Populate");
                    MessageBox.Show("The network path was not found. Please check your connection.");
                    throw;
                }
                catch (Exception e)
                {
                    log.Error("Scan Data Populate issue: " + e.Message);
                    log.Error("StackTrace: " + e.StackTrace);
                    _populateProblem += "\n    • There was a problem reading the scan data. ";
                    AddToBatchErrorList("Validate", MainRppItemPath, "Error with reading the scan data.", e.Message, "detail");
                    _errorflag++;
                }
            });
        }
        #endregion

        /// <summary>
        /// Empties every collection and counter that the readers fill, switches the active import
        /// view to require a project and disable running, and then clears the problem text and all
        /// four flags. It does not reset _passedTest, ProjectType, FolderName05 or the pofx flags;
        /// the readers reset the latter themselves. Errors are logged and swallowed, so a null view
        /// model for the current mode throws at the switch and leaves the problem text and flags
        /// uncleared.
        /// </summary>
        internal static void ClearLists()
        {
            try
            {
                log.Debug("..Clear Lists..");

                ListOfScanRecords.Clear();
                ListOfCamRecords.Clear();
                ListOfProjectInfo.Clear();
                ListOfIMUDescriptions.Clear();
                ListOfSensorDescriptions.Clear();
                ListOfCamDescriptions.Clear();
                ListOfTrajectories.Clear();
                TrajNumbersReferencedList.Clear();
                TrajNumbersReferencedDict.Clear();
                ReferencedTrajPaths.Clear();
                NotAvailableTrajName.Clear();
                Recordsdict.Clear();
                refRxpOriginalintli.Clear(); //for removed records that start with "rxp"

                _recordsToRemove.Clear(); //for removed records that start with "rxp"


                _fullPofxTrajCount = 0;
                _fullPofTrajCount = 0;
                _cutflag = 0;
                RawCount = 0;
                RDBCount = 0;
                WaveformCount = 0;
                RecordCount = 0;
                TotalTiePointCount = 0;
                ImageryAvailable.Clear();
                SelectedTrajList.Clear();

                HasCameraData = false;
                HasWaveformData = false; //we need to make false for the reports
                WaveformAnalyzed = false;

                // The view model is chosen by ImportMode; an unknown mode skips this step and
                // still clears the flags below.
                switch (ImportMode)
                {
                    case "Single":
                        ImportDockpane.RppIsRequired = true;
                        ImportDockpane.IsRunValid = false;
                        break;

                    case "Batch":
                        ImportBatchSubPanelDockpane.RppIsRequired = true;
                        ImportBatchSubPanelDockpane.IsRunValid = false;
                        break;

                    case "DMtab":
                        DMProWindow.RppIsRequired = true;
                        DMProWindow.IsRunValid = false;
                        break;
                }

                _populateProblem = "";
                _errorflag = 0;
                _warningflag = 0;
                _supportflag = 0; //for unaccounted for WELNENEX issues
            }
            catch (Exception e)

            {
                log.Error("error caught while clearing lists...?: " + e);
            }
            log.Debug("____________________Clear Lists Done____________________");
        }

        /// <summary>
        /// Entry point for reading a project. It derives FolderName05, returns early if
        /// _populateProblem already holds text, then awaits the five readers of the version family
        /// in dependent order: scan before project, because the project record copies the scan
        /// counters, and project before trajectory, because trajectory logging indexes
        /// ListOfProjectInfo. It then fills ImageryAvailable, requires a referenced trajectory,
        /// stores the map unit name and applies the per-mode decision. Being async void, it gives
        /// callers nothing to await; ClearLists must run first.
        /// </summary>
        internal async static void PopulateLists()
        {
            log.Info("..~~POPULATE LISTS~~..");

            Stopwatch stopWatch0 = new Stopwatch();
            stopWatch0.Start();

            log.Debug("CURRENT FOLDER DIRECTORY:: " + CurrentFolderDirectory);
            try
            {
                // TestForFolder's second item becomes the folder name that the trajectory readers
                // pass to SearchForFile and Regex.Split; the first item is not checked here.
                FolderName05 = UtilitiesLibrary.TestForFolder(CurrentFolderDirectory).Item2;

                // Problem text left over from before this call rejects the project at once: the
                // error count rises, Single mode shows the text, and in Single or Batch mode the
                // view model's project path is cleared. DMtab only raises the count.
                if (!string.IsNullOrEmpty(_populateProblem))
                {
                    switch (ImportMode)
                    {
                        case "Single":
                            _errorflag += 1;
                            ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show(_populateProblem + "\n\rPlease choose a valid Welnenex project.", "Welnenex project is invalid", MessageBoxButton.OK, MessageBoxImage.Error);
                            break;
                        case "Batch":
                            _errorflag += 1;
                            break;
                        case "DMtab":
                            _errorflag += 1;
                            break;
                    }

                    switch (ImportMode)
                    {
                        case "Single":
                            ImportDockpane.RppItemPath = null;
                            break; // end of (if pop has issue)
                        case "Batch":
                            ImportBatchSubPanelDockpane.RppItemPath = null;
                            break;
                    }
                    return;
                }
                else // --- start 1st ELSE ---
                {
                    // The second dot-separated part of GetRppVersions' result is read as the minor
                    // number: 1.4 selects the older readers and 1.5 the newer. An empty or
                    // one-part version throws here and lands in the catch below.
                    try
                    {
                        //v1.5
                        if (int.Parse(GetRppVersions(MainRppItemPath).Split('.')[1]) < 5)
                        {
                            log.Info("...v1.4.*");
                            await PopulateCameraData4(MainRppItemPath);
                            await PopulateSystemDescription4(MainRppItemPath);
                            await PopulateScanData4(MainRppItemPath);
                            await PopulateProjectInfo4(MainRppItemPath);
                            await PopulateTrajectoryInfo4(MainRppItemPath);
                        }
                        else
                        {
                            log.Info("...v1.5.*");
                            await PopulateCameraData5(MainRppItemPath);
                            await PopulateSystemDescription5(MainRppItemPath);
                            await PopulateScanData5(MainRppItemPath);
                            await PopulateProjectInfo5(MainRppItemPath);
                            await PopulateTrajectoryInfo5(MainRppItemPath);
                        }

                        log.Info($"RESULTS: raw files: {RawCount}, rdb files: {RDBCount}, Records: {RecordCount}, has sdcx (waveform analysis): {WaveformAnalyzed}, sdxc count: {WaveformCount}");

                        //CHECK IF IMAGERY
                        if (HasCameraData)
                        {
                            log.Info("Imagery was found in the rpp...now we identify what imagery are present in the folders");
                            // FindImageryFiles must return both the raw and imageFiles keys, or
                            // the log lines below throw KeyNotFoundException into the catch.
                            ImageryAvailable = RppLibrary.FindImageryFiles(CurrentFolderDirectory);
                            log.Debug("     raw: " + ImageryAvailable["raw"]);
                            log.Debug("     imageFiles: " + ImageryAvailable["imageFiles"]);
                        }
                        else
                        {
                            log.Info("No imagery found.");
                            // Add throws if the keys already exist, which ClearLists prevents by
                            // clearing the dictionary before the read.
                            ImageryAvailable.Add("raw", 0.0);
                            ImageryAvailable.Add("imageFiles", 0.0);
                        }

                        log.Debug($"Number of referenced trajectories in the scan records: {TrajNumbersReferencedList.Count()}");
                        // No lasdata is linked to a full trajectory, so the project is rejected as
                        // an error.
                        if (TrajNumbersReferencedList.Count() == 0)
                        {
                            log.Error("There are no referneced trajectories for the scan records. The import will not work.");
                            _errorflag++;
                            _populateProblem += "\n    • None of the records reference a main trajectory.";
                        }

                        // The unit name comes from Pro's default linear map unit and is stored in
                        // _currentUnits whatever the mode.
                        string unitCheck = ((DisplayUnit)DisplayUnitEnvironment.GetEnvironment.DefaultMapLinearUnit).DisplayName.ToString();
                        log.Debug("default Pro project UNITS:: " + unitCheck);
                        _currentUnits = unitCheck; //build in a setting to choose a different units later on

                        stopWatch0.Stop();
                        TimeSpan ts0 = stopWatch0.Elapsed;
                        log.Info("Populate lists time (ms): " + ts0.TotalMilliseconds);

                        switch (ImportMode)
                        {
                            case "Single":
                                string proceed = "Y";
                                // Accepted only with no errors, at least one scan record and a
                                // scan read that finished. Warnings ask the user first; answering
                                // No clears the project path instead of enabling the run.
                                if (_errorflag == 0 && ListOfScanRecords.Count != 0 && _passedTest)
                                {
                                    if (_warningflag != 0)
                                    {
                                        log.Warn("WARNING flagged because: " + _populateProblem);
                                        log.Warn("Number of records flagged to be removed: " + _recordsToRemove.Count().ToString());
                                        switch (ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show(_populateProblem + $"\n\rWould you like to continue regardless?", "WARNING", MessageBoxButton.YesNo, MessageBoxImage.Warning))
                                        {
                                            case MessageBoxResult.Yes:
                                                proceed = "Y";
                                                break;
                                            case MessageBoxResult.No:
                                                proceed = "N";
                                                break;
                                        }
                                    }

                                    if (proceed == "Y")
                                    {
                                        ImportDockpane.RppIsRequired = false;
                                        ImportDockpane.IsRunValid = true;
                                        _currentUnits = unitCheck; //build in a setting to choose a different units later on
                                    }
                                    else
                                    {                                        
                                        log.Info($"{_warningflag} warnings during scan data population were encountered. " + _populateProblem);
                                        log.Info("The user chose to CANCEL the Import.");
                                        ImportDockpane.RppItemPath = null;
                                    }
                                }
                                else
                                {
                                    // With no support problem the message is a generic invalid
                                    // project; otherwise it directs the user to support. Both
                                    // clear the project path.
                                    if (_supportflag == 0)
                                    {
                                        ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show(_populateProblem + "\n\rPlease choose a valid Welnenex project.", "Welnenex project is invalid", MessageBoxButton.OK, MessageBoxImage.Error);
                                        log.Error("The chosen project is not valid because: " + _populateProblem);
                                        log.Error($"{_errorflag} errors were flagged.");
                                        ImportDockpane.RppItemPath = null;
                                    }
                                    else
                                    {
                                        ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show(_populateProblem + "\nPlease contact RiMAP support.", "Welnenex project is invalid", MessageBoxButton.OK, MessageBoxImage.Error);
                                        log.Error("A support flag was raised: " + _populateProblem);
                                        log.Error($"{_supportflag} support issues were flagged. {_errorflag} errors were flagged.");
                                        ImportDockpane.RppItemPath = null;
                                    }
                                }

                                log.Debug($"Number of items recorded in rppScanRecordsList: {ListOfScanRecords.Count()}");
                                break;//END of single
                            case "Batch":
                                // Batch mode clears the sub panel's project path in both outcomes.
                                // Accepted projects are only logged; rejected ones get one more
                                // error count, or, for a support problem, a batch error entry
                                // carrying the problem text.
                                if (_errorflag == 0 && ListOfScanRecords.Count != 0 && _passedTest)
                                {
                                    if (_warningflag != 0)
                                    {
                                        log.Warn("WARNING flagged because: " + _populateProblem);
                                        log.Warn("Number of records flagged to be removed: " + _recordsToRemove.Count().ToString());
                                    }
                                    log.Info(_warningflag + " warnings during scan data population were encountered. " + _populateProblem);
                                    ImportBatchSubPanelDockpane.RppItemPath = null;
                                }
                                else
                                {
                                    if (_supportflag == 0)
                                    {
                                        log.Error("The chosen project is not valid because: " + _populateProblem);
                                        _errorflag++;
                                        log.Error($"{_errorflag} errors were flagged.");
                                    }
                                    else
                                    {
                                        log.Error("A support flag was raised: " + _populateProblem);
                                        AddToBatchErrorList("Validate", MainRppItemPath, _populateProblem + "\n    Please contact Welnenex Customer Support about this project.", _populateProblem, "detail");
                                        log.Error($"{_supportflag} support issues were flagged. {_errorflag} errors were flagged.");
                                    }
                                    ImportBatchSubPanelDockpane.RppItemPath = null;
                                }
                                log.Debug($"Number of items recorded in rppScanRecordsList: {ListOfScanRecords.Count()}");
                                break;//END of batch
                            case "DMtab":
                                // DMtab changes no view model here; the outcome is left in the
                                // counters and lists.
                                if (_errorflag == 0 && ListOfScanRecords.Count != 0 && _passedTest)
                                {
                                    if (_warningflag != 0)
                                    {
                                        log.Warn("WARNING flagged because: " + _populateProblem);
                                        log.Warn("Number of records flagged to be removed: " + _recordsToRemove.Count().ToString());
                                    }
                                    log.Info($"{_warningflag} warnings during scan data population were encountered. " + _populateProblem);
                                }
                                else
                                {
                                    if (_supportflag == 0)
                                    {
                                        log.Error("The chosen project is not valid because: " + _populateProblem);
                                        _errorflag++;
                                        log.Error($"{_errorflag} errors were flagged.");
                                    }
                                    else
                                    {
                                        log.Error("A support flag was raised: " + _populateProblem);
                                        log.Error($"{_supportflag} support issues were flagged. {_errorflag} errors were flagged.");
                                    }
                                }
                                log.Debug($"Number of items recorded in rppScanRecordsList: {ListOfScanRecords.Count()}");
                                break;//END of DMtab
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the readers or the checks above ends here. In Single
                        // mode the user sees the collected problem text and the project path is
                        // cleared. The exception is then rethrown to the outer handlers, where an
                        // IOException shows a connection message and is rethrown again, while any
                        // other exception is only logged.
                        log.Error("ERROR caught in PopulateList: " + ex);
                        if (ImportMode == "Single")
                        {
                            ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show(_populateProblem + "\n\rPlease choose a valid Welnenex project.", "Welnenex project is invalid", MessageBoxButton.OK, MessageBoxImage.Error);
                            log.Error("The chosen project is not valid because: " + _populateProblem);
                            log.Error($"{_errorflag} errors were flagged.");
                            ImportDockpane.RppItemPath = null;
                        }
                        throw;
                    }

                }
                log.Info("__~~POPULATE LISTS DONE~~__");
            }
            catch (IOException)
            {
                log.Error("BIG Network issue caught during Populate lists");
                MessageBox.Show("The network path was not found. Please check your connection.");
                throw;
            }
            catch (Exception e)
            {
                log.Error("BIG issue caught during Populate lists: " + e);
            }
        }

        #region Module initialization

        /// <summary>
        /// Subscribes to project open and close events and to portal sign-on and active-portal
        /// changes, and creates the shared HttpClient. The portal handlers store the new portal URL
        /// in the in-memory Settings without calling Save, so it reaches disk with the next Save
        /// made by any write-through setter.
        /// </summary>
        protected override bool Initialize()
        {
            log.Info("..Initialize Module1..");
            ProjectOpenedEvent.Subscribe(OnProjectOpened);
            ProjectClosingEvent.Subscribe(OnProjectClosing);
            PortalSignOnChangedEvent.Subscribe(args =>
            {
                log.Debug("....Initialize -> portal sign on changed....");
                Settings.Default.RiMAP_Portal_Url = args.Portal.PortalUri.ToString();
                return;
            });
            ActivePortalChangedEvent.Subscribe(args =>
            {
                log.Debug("....Initialize -> active portal changed....");
                Settings.Default.RiMAP_Portal_Url = args.ActivePortal.PortalUri.ToString();
                return;
            });

            _httpClient = new HttpClient();

            return base.Initialize();
        }

        /// <summary>
        /// Called by Framework when ArcGIS Pro is closing
        /// </summary>
        protected override void Uninitialize()
        {
            // Drops the HttpClient reference and detaches the project open and close handlers
            // subscribed in Initialize.
            log.Info("..Uninitialize Module1..");

            _httpClient = null;

            ProjectOpenedEvent.Unsubscribe(OnProjectOpened);
            ProjectClosingEvent.Unsubscribe(OnProjectClosing);
        }

        #endregion Module initialization

        #region public methods
        /// <summary>
        /// Makes sure project editing is on, but the return value reports the state before the
        /// call: true when editing was already enabled, false when this call had to enable it. A
        /// false result therefore does not mean editing is still off.
        /// </summary>
        internal static async Task<bool> CheckEditingEnabled()
        {
            log.Info(".Checking Editing Enabled....");
            bool isEnabled = false;
            if (Project.Current.IsEditingEnabled == false)
            {
                log.Info("EDITING IS NOT ENABLED! we must now enable it...");
                await Project.Current.SetIsEditingEnabledAsync(true);
            }
            else
            {
                log.Info("EDITING IS ENABLED!");
                isEnabled = true;
            }

            return isEnabled;
        }




        /// <summary>
        /// Gathers the framework's details for the add-in with the matching name into one text
        /// block and shows its folder and then the details in two message boxes. The loop stops at
        /// the first null entry, and with several matches the folder shown is the last one's.
        /// </summary>
        public void showAddInInfo()
        { // used to compare to the config version...
            string directoryPath = string.Empty;
            List<ArcGIS.Desktop.Framework.AddInInfo> addinList = FrameworkApplication.GetAddInInfos();
            StringBuilder sb = new StringBuilder();

            foreach (ArcGIS.Desktop.Framework.AddInInfo addinInfo in addinList)
            {
                if (addinInfo == null)
                    break;

                if (addinInfo.Name == "RiMAP")
                {
                    sb.AppendLine($"Addin: {addinInfo.Name}");
                    sb.AppendLine($"Description {addinInfo.Description}");
                    sb.AppendLine($"ImagePath {addinInfo.ImagePath}");
                    sb.AppendLine($"Author {addinInfo.Author}");
                    sb.AppendLine($"Company {addinInfo.Company}");
                    sb.AppendLine($"Date {addinInfo.Date}");
                    sb.AppendLine($"Version {addinInfo.Version}");
                    sb.AppendLine($"FullPath {addinInfo.FullPath}");
                    sb.AppendLine($"DigitalSignature {addinInfo.DigitalSignature}");
                    sb.AppendLine($"IsCompatible {addinInfo.IsCompatible}");
                    sb.AppendLine($"IsDeleted {addinInfo.IsDeleted}");
                    sb.AppendLine($"TargetVersion {addinInfo.TargetVersion}");
                    sb.AppendLine($"ErrorMsg {addinInfo.ErrorMsg}");
                    sb.AppendLine($"ID {addinInfo.ID}");
                    sb.AppendLine("");
                    directoryPath = addinInfo.FullPath;
                }
            }

            ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show(Path.GetDirectoryName(directoryPath));
            ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show(sb.ToString(), "Addin Infos ");

        }

        /// <summary>
        /// Shows a standard open-file dialog with the given title, filter and default extension;
        /// ShowDialog returns a nullable bool, so both cancelling and closing the dialog return
        /// null.
        /// </summary>
        internal static string OpenBrowseDialog(string title, string filter, string defaultExt)
        {
            log.Info("Browse Dialog Opened");
            var objDialog = new Microsoft.Win32.OpenFileDialog()
            {
                Title = title,
                DefaultExt = defaultExt,
                Filter = filter
            };
            var blnResult = objDialog.ShowDialog();

            return blnResult == true ? objDialog.FileName : null; //sets my found variable to pass back to the toolbox...
        }

        #endregion public methods


        #region RiMAP Add In Creation and Configuration

        public static string newWorkspacePath
        {
            get { return _newwspPath; }
            set { _newwspPath = value; }
        }
        private static string _newwspPath = string.Empty;

        /// <summary>
        /// Lets the user pick a folder and passes it to WorkspaceManagementVM.FixWorkspacePath;
        /// cancelling returns without changing newWorkspacePath or calling the view model.
        /// </summary>
        internal static void BrowseToFixedPath(object param)
        {
            FolderPicker folderPicker = new FolderPicker()
            {
                Title = "Select the RiMAP Workspace folder"
            };

            var result = folderPicker.ShowDialog(null);
            if (result == true)
            {
                newWorkspacePath = folderPicker.ResultPath;
            }
            else
            {
                return;
            }
            WorkspaceManagementVM.FixWorkspacePath(newWorkspacePath);
        }

        /// <summary>
        /// CodeBase is a file URI; LocalPath turns it into a file system path and
        /// UnescapeDataString decodes remaining escapes, so an assembly in a folder with spaces
        /// yields that folder with real spaces. The result is the folder holding the executing
        /// assembly.
        /// </summary>
        public static string AddinAssemblyLocation()
        {
            string AssemblyFile =
                Uri.UnescapeDataString(
                    new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);

            return Path.GetDirectoryName(AssemblyFile);
        }


        /// <summary>
        /// Hides the import, content, batch and batch wizard panes by their IDs before the add-in
        /// unloads; panes that aren't found are skipped, and the method then allows the unload.
        /// </summary>
        protected override bool CanUnload()
        {
            // hide the dockpanes before unloading
            var importDockpane = FrameworkApplication.DockPaneManager.Find("RiMAP_UI_SingleImport_RiMAP_ImportDockpane");
            if (importDockpane != null)
                importDockpane.IsVisible = false;

            var workspaceDockpane = FrameworkApplication.DockPaneManager.Find("RiMAP_ContentDockpane");
            if (workspaceDockpane != null)
                workspaceDockpane.IsVisible = false;

            var batchDockpane = FrameworkApplication.DockPaneManager.Find("RiMAP_BatchDockpane");
            if (batchDockpane != null)
                batchDockpane.IsVisible = false;

            var batchWizDockpane = FrameworkApplication.DockPaneManager.Find("RiMAP_UI_BatchGUI_BatchWizardDockpane");
            if (batchWizDockpane != null)
                batchWizDockpane.IsVisible = false;

            return true;
        }

        /// <summary>
        /// Write-through: each assignment saves Settings, including the null assigned when the
        /// add-in is incompatible.
        /// </summary>
        public static string RiMAPAddInDirectory
        {
            get { return _rimapAddInDirectory; }
            set
            {
                _rimapAddInDirectory = value;
                Settings.Default.RiMAP_AddInDirectory = value;
                Settings.Default.Save();
            }
        }
        private static string _rimapAddInDirectory;

        /// <summary>
        /// Write-through like RiMAPAddInDirectory; SetupConfigFilePath assigns it on each project
        /// open.
        /// </summary>
        public static string ConfigFilePath
        {
            get { return _configFilePath; }
            set
            {
                _configFilePath = value;
                Settings.Default.RiMAP_ConfigFilePath = value;
                Settings.Default.Save();
            }
        }
        private static string _configFilePath;

        /// <summary>
        /// Project-scoped settings held in memory: OnReadSettingsAsync fills them from the project,
        /// OnSaveCommitWorkspace updates the saved-workspace entry, and OnWriteSettingsAsync writes
        /// every entry back when the project is saved.
        /// </summary>
        internal static Dictionary<string, string> RiMAPModuleSettings { get { return _rimapModuleSettings; } set { _rimapModuleSettings = value; } }
        private static Dictionary<string, string> _rimapModuleSettings = new Dictionary<string, string>();
        /// <summary>
        /// True once OnReadSettingsAsync has run for the current project, even if the project had
        /// no settings; OnProjectClosing sets it back to false. OnProjectOpened uses it to decide
        /// whether a saved workspace can be looked up.
        /// </summary>
        private bool hasSettings;
        /// <summary>
        /// IsDirty compares the current workspace folder against this value.
        /// </summary>
        private static string _originalModSetting = "";

        // From https://github.com/Esri/arcgis-pro-sdk-community-samples/blob/master/Framework/ModuleSettings/ModuleSettingsExampleModule.cs
        private static bool IsDirty()
        {
            // Dirty when the current workspace folder differs from _originalModSetting; a null
            // folder also counts as different.
            if (_originalModSetting != WorkspaceFolder)
            {
                return true;
            }

            return false;
        }

        // From https://github.com/Esri/arcgis-pro-sdk-community-samples/blob/master/Framework/ModuleSettings/ModuleSettingsExampleModule.cs
        protected static void OnSaveCommitWorkspace()
        {
            // When dirty, the current workspace folder is stored under the saved-workspace key and
            // the project is marked dirty, so Pro prompts to save and the value reaches the
            // project through OnWriteSettingsAsync.
            if (IsDirty())
            {
                // set new values
                if (RiMAPModuleSettings.ContainsKey("RiMAPSavedWorkspace"))
                {
                    RiMAPModuleSettings["RiMAPSavedWorkspace"] = WorkspaceFolder;
                }
                else
                {
                    RiMAPModuleSettings.Add("RiMAPSavedWorkspace", WorkspaceFolder);
                }

                // mark the project as dirty (prompts user to save)
                Project.Current.SetDirty(true);

                return;
            }
            return;
        }

        // From https://github.com/Esri/arcgis-pro-sdk-community-samples/blob/master/Framework/ModuleSettings/ModuleSettingsExampleModule.cs
        protected override Task OnReadSettingsAsync(ModuleSettingsReader settings)
        {
            // Clears the in-memory settings before reading, so values from a previously open
            // project don't carry over; hasSettings is set even when settings is null or holds no
            // known key.
            hasSettings = true;
            _rimapModuleSettings.Clear();
            // Called when project is open to allow module to load project specific settings.
            if (settings == null)
                return Task.FromResult(0);

            var arrstrKeys = new string[] { "RiMAPSavedWorkspace" }; // add any additional setting names in this array

            foreach (var strKey in arrstrKeys)
            {
                // A key absent from the project returns null and is skipped, leaving the
                // dictionary without it.
                var objValue = settings.Get(strKey);
                if (objValue != null)
                {
                    if (_rimapModuleSettings.ContainsKey(strKey))
                    {
                        _rimapModuleSettings[strKey] = objValue.ToString();
                    }
                    else
                    {
                        _rimapModuleSettings.Add(strKey, objValue.ToString());
                        log.Debug("Module settings found: " + _rimapModuleSettings["RiMAPSavedWorkspace"]);
                    }
                }
            }
            return Task.FromResult(0);
        }

        // From https://github.com/Esri/arcgis-pro-sdk-community-samples/blob/master/Framework/ModuleSettings/ModuleSettingsExampleModule.cs
        protected override Task OnWriteSettingsAsync(ModuleSettingsWriter settings)
        {
            // Writes each key held in memory, so whatever the dictionary contains at save time is
            // what the project stores.
            foreach (var strKey in _rimapModuleSettings.Keys)
            {
                settings.Add(strKey, _rimapModuleSettings[strKey]);
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Sets the ribbon state for the opened project. A null add-in directory activates the
        /// issue state. Otherwise, without project settings: the select state when a workspace is
        /// configured, else preconfigure. With settings: preconfigure when not configured, the full
        /// configured state when HandelSavedSettings applies the saved workspace, else select.
        /// Exceptions are only logged, leaving whatever states were set before the failure.
        /// </summary>
        private void OnProjectOpened(ProjectEventArgs args)
        {
            try
            {
                UtilitiesLibrary.ConfigureLogging("Project Start up");
                // GetRiMAPAddInConfig also sets WorkspaceConfigured from the config file and
                // Settings, which the branches below read; its empty-string result for an unlisted
                // add-in still passes this null check.
                RiMAPAddInDirectory = GetRiMAPAddInConfig();

                if (RiMAPAddInDirectory != null)
                {
                    // Cleared first so a compatible add-in leaves the issue state an earlier
                    // project may have set.
                    FrameworkApplication.State.Deactivate("issueconfigure_state");
                    if (!hasSettings)
                    {
                        log.Info("No stored RiMAP Workspace found in project settings");
                        _rimapModuleSettings.Clear();
                        if (WorkspaceConfigured)
                        {
                            FrameworkApplication.State.Activate("select_state");
                            FrameworkApplication.State.Deactivate("configured_state");
                            FrameworkApplication.State.Deactivate("preconfigure_state");
                        }
                        else
                        {
                            log.Debug("No workspace config was found. Debug setting: " + Settings.Default.RiMAP_SelectedWorkspace_Path);
                            FrameworkApplication.State.Activate("preconfigure_state");
                            FrameworkApplication.State.Deactivate("configured_state");
                            FrameworkApplication.State.Deactivate("select_state");
                        }
                    }
                    else
                    {
                        log.Info("Found a stored RiMAP Workspace in the project settings");

                        if (!WorkspaceConfigured)
                        {
                            log.Debug("No workspace config was found. Debug setting: " + Settings.Default.RiMAP_SelectedWorkspace_Path);
                            FrameworkApplication.State.Activate("preconfigure_state");
                            FrameworkApplication.State.Deactivate("configured_state");
                            FrameworkApplication.State.Deactivate("select_state");
                        }

                        else if (HandelSavedSettings())
                        {
                            // this will happen if the recent project version has an accesible configured project

                            log.Debug("Module settings found: " + _rimapModuleSettings["RiMAPSavedWorkspace"]);
                            FrameworkApplication.State.Deactivate("select_state");
                            FrameworkApplication.State.Deactivate("preconfigure_state");
                            FrameworkApplication.State.Activate("configured_state");
                            FrameworkApplication.State.Activate("active_state_import");
                            FrameworkApplication.State.Activate("active_state_dm");

                            // Order matters: ParseWorkspace sets the database flags and the
                            // add-geodatabase state before SetMainModuleVariables loads the
                            // database into the ribbon. SetMainModuleVariables is not awaited, so
                            // the map removal below starts once it reaches its first await.
                            ParseWorkspace(Settings.Default.RiMAP_SelectedWorkspace_Path);
                            CheckandSelectPortal(Settings.Default.RiMAP_Portal_Url);

                            SetMainModuleVariables();
                            //changed so that the panes default to overview
                            ProLibrary.RemovePreviousWorkspaceMap();

                        }
                        else
                        {
                            // the saved wsp in the settings is not available in the addin configuration
                            Log.Info("Setting workspace was not accessible in RiMAP config - set RiMAP state to Select a wsp");
                            // The saved workspace is not usable, so the user is sent to pick one;
                            // WspNotFound has been raised by HandelSavedSettings when a saved
                            // setting existed.
                            FrameworkApplication.State.Activate("select_state");
                            FrameworkApplication.State.Deactivate("configured_state");
                            FrameworkApplication.State.Deactivate("preconfigure_state");
                        }
                    }


                    // Only logs; args are not used, and the state changes above have already
                    // happened.
                    if (args == null)
                    {
                        log.Debug("OnProjectOpened arguments are null.");
                        return;
                    }
                    log.Debug("OnProjectOpened arguments not null");
                }
                else
                {
                    log.Error("AddIn is incompatible with Pro version");
                    // Reached only when GetRiMAPAddInConfig returned null, which happens for a
                    // listed but incompatible add-in.
                    FrameworkApplication.State.Activate("issueconfigure_state");
                }
            }
            catch (Exception e)
            {
                log.Error("Error caught on On Project Opened: " + e);
            }
        }

        /// <summary>
        /// When the project closes we need to dispose of all the Geodatabase variables, and remove path variables
        /// </summary>
        /// <param name="args"></param>
        private Task OnProjectClosing(ProjectClosingEventArgs args)
        {
            // A cancelled close leaves all state and handles as they are.
            if (args.Cancel) { return Task.CompletedTask; }

            // Hides the panes, marks the workspace unconfigured, disposes every geodatabase,
            // table, feature class and relationship handle that is set, and clears hasSettings so
            // the next project's settings decide afresh.
            removePanes();
            customTextLabel = null;

            // Saved through the setter, so the next project open starts unconfigured until
            // GetRiMAPAddInConfig recomputes the flag.
            WorkspaceConfigured = false;

            if (_fcOverviewLocal != null)
                _fcOverviewLocal.Dispose();

            if (_fcOverviewPortal != null)
                _fcOverviewPortal.Dispose();

            if (_fcTrajectoryLocal != null)
                _fcTrajectoryLocal.Dispose();

            if (_fcTrajectoryPortal != null)
                _fcTrajectoryPortal.Dispose();

            if (_gdbLocal != null)
                _gdbLocal.Dispose();

            if (_gdbPortal != null)
                _gdbPortal.Dispose();

            if (_gdbBase != null)
                _gdbBase.Dispose();

            if (_tblProjectLocal != null)
                _tblProjectLocal.Dispose();

            if (_tblProjectPortal != null)
                _tblProjectPortal.Dispose();

            if (_fcExtentLocal != null)
                _fcExtentLocal.Dispose();

            if (_fcExtentPortal != null)
                _fcExtentPortal.Dispose();

            if (_rcExtentProjectLocal != null)
                _rcExtentProjectLocal.Dispose();

            if (_rcOverviewProjectLocal != null)
                _rcOverviewProjectLocal.Dispose();

            if (_rcTrajectoryProjectLocal != null)
                _rcTrajectoryProjectLocal.Dispose();

            if (_rcExtentProjectPortal != null)
                _rcExtentProjectPortal.Dispose();

            if (_rcOverviewProjectPortal != null)
                _rcOverviewProjectPortal.Dispose();

            if (_rcTrajectoryProjectPortal != null)
                _rcTrajectoryProjectPortal.Dispose();


            hasSettings = false;

            return Task.CompletedTask;
        }
        #region Singleton setup variables
        /// <summary>
        /// Null until assigned; SetMainModuleVariables copes with that through null-conditional
        /// calls.
        /// </summary>
        public static WorkspaceFolderComboBox WorkspaceFolderComboBox
        {
            get { return _workspaceFolderComboBox; }
            set { _workspaceFolderComboBox = value; }
        }
        private static WorkspaceFolderComboBox _workspaceFolderComboBox;

        public static DatabaseConnectionComboBox DatabaseConnectComboBox
        {
            get { return _databaseConnectComboBox; }
            // Any assignment, null included, sets AllSet to true.
            set
            {
                _databaseConnectComboBox = value;
                AllSet = true;
            }
        }
        private static DatabaseConnectionComboBox _databaseConnectComboBox;

        public static PortalComboBox PortalChosenComboBox
        {
            get { return _portalChosenComboBox; }
            set { _portalChosenComboBox = value; }
        }
        private static PortalComboBox _portalChosenComboBox;

        public static AddGDBToProjectButton AddGDBToProject
        {
            get { return _addGDBToProject; }
            set { _addGDBToProject = value; }
        }
        private static AddGDBToProjectButton _addGDBToProject;

        public static string WorkspaceName
        {
            get { return _workspaceName; }
            set
            {
                _workspaceName = value;
                log.Info("Workspace Name chosen: " + WorkspaceName);
            }
        }
        private static string _workspaceName;

        public static string WorkspaceFolder
        {
            get { return _workspaceFolder; }
            set
            {
                _workspaceFolder = value;
                log.Info("Workspace Folder chosen: " + WorkspaceFolder);
            }

        }
        private static string _workspaceFolder;

        public static string SelectedDatabasePath
        {
            get { return _selectedDatabasePath; }
            set { _selectedDatabasePath = value; }
        }
        private static string _selectedDatabasePath;

        public static string SelectedDatabaseName
        {
            get { return _selectedDatabaseName; }
            set { _selectedDatabaseName = value; }
        }
        private static string _selectedDatabaseName;

        public static string DatabasePlatform
        {
            get { return _databasePlatform; }
            set { _databasePlatform = value; }
        }
        private static string _databasePlatform;

        /// <summary>
        /// Set by ParseWorkspace: true when the workspace folder holds no geodatabase folder or
        /// database file, and it decides whether the add-geodatabase state is on.
        /// </summary>
        public static bool FlagCreateNewGdb
        {
            get { return _flagCreateNewGdb; }
            set { _flagCreateNewGdb = value; }
        }
        private static bool _flagCreateNewGdb = false;

        /// <summary>
        /// Set to true by ParseWorkspace when a database is found, which never sets it back;
        /// ResetMapAndDB reads it to decide whether to re-check the geodatabase.
        /// </summary>
        public static bool FlagWSPDbAlreadyExists
        {
            get { return _flagWSPDbAlreadyExists; }
            set { _flagWSPDbAlreadyExists = value; }
        }
        private static bool _flagWSPDbAlreadyExists = false;

        internal static Dictionary<string, string> DBDict
        {
            get { return _dbDict; }
            set { _dbDict = value; }
        }
        private static Dictionary<string, string> _dbDict = new Dictionary<string, string>();

        internal static bool AllSet
        {
            get { return _allSet; }
            set { _allSet = value; }
        }
        private static bool _allSet = false;
        #endregion

        /// <summary>
        /// Resolves a ribbon choice through DBDict, updates the selected and geodatabase paths and
        /// saves; a name missing from DBDict throws KeyNotFoundException before anything changes.
        /// </summary>
        internal static void SetDBPathOnSelection(string dbname)
        {
            SelectedDatabasePath = DBDict[dbname];
            SelectedDatabaseName = dbname;
            GeodatabasePath = SelectedDatabasePath;
            Settings.Default.RiMAP_Geodatabase_Path = GeodatabasePath;
            Settings.Default.Save();
        }

        /// <summary>
        /// Does nothing, DBDict included, while the database combo box isn't assigned.
        /// </summary>
        internal static void ClearRibbon()
        {
            if (DatabaseConnectComboBox == null) { return; }

            DatabaseConnectComboBox.ClearItems();
            DBDict.Clear();
        }

        /// <summary>
        /// Saves the geodatabase path together with any other Settings changes still pending in
        /// memory.
        /// </summary>
        internal static void PersistSettings()
        {
            Settings.Default.RiMAP_Geodatabase_Path = GeodatabasePath;
            Settings.Default.Save();
        }

        /// <summary>
        /// <see cref="UpdateConfigureWspBtns"/> is assigned to the properties: IsValidSelect and HasValidSelection, when the value changes. <see cref="UpdateConfigureWspBtns"/> provide a value to assign to the enable of the setlect button within the dockpane <see cref="WorkspaceSelect"/>, and assign to the to visiblity of a txt in the dockpane <see cref="WorkspaceConfigView"/>.
        /// </summary>
        public static bool UpdateConfigureWspBtns
        {
            get { return _updateConfigureWspBtns; }
            // Forwards the value to whichever of the two view models exists; a null one is
            // skipped.
            set
            {
                _updateConfigureWspBtns = value;
                if (WorkspaceSelectVM != null)
                {
                    WorkspaceSelectVM.WorkspaceReadyForSaveSelectBtn = value;
                }
                if (workspaceConfigBaseVM != null)
                {
                    workspaceConfigBaseVM.WorkspaceReadyForSaveConfigBtn = value;
                }
            }
        }
        private static bool _updateConfigureWspBtns = false;

        /// <summary>
        /// <see cref="UpdateSelectBtns"/> is assigned to the properties: IsValidSelect and HasValidSelection, when the value changes. <see cref="UpdateSelectBtns"/> provide a value to assign to the enable of the setlect button within the dockpane <see cref="WorkspaceSelect"/>, and assign to the to visiblity of a txt in the dockpane <see cref="WorkspaceConfigView"/>.
        /// </summary>
        public static bool UpdateSelectBtns
        {
            get { return _updateSelectBtns; }
            // Acts only when the select view model exists, and then also needs
            // WorkspaceManagementVM. With no selected workspace the use button is disabled,
            // history is hidden and the management view shows as accessible, whatever the value;
            // otherwise the button follows the value, history shows when it is false, and the
            // management view follows it too.
            set
            {
                _updateSelectBtns = value;
                if (WorkspaceSelectVM != null)
                {
                    if (WorkspaceManagementVM.SelectedWorkspaceS == string.Empty)
                    {
                        WorkspaceSelectVM.EnableUseWspBtn = false;
                        UpdateManagementView(true);
                        WorkspaceSelectVM.HistoryActive = Visibility.Collapsed;
                    }
                    else
                    {
                        WorkspaceSelectVM.EnableUseWspBtn = value;
                        if (value == false)
                        {
                            WorkspaceSelectVM.HistoryActive = Visibility.Visible;
                        }
                        else
                        {
                            WorkspaceSelectVM.HistoryActive = Visibility.Collapsed;
                        }
                        UpdateManagementView(value);
                    }
                }
            }
        }
        private static bool _updateSelectBtns = false;

        /// <summary>
        /// false shows the icons and turns the text off; true does the reverse.
        /// </summary>
        internal static void UpdateManagementView(bool accessibleWsp)
        {
            if (accessibleWsp == false)
            {
                WorkspaceManagementVM.iconsActive = Visibility.Visible;
                WorkspaceManagementVM.textActive = false;
            }
            else
            {
                WorkspaceManagementVM.iconsActive = Visibility.Collapsed;
                WorkspaceManagementVM.textActive = true;
            }
        }

        /// <summary>
        /// Reads the RiMAP config files and accesses pro configutration to set up the RiMAP add-in. 
        /// </summary>
        /// <returns>Config path</returns>
        public string GetRiMAPAddInConfig()
        {
            // Returns null only when the add-in is listed but incompatible, an empty string when
            // it isn't listed, and its folder otherwise. For a listed add-in it refreshes the JSON
            // config and sets WorkspaceConfigured: false when the config is missing or unreadable,
            // otherwise true exactly when a selected workspace path is stored in Settings; in the
            // false case with a readable config the stored workspace and database entries are also
            // cleared. The decimal separator is only logged.
            string proFolder = string.Empty;
            string directoryPath = string.Empty;
            List<ArcGIS.Desktop.Framework.AddInInfo> addinList = FrameworkApplication.GetAddInInfos();
            StringBuilder sb = new StringBuilder();
            int ri_found = 0;

            string seperator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            log.Info("System decimal separator['.']: " + seperator);

            foreach (ArcGIS.Desktop.Framework.AddInInfo addinInfo in addinList)
            {
                // A null entry ends the scan, so add-ins listed after it are not examined.
                if (addinInfo == null)
                {
                    log.Error("No AddIn probed");
                    break;
                }
                    

                
                if (addinInfo.Name == "RiMAP")
                {
                    directoryPath = Path.GetDirectoryName(addinInfo.FullPath);
                    ri_found = 1;
                    log.Debug($" is compatible: {addinInfo.IsCompatible}");
                    // Returned at once, before the config is read, so WorkspaceConfigured keeps
                    // its previous value.
                    if (addinInfo.IsCompatible == false)
                    {
                        log.Error("RiMAP AddIn is not compatible with this version of Pro.");
                        return null;
                    }
                }
            }

            // Not listed: no config work is done and the caller receives an empty string rather
            // than null.
            if (ri_found == 0)
            {
                return directoryPath;
            }


            if (!SetupConfigFilePath()) // Checks the last workspace in config and accessiblity. 
            {
                log.Debug("No config file was found. configExists returned false");
                WorkspaceConfigured = false;
                return directoryPath;
            }
            // if we have an accessible path configured the wsp may not be configured so we must check.
            if (Settings.Default.RiMAP_SelectedWorkspace_Path != string.Empty)
            {
                // A stored workspace path alone marks the workspace configured here; whether that
                // folder still exists is judged later by HandelSavedSettings.
                log.Debug("workspace configured = true 1");
                WorkspaceConfigured = true;
            }
            else
            {
                // The cleared values are saved by the WorkspaceConfigured setter on the next line
                // but one.
                ClearWSPSettingVariables();
                log.Debug("workspace configured = false 3, workspace path is empty -> ensure config is set correctly");
                WorkspaceConfigured = false;
            }

            return directoryPath;
        }

        #endregion RiMAP Add In Creation


        /// <summary>
        /// When addin unloads we need to remove the dockpanes
        /// </summary>
        private static void removePanes()
        {
            // Hides the batch wizard and single import panes by ID; panes that aren't found are
            // skipped, and any error is logged rather than thrown, so project closing carries on.
            log.Info(".Remove Panes.");

            // This removal of panes should also happen in when the add-in unloads
            try
            {
                DockPane batchWizDockpane = FrameworkApplication.DockPaneManager.Find("RiMAP_UI_BatchGUI_BatchWizardDockpane");
                if (batchWizDockpane != null) { batchWizDockpane.IsVisible = false; batchWizDockpane.Hide(); } //the wizard

                DockPane importDockpane = FrameworkApplication.DockPaneManager.Find("RiMAP_UI_SingleImport_RiMAP_ImportDockpane");
                if (importDockpane != null) { importDockpane.IsVisible = false; importDockpane.Hide(); }  //the singleimport
            }
            catch (Exception e)
            {
                log.Error("Error in removePanes: " + e);
            }

            log.Info("_Remove Panes_ done");
        }

        /// <summary>
        /// Whenever a new Workspace (path) is selected we must update the Settings.
        /// 1) search existing workspaces for available gdb files
        /// 1.a) none found so we need to create a gdb named RiMAP.gdb (This creates the gdb and ensures that a gdb that does not exist can be saved for the create/reconfigure scenario)
        /// 1.b) add combobox for workspaces, update settings path.
        /// </summary>
        /// <param name="workspacePath"></param>
        internal static bool ParseWorkspace(string workspacePath)
        {

            // Scans only the top level of the workspace folder for the fixed-name geodatabase
            // folder and for database files by extension, and sets FlagCreateNewGdb and
            // FlagWSPDbAlreadyExists from what it finds. The finally block then turns the
            // add-geodatabase state on when FlagCreateNewGdb is false. An empty or missing folder
            // leaves both flags as they were, so that state follows the previous call's result.
            // Errors are logged.
            bool success = false;

            try
            {
                log.Debug(".Parse Workspace. " + workspacePath);

                //loop through geodatabases
                List<string> potentialGDBList = new List<string>();

                if (!String.IsNullOrEmpty(workspacePath))
                {
                    if (Directory.Exists(workspacePath))
                    {
                        // The search pattern has no wildcard, so only a subfolder with exactly
                        // that name counts.
                        foreach (var FoundGdbs in System.IO.Directory.GetDirectories(workspacePath, "RiMAP.gdb", SearchOption.TopDirectoryOnly))
                        // because I always use the same gdb name  
                        {
                            potentialGDBList.Add(FoundGdbs);
                        }

                        // Now Loop through the available database connections.
                        foreach (var FoundDBs in System.IO.Directory.GetFiles(workspacePath).Where(file => file.ToLower().EndsWith(".sde") || file.ToLower().EndsWith(".odc") || file.ToLower().EndsWith(".sqlite") || file.ToLower().EndsWith(".gpkg") || file.ToLower().EndsWith(".geodatabase")))
                        {
                            // Extensions are compared in lower case, so Data.SDE and data.sde both
                            // count; only files directly in the folder are considered.
                            potentialGDBList.Add(FoundDBs);
                        }

                        if (potentialGDBList.Count == 0)
                        {
                            log.Debug("No database files found in workspace.");
                            // No database at all: the add-geodatabase state is turned off in the
                            // finally block.
                            FlagCreateNewGdb = true;
                        }
                        else
                        {
                            FlagWSPDbAlreadyExists = true;
                            FlagCreateNewGdb = false;

                            // if we did not set this here, the wsp dialog would not contain the needed info for new users.
                            Settings.Default.RiMAP_Geodatabase_Path = Settings.Default.RiMAP_SelectedDatabase_Path;
                        }

                    }
                    else
                    {
                        // A path that doesn't exist marks the workspace unconfigured, which the
                        // setter saves to Settings.
                        log.Debug("Workspace path is null");
                        WorkspaceConfigured = false;
                    }

                }
                else
                {
                    log.Debug("Workspace path is null");
                    WorkspaceConfigured = false;
                }

                return success;
            }
            catch (Exception e)
            {
                log.Error("Error caught in Parse Workspace: " + e);
                return false;
            }
            finally
            {
                // Runs after both the return and the catch, so the add-geodatabase state is
                // updated even when the scan throws.
                if (!FlagCreateNewGdb)
                {
                    FrameworkApplication.State.Activate("active_state_addgdb");
                }
                else
                {
                    FrameworkApplication.State.Deactivate("active_state_addgdb");
                }
                log.Debug("_Parse Workspace_done");
            }
        }




        /// <summary>
        /// Meant to be used with the HEADLESS version of the add-in for QC. <para>
        /// This methods adds the gdb to the project and then opens the relevant map and FL when completed. </para>
        /// </summary>
        public async static void AddGDBandOpenMap()
        {
            // Sets TotalBatchProjects to 2 while it works and back to 0 in finally, activates the
            // contents pane, then awaits adding the geodatabase and opening the map. Any
            // exception, including a missing contents pane, is swallowed, and callers get no Task
            // through which to observe it.
            try
            {
                TotalBatchProjects = 2;
                var contentsPane = FrameworkApplication.DockPaneManager.Find("esri_core_contentsDockPane");
                contentsPane.Activate();
                await ProLibrary.AddGeodatabaseToProject();
                await ProLibrary.OpenMapAndFL("Open Existing DB");
                return;
            }
            catch
            {
                return;
            }
            finally
            {
                TotalBatchProjects = 0;
            }
        }

    }
}
