/*
 * Loads workspace entries from the JSON config file named in application settings into two bound
 * observable collections. It copies the selected workspace's fields into bindable detail
 * properties and saves a confirmed choice into the add-in settings. Setting SelectedWorkspaceS
 * drives the flow: a non-empty value runs UpdateGUIWithWorkspace, which fills the detail
 * properties and the "yes"/"no" accessibility string, and that string then sets
 * MainModule.UpdateSelectBtns. Deleting an entry and repointing a workspace folder both rewrite
 * the whole config file and then update the collections and selection. State is shared with
 * MainModule through its log, ListWspNames, ListWspDb, UpdateSelectBtns and WorkspaceManagementVM.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Windows.Data;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RiMAP.Properties;

using System.Windows;
using System.Windows.Markup;
using System.Xml.Linq;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

namespace RiMAP.UI.WorkspaceControls.WorkspaceManagement
{
    /// <summary>
    /// View model for the workspace management sub-pane; each property setter goes through
    /// SetProperty so the view is notified of changes.
    /// </summary>
    class WorkspaceManagementViewModel : WorkspaceSubPaneBaseVM
    {
        /// <summary>
        /// Static and assigned from MainModule.Log in every constructor, so it is shared across
        /// instances and stays null until the first instance is built.
        /// </summary>
        private static ILog log;

        /// <summary>
        /// Display name this sub-pane reports through the base class.
        /// </summary>
        public override string WspSubPaneDisplayName => "TestWspManage";

        private WorkspaceSubPaneBaseVM _currentSubPanelPage;
        public WorkspaceSubPaneBaseVM CurrentSubPanelPage
        {
            get => _currentSubPanelPage;
            set => SetProperty(ref _currentSubPanelPage, value, () => CurrentSubPanelPage);
        }

        private bool _historyActive;
        public bool HistoryActive
        {
            get => _historyActive;
            set => SetProperty(ref _historyActive, value, () => HistoryActive);
        }

        private bool _historyIsEnabled;
        public bool HistoryIsEnabled
        {
            get => _historyIsEnabled;
            set
            {
                SetProperty(ref _historyIsEnabled, value, () => HistoryIsEnabled);
            }
        }

        /// <summary>
        /// Single lock shared by both collections; EnableCollectionSynchronization makes binding
        /// take this same lock, and adds to ListOfWorkspaceConfigs are made while holding it.
        /// </summary>
        private readonly object _lockItemCollection = new object();
        //ObservableCollection containing all available workspace info
        private ObservableCollection<WorkspaceConfig> _workspaceConfigs = new ObservableCollection<WorkspaceConfig>();
        //ObservableCollection contraining all available workspace folders
        private ObservableCollection<string> _workspaceFolders = new ObservableCollection<string>();
        /// <summary>
        /// Folder path of the selected workspace; it is the key matched against
        /// WorkspaceConfig.WorkspaceFolder and against the "Folder" field in the config JSON.
        /// </summary>
        private string _selectedWorkspaceS = string.Empty;
        private System.Windows.Visibility _iconsActive = System.Windows.Visibility.Hidden;
        private bool _textActive = true;
        private string workspaceName = string.Empty;
        private string databaseConnectPath = string.Empty;
        private string fileGDBPath = string.Empty;
        /// <summary>
        /// Holds "yes" or "no" as produced by AccessTestFolder, or empty after ClearWspGUIList.
        /// </summary>
        private string _accessibileWspstr = string.Empty;
        private bool _canUseWsp = true;
        /// <summary>
        /// Public backing field of SelectedPortal; writing it directly skips change notification
        /// and the ShowPortalOption update done in the property setter.
        /// </summary>
        public string selectedPortal = string.Empty;
        private string _newWorkspacePath = string.Empty;

        /// <summary>
        /// Order matters: log must be set before ParseConfigFile logs, and synchronization is
        /// enabled before the collections are filled. ParseConfigFile ends by restoring the saved
        /// selection, which already populates the detail properties.
        /// </summary>
        public WorkspaceManagementViewModel()
        {
            log = MainModule.Log;
            UtilitiesLibrary.ConfigureLogging("Workspace Management Window Activated");
            // Publishes this instance so MainModule can reach the current view model.
            MainModule.WorkspaceManagementVM = this;

            // Lets the collections be changed off the UI thread while bound views read them,
            // provided writers hold _lockItemCollection.
            BindingOperations.EnableCollectionSynchronization(ListOfWorkspaceConfigs, _lockItemCollection);
            BindingOperations.EnableCollectionSynchronization(ListOfWorkspaceFolders, _lockItemCollection);
            ParseConfigFile();
            // Set after parsing so the header index starts at 0 whatever loading did.
            SelectedPanelHeaderIndex = 0;
        }


        private int _selectedPanelHeaderIndex;
        public int SelectedPanelHeaderIndex
        {
            get => _selectedPanelHeaderIndex;
            set
            {
                SetProperty(ref _selectedPanelHeaderIndex, value, () => SelectedPanelHeaderIndex);
            }
        }

        private ArcGIS.Desktop.Framework.Contracts.WizardPage _currentSubWin;
        public ArcGIS.Desktop.Framework.Contracts.WizardPage CurrentSubWin
        {
            get => _currentSubWin;
            set => SetProperty(ref _currentSubWin, value, () => CurrentSubWin);
        }

        public void CheckAccessforVis(string wsptext)
        {
        }


        /// <summary>
        /// Read-only; the view always binds to the same collection instance, which is filled by
        /// ParseConfigFile and FixWorkspacePath.
        /// </summary>
        public ObservableCollection<WorkspaceConfig> ListOfWorkspaceConfigs => _workspaceConfigs;

        //stores/holds each workspace's config info
        public WorkspaceConfig Workspace
        {
            get => _workspace;
            set
            {
                SetProperty(ref _workspace, value, () => Workspace);
            }
        }
        private WorkspaceConfig _workspace;

        /// <summary>
        /// Folder paths in the order they were read or added; a workspace's folder is also the
        /// value stored in SelectedWorkspaceS.
        /// </summary>
        public ObservableCollection<string> ListOfWorkspaceFolders
        {
            get => _workspaceFolders;
            set
            {
                value = _workspaceFolders;
            }
        }

        /// <summary>
        /// A non-empty value refreshes the detail properties and then enables the select buttons
        /// only when AccessibileWspstr is exactly "yes". An empty value only notifies, which is
        /// what the clearing paths rely on.
        /// </summary>
        public string SelectedWorkspaceS
        {
            get => _selectedWorkspaceS;
            set
            {
                SetProperty(ref _selectedWorkspaceS, value, () => SelectedWorkspaceS);
                log.Debug("Selection for SelectedWorkspaceS changed: " + SelectedWorkspaceS);
                if (SelectedWorkspaceS != string.Empty)
                {
                    // This can set SelectedWorkspaceS back to empty; that nested set takes the
                    // empty branch, and the check below then reads whatever AccessibileWspstr
                    // holds.
                    UpdateGUIWithWorkspace();
                    if (AccessibileWspstr == "yes")
                    {
                        MainModule.UpdateSelectBtns = true;
                    }
                    else
                    {
                        MainModule.UpdateSelectBtns = false;
                    }
                }
            }
        }
        public System.Windows.Visibility iconsActive
        {
            get => _iconsActive;
            set
            {
                SetProperty(ref _iconsActive, value, ()=> iconsActive);
            }
        }
        public bool textActive
        {
            get => _textActive;
            set
            {
                SetProperty(ref _textActive, value, () => textActive);
            }
        }

        /// <summary>
        /// Setting to null or empty hides the name option, anything else shows it;
        /// DatabaseConnectPath, FileGDBPath and SelectedPortal toggle their own Show flags the same
        /// way.
        /// </summary>
        public string WorkspaceName
        {
            get => workspaceName;
            set
            {
                SetProperty(ref workspaceName, value, () => WorkspaceName);
                if (string.IsNullOrEmpty(WorkspaceName))
                {
                    ShowWSNameOption = false;
                }
                else
                {
                    ShowWSNameOption = true;
                }
            }
        }

        public string DatabaseConnectPath
        {
            get => databaseConnectPath;
            set
            {
                SetProperty(ref databaseConnectPath, value, () => DatabaseConnectPath);
                if (string.IsNullOrEmpty(DatabaseConnectPath))
                {
                    ShowDBConnectOption = false;
                }
                else
                {
                    ShowDBConnectOption = true;
                }
            }
        }

        private bool _showWSNameOption;
        public bool ShowWSNameOption
        {
            get => _showWSNameOption;
            set => SetProperty(ref _showWSNameOption, value, () => ShowWSNameOption);
        }

        private bool _showDBConnectOption;
        public bool ShowDBConnectOption
        {
            get => _showDBConnectOption;
            set => SetProperty(ref _showDBConnectOption, value, () => ShowDBConnectOption);
        }
        public string FileGDBPath
        {
            get => fileGDBPath;
            set
            {
                SetProperty(ref fileGDBPath, value, () => FileGDBPath);
                if (string.IsNullOrEmpty(FileGDBPath))
                {
                    ShowFGDBOption = false;
                }
                else
                {
                    ShowFGDBOption = true;
                }
            }
        }

        /// <summary>
        /// String flag rather than bool, compared against the literal "yes" in SelectedWorkspaceS.
        /// </summary>
        public string AccessibileWspstr
        {
            get => _accessibileWspstr;
            set
            {
                SetProperty(ref _accessibileWspstr, value, () => AccessibileWspstr);
            }
        }
        /// <summary>
        /// Defaults to true and changes only through this setter.
        /// </summary>
        public bool CanUseWsp
        {
            get => _canUseWsp;
            set
            {
                SetProperty(ref _canUseWsp, value, () => CanUseWsp);
            }
        }

        private bool _showFGDBOption;
        public bool ShowFGDBOption
        {
            get => _showFGDBOption;
            set => SetProperty(ref _showFGDBOption, value, () => ShowFGDBOption);
        }
        public string SelectedPortal
        {
            get => selectedPortal;
            set
            {
                SetProperty(ref selectedPortal, value, () => SelectedPortal);
                if (string.IsNullOrEmpty(SelectedPortal))
                {
                    ShowPortalOption = false;
                }
                else
                {
                    ShowPortalOption = true;
                }
            }
        }
        private bool _showPortalOption;
        public bool ShowPortalOption
        {
            get => _showPortalOption;
            set => SetProperty(ref _showPortalOption, value, () => ShowPortalOption);
        }
        private string _configFilePath;
        /// <summary>
        /// Plain setter with no notification; every config-file method reloads it from settings
        /// before opening the file.
        /// </summary>
        public string ConfigFilePath
        {
            get => _configFilePath;
            set => _configFilePath = value;
        }
        /// <summary>
        /// Saves the selected workspace into Settings.Default and switches the add-in into its
        /// configured states. The database path comes from the view model's own FileGDBPath or
        /// DatabaseConnectPath, which UpdateGUIWithWorkspace filled in, not from the matched entry.
        /// </summary>
        internal bool SetNewWorkspace()
        {
            log.Info(".Set New Workspace from Selection of config. wsp " + SelectedWorkspaceS);
            bool result = false;
            try
            {

                // Every entry whose folder equals the selection is written, so with duplicate
                // folders the last match decides the saved values.
                foreach (WorkspaceConfig wsp in ListOfWorkspaceConfigs)
                {
                    if (wsp.WorkspaceFolder == SelectedWorkspaceS)
                    {
                        // A file geodatabase path wins over a connection path; if both are empty
                        // the previously saved database path and name are kept.
                        if (FileGDBPath != string.Empty)
                        {
                            log.Debug("FileGDBPath: " + FileGDBPath);
                            Settings.Default.RiMAP_SelectedDatabase_Path = FileGDBPath;
                            // FileInfo.Name keeps only the last path segment, so a path like
                            // C:\Data\Rivers.gdb is stored as the name Rivers.gdb.
                            FileInfo fiDB = new FileInfo(FileGDBPath);
                            string fileName = fiDB.Name;
                            Settings.Default.RiMAP_SelectedDatabase_Name = fileName;

                        }
                        else if (DatabaseConnectPath != string.Empty)
                        {
                            log.Debug("DatabaseConnectPath: " + DatabaseConnectPath);
                            Settings.Default.RiMAP_SelectedDatabase_Path = DatabaseConnectPath;
                            FileInfo fiDB = new FileInfo(DatabaseConnectPath);
                            string fileName = fiDB.Name;
                            Settings.Default.RiMAP_SelectedDatabase_Name = fileName;
                        }
                        Settings.Default.RiMAP_SelectedWorkspace_Name = wsp.WorkspaceName;
                        Settings.Default.RiMAP_Geodatabase_Platform = wsp.DbPlatform;
                        log.Debug("Database platform: " + wsp.DbPlatform);
                        log.Debug("SelectedWorkspace: " + SelectedWorkspaceS);
                        Settings.Default.RiMAP_SelectedWorkspace_Path = SelectedWorkspaceS;
                        log.Debug("SelectedPortal: " + SelectedPortal);
                        Settings.Default.RiMAP_Portal_Url = SelectedPortal;
                        // Copies whichever database path is now in settings, which is the previous
                        // saved value when neither branch above ran.
                        Settings.Default.RiMAP_Geodatabase_Path = Settings.Default.RiMAP_SelectedDatabase_Path;
                        // Persisted before the framework states change, so later readers of
                        // Settings.Default see the new workspace.
                        Settings.Default.Save();
                        log.Debug($"Double check properties after save:: Selected database: {Settings.Default.RiMAP_SelectedDatabase_Name}; \r\n" +
                            $"                                    Selected Workspace: {Settings.Default.RiMAP_SelectedWorkspace_Path}; \r\n" +
                            $"                                    Selected Portal: {Settings.Default.RiMAP_Portal_Url}");

                    }
                }
                // Becomes true whenever the loop finishes without an exception, including when no
                // entry matched the selection.
                result = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occured while setting the Workspace. Please check that you have access to the appropriate datastore, workspace, and Portal.");
                log.Error("An error occured while persisting workspace settings. This will interupt everything! : " + ex);
                // Returns before any state change, so a failed save leaves the add-in in its
                // previous states.
                return false;
            }
            if (result)
            {
                // Activates the configured and import states and drops the pre-configuration and
                // selection states, then has MainModule parse the chosen folder and reset the map
                // and database.
                FrameworkApplication.State.Activate("configured_state");
                FrameworkApplication.State.Activate("active_state_import");
                FrameworkApplication.State.Deactivate("preconfigure_state");
                FrameworkApplication.State.Deactivate("select_state");
                MainModule.WorkspaceConfigured = true;
                MainModule.ParseWorkspace(SelectedWorkspaceS);
                MainModule.ActivateStates();
                MainModule.ResetMapAndDB();
            }
            log.Info("_Persist Workspace Selection in AddIn_ done " + result);
            return result;
        }

        /// <summary>
        /// Reads the config file twice. The first pass only checks that the root is an object with
        /// a "Workspaces" array; any exception or a missing array ends the method silently. The
        /// second pass fills the collections, appending to whatever they already hold.
        /// </summary>
        internal void ParseConfigFile()
        {
            log.Debug(".ParseConfigFile.");
            ConfigFilePath = Settings.Default.RiMAP_ConfigFilePath;
            var wspArray = new JArray();
            var jsonConfig = new JObject();
            if (File.Exists(Settings.Default.RiMAP_ConfigFilePath))
            {
                try
                {
                    using (StreamReader configFile = File.OpenText(ConfigFilePath))
                    {
                        JsonTextReader reader = new JsonTextReader(configFile);
                        jsonConfig = (JObject)JToken.ReadFrom(reader);
                        // A missing "Workspaces" key yields null rather than an exception, which
                        // is handled just below.
                        wspArray = (JArray)jsonConfig["Workspaces"];
                    }
                }
                catch (Exception)
                {
                    log.Debug("The workspace config file has no valid contents.");
                    return;
                }
                if (wspArray == null)
                {
                    log.Debug("The workspace config file has no valid contents.");
                    return;
                }

                using (StreamReader configFile = File.OpenText(ConfigFilePath))
                {
                    JsonTextReader reader = new JsonTextReader(configFile);
                    jsonConfig = (JObject)JToken.ReadFrom(reader);
                    var workspaces = (JArray)jsonConfig["Workspaces"];
                    // Each entry must have Name, DatabaseConnectionPath and GDBPath; ToString on a
                    // missing key throws, and this second pass has no catch.
                    foreach (var wspEntry in workspaces)
                    {
                        MainModule.ListWspNames.Add(wspEntry["Name"].ToString());
                        // ListWspDb gets two items per workspace, the connection path and then the
                        // GDB path, so its length is twice that of ListWspNames.
                        MainModule.ListWspDb.Add(wspEntry["DatabaseConnectionPath"].ToString());
                        MainModule.ListWspDb.Add(wspEntry["GDBPath"].ToString());
                    }
                    foreach (var wspEntry in workspaces)
                    {
                        // The explicit string casts give null for a missing key instead of
                        // throwing.
                        ListOfWorkspaceFolders.Add((string)wspEntry["Folder"]);
                        lock (_lockItemCollection)
                        {
                            ListOfWorkspaceConfigs.Add(new WorkspaceConfig
                            {
                                WorkspaceName = (String)wspEntry["Name"],
                                WorkspaceFolder = (String)wspEntry["Folder"],
                                FileGDBPath = (String)wspEntry["GDBPath"],
                                DbConnectionPath = (String)wspEntry["DatabaseConnectionPath"],
                                DbPlatform = (String)wspEntry["DatabasePlatform"],
                                RegisteredPortalPath = (String)wspEntry["Portal"],
                                PortalFolder = (String)wspEntry["PortalFolder"],
                                Accessible = AccessTestFolder((String)wspEntry["Folder"])
                            });
                        }
                    }
                }
            }
            else
            {
                log.Error("No configuration file was found at: " + Settings.Default.RiMAP_ConfigFilePath);
                return;
            }
            // Runs only after a successful load; restoring the saved folder through the setter
            // fills the detail properties, and an empty saved path does nothing more.
            SelectedWorkspaceS = Settings.Default.RiMAP_SelectedWorkspace_Path; 
        }

        /// <summary>
        /// Linear scan that copies the matching entry's fields into the detail properties; with
        /// duplicate folders the last match wins. With no match the previous values stay.
        /// </summary>
        internal void UpdateGUIWithWorkspace()
        {
            log.Debug(".Update GUI With Workspace.");
            foreach (WorkspaceConfig wsp in ListOfWorkspaceConfigs)
            {
                if (wsp.WorkspaceFolder == SelectedWorkspaceS)
                {
                    WorkspaceName = wsp.WorkspaceName;
                    DatabaseConnectPath = wsp.DbConnectionPath;
                    FileGDBPath = wsp.FileGDBPath;
                    SelectedPortal = wsp.RegisteredPortalPath;
                    AccessibileWspstr = wsp.Accessible;
                }
            }
            // Clears the selection when no workspace name is set, for example when the selected
            // folder is not in the list and no earlier name was loaded; a null name does not equal
            // "" and is left alone.
            if (WorkspaceName == "")
            {
                SelectedWorkspaceS = string.Empty;
            }
            log.Debug("_Update GUI With Workspace_ done : " + SelectedWorkspaceS + ", " + SelectedPortal);
        }

        /// <summary>
        /// Returns the string "yes" or "no" rather than a bool; Directory.Exists also gives false
        /// for null, empty or invalid paths and for folders the caller cannot access, so those all
        /// report "no".
        /// </summary>
        internal string AccessTestFolder(string folderToTest)
        {
            string result = "yes";
            if (!System.IO.Directory.Exists(folderToTest))
            {
                result = "no";
            }
            return result;
        }
        /// <summary>
        /// Same convention using File.Exists, so a path that names a directory reports "no".
        /// </summary>
        internal string AccessTestFile(string fileToTest)
        {
            string result = "yes";
            if (!System.IO.File.Exists(fileToTest))
            {
                result = "no";
            }
            return result;
        }

        /// <summary>
        /// Asks for confirmation only when the config file exists; answering No returns false and
        /// changes nothing. Errors after confirmation are logged and also return false.
        /// </summary>
        internal bool DeleteWorkspaceFromConfigFile()
        {
            bool result = false;
            log.Debug("...Delete Workspace From Config File...");
            ConfigFilePath = Settings.Default.RiMAP_ConfigFilePath;
            var jsonConfig = new JObject();
            string folderValue = string.Empty;
            if (File.Exists(Settings.Default.RiMAP_ConfigFilePath))
            {
                if (MessageBox.Show("Are you sure you want to remove this workspace?", "Remove History", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    try
                    {
                        var entriesToRemove = new List<JToken>();
                        using (StreamReader configFile = File.OpenText(ConfigFilePath))
                        {
                            JsonTextReader reader = new JsonTextReader(configFile);
                            jsonConfig = (JObject)JToken.ReadFrom(reader);
                            var wspArray = (JArray)jsonConfig["Workspaces"];
                            // Matching entries are collected first and removed after the loop so
                            // the array is not modified while it is being enumerated.
                            foreach (var wspEntry in wspArray)
                            {
                                if ((string?)wspEntry["Folder"] == SelectedWorkspaceS)
                                {
                                    entriesToRemove.Add(wspEntry);
                                    // With several matches only the last folder value is kept for
                                    // ClearWspGUIList.
                                    folderValue = (String)wspEntry["Folder"];
                                    // List.Remove drops only the first equal item, so a name or
                                    // path shared by other workspaces still leaves one copy per
                                    // remaining entry.
                                    MainModule.ListWspNames.Remove(wspEntry["Name"].ToString());
                                    MainModule.ListWspDb.Remove(wspEntry["DatabaseConnectionPath"].ToString());
                                    MainModule.ListWspDb.Remove(wspEntry["GDBPath"].ToString());
                                }
                            }

                            foreach (JToken wspEntry in entriesToRemove)
                            {
                                wspArray.Remove(wspEntry);
                            }
                        }
                        // Written only after the reader's using block has closed the file;
                        // CreateText truncates and rewrites the whole config with the edited
                        // object.
                        using (StreamWriter configFile = File.CreateText(ConfigFilePath))
                        {
                            configFile.Write(jsonConfig.ToString());
                        }
                        // Updates the folder list and detail properties only; the matching
                        // WorkspaceConfig stays in ListOfWorkspaceConfigs.
                        ClearWspGUIList(folderValue);
                        result = true;
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error in Remove wsp: " + ex);
                    }
                }
            }
            else
            {
                log.Error("No configuration file was found at: " + Settings.Default.RiMAP_ConfigFilePath);
            }
            return result;
        }

        /// <summary>
        /// Blanks the detail properties if any config has the removed folder, drops the folder from
        /// the list and clears the selection. Clearing through the setter triggers no refresh, and
        /// the select buttons are then enabled.
        /// </summary>
        private void ClearWspGUIList(string folderToRemove)
        {
            foreach (WorkspaceConfig wsp in ListOfWorkspaceConfigs)
            {
                if (wsp.WorkspaceFolder == folderToRemove)
                {
                    WorkspaceName = string.Empty;
                    DatabaseConnectPath = string.Empty;
                    FileGDBPath = string.Empty;
                    SelectedPortal = string.Empty;
                    AccessibileWspstr = string.Empty;
                }
            }
            // Removes only the first matching folder string.
            ListOfWorkspaceFolders.Remove(folderToRemove);
            SelectedWorkspaceS = string.Empty;
            MainModule.UpdateSelectBtns = true;
        }

        /// <summary>
        /// Repoints the selected workspace at a new folder, rebuilds its database path under that
        /// folder and rewrites the config. An empty newPath skips the file edit but still sets the
        /// selection to empty and shows the closing message.
        /// </summary>
        internal bool FixWorkspacePath(string newPath)
        {
            bool result = false;
            log.Debug("...Fix Workspace Path...");
            ConfigFilePath = Settings.Default.RiMAP_ConfigFilePath;
            var jsonConfig = new JObject();
            var wspArray = new JArray();
            NewWorkspacePath = newPath;
            string folderValue = string.Empty;

            if (File.Exists(Settings.Default.RiMAP_ConfigFilePath))
            {
                try
                {
                    if (NewWorkspacePath != string.Empty)
                    {
                        using (StreamReader configFile = File.OpenText(ConfigFilePath))
                        {
                            JsonTextReader reader = new JsonTextReader(configFile);
                            jsonConfig = (JObject)JToken.ReadFrom(reader);
                            var wspArrayJson = (JArray)jsonConfig["Workspaces"];
                            foreach (var wspEntry in wspArrayJson)
                            {
                                if ((string?)wspEntry["Folder"] == SelectedWorkspaceS)
                                {
                                    wspEntry["Folder"] = NewWorkspacePath;
                                    // The pattern is a regex matching one backslash, so the last
                                    // segment becomes the new name, e.g. D:\Projects\Alpha gives
                                    // Alpha. A trailing backslash gives an empty name.
                                    var wspPathFinal = Regex.Split(NewWorkspacePath, "\\\\");
                                    folderValue = wspPathFinal[wspPathFinal.Length - 1];
                                    wspEntry["Name"] = folderValue;
                                    var FGDBpathNew = string.Empty;
                                    var DBpathNew = string.Empty;
                                    // The GDB path is rebuilt from the new folder plus the old
                                    // path's last segment, e.g. old C:\Old\Alpha\Data.gdb with new
                                    // D:\Alpha gives D:\Alpha\Data.gdb. A file geodatabase is a
                                    // folder, so it is checked with AccessTestFolder.
                                    if ((String?)wspEntry["DatabasePlatform"] == "FileGDB")
                                    {
                                        var fgdbPathFinal = Regex.Split((String?)wspEntry["GDBPath"], "\\\\");
                                        FGDBpathNew = System.IO.Path.Combine(NewWorkspacePath, fgdbPathFinal[fgdbPathFinal.Length - 1]);
                                        if(AccessTestFolder(FGDBpathNew) == "no")
                                        {
                                            MessageBox.Show("The file geodatabase associated with this workspace was not found at the new location. Make sure you have selected the correct workspace folder or create a new workspace here.", "No file geodatabase found", MessageBoxButton.OK, MessageBoxImage.Warning);
                                            // Returning here happens before the file is rewritten,
                                            // so the config on disk is unchanged; the using block
                                            // still closes the reader.
                                            return false;
                                        }
                                        wspEntry["GDBPath"] = FGDBpathNew;
                                    }
                                    else
                                    {
                                        // Other platforms keep a connection file, rebuilt the same
                                        // way from its last segment and checked with File.Exists.
                                        var dbPathFinal = Regex.Split((String?)wspEntry["DatabaseConnectionPath"], "\\\\");
                                        DBpathNew = System.IO.Path.Combine(NewWorkspacePath, dbPathFinal[dbPathFinal.Length - 1]);
                                        if (AccessTestFile(DBpathNew) == "no")
                                        {
                                            MessageBox.Show("The Database connection file associated with this workspace was not found at the new location. Make sure you have selected the correct workspace folder or create a new workspace here.", "No database connection found", MessageBoxButton.OK, MessageBoxImage.Warning);
                                            return false;
                                        }
                                        wspEntry["DatabaseConnectionPath"] = DBpathNew;
                                    } 
                                    // Stored in the JSON entry, although ParseConfigFile
                                    // recomputes accessibility on load instead of reading it.
                                    wspEntry["Accessible"] = AccessTestFolder(NewWorkspacePath);
                                    // A new entry is appended to both collections, and entries for
                                    // the old folder remain in them. Only the rebuilt path for the
                                    // entry's platform is set; the other stays empty.
                                    ListOfWorkspaceFolders.Add((string)wspEntry["Folder"]);
                                    lock (_lockItemCollection)
                                    {
                                        ListOfWorkspaceConfigs.Add(new WorkspaceConfig
                                        {
                                            WorkspaceName = (String)wspEntry["Name"],
                                            WorkspaceFolder = (String)wspEntry["Folder"],
                                            FileGDBPath = FGDBpathNew,
                                            DbConnectionPath = DBpathNew,
                                            DbPlatform = (String)wspEntry["DatabasePlatform"],
                                            RegisteredPortalPath = (String)wspEntry["Portal"],
                                            PortalFolder = (String)wspEntry["PortalFolder"],
                                            Accessible = (String)wspEntry["Accessible"]
                                        });
                                    }
                                }
                            }
                        }
                        using (StreamWriter configFile = File.CreateText(ConfigFilePath))
                        {
                            // StreamWriter.Write(object) writes the JObject's ToString output, the
                            // same indented JSON the delete path writes.
                            configFile.Write(jsonConfig);
                        }
                        result = true;
                    }
                    // Selecting the new path runs UpdateGUIWithWorkspace, which finds the config
                    // entry just added above.
                    SelectedWorkspaceS = NewWorkspacePath;
                }
                catch (Exception ex)
                {
                    log.Error("Error caught while setting up new wsp path in Fix Paths: " + ex);
                }
                // Shown after the try/catch whenever no early return happened.
                MessageBox.Show("Your workspace path has been fixed.");
            }
            else
            {
                log.Info("No configuration file was found at: " + Settings.Default.RiMAP_ConfigFilePath);
            }
            return result;
        }
        /// <summary>
        /// Holds the last path passed to FixWorkspacePath and notifies the view when it changes.
        /// </summary>
        public string NewWorkspacePath
        {
            get => _newWorkspacePath;
            set => SetProperty(ref _newWorkspacePath, value, ()=> NewWorkspacePath);
        }
    }
}
