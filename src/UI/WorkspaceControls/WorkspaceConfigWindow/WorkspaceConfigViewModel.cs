/*
 * Backs the workspace setup dialog. It collects a workspace name, a parent folder and a portal,
 * plus either an enterprise database connection file or a file geodatabase, and then registers the
 * workspace. Each property setter writes into a shared WorkspaceConfig object and updates one of
 * four Needs flags. Every flag setter calls CheckInput, which publishes through
 * MainModule.UpdateConfigureWspBtns whether the run button may be enabled. Saving runs
 * RunSaveCommandOGTask, which rejects an existing folder and then calls BuildWorkspaceConfig to
 * create the folder, copy the connection file, add an entry to a JSON registry through
 * BuildConfigFile and persist add-in settings. On success the add-in states are switched and
 * MainModule loads the new workspace, while the portal list is filled on a background QueuedTask
 * under a lock shared with WPF collection synchronization.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;

using Path = System.IO.Path;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;
using RiMAP.Properties;
using RiMAP.Common;
using Microsoft.Win32;
using log4net;


namespace RiMAP.UI.WorkspaceControls.WorkspaceConfigWindow
{
    internal class WorkspaceConfigViewModel : PropertyChangedBase
    {

        #region variables

        /// <summary>
        /// The logger is static, so each new instance's constructor reassigns this one shared field
        /// from MainModule.Log.
        /// </summary>
        static ILog log;

        /// <summary>
        /// Holds the pending workspace settings. The property setters write into it as the user
        /// edits, and BuildWorkspaceConfig, newWorkspaceJObject and
        /// PersistWorkspaceSelectionInAddIn read it back, so its values are only as current as the
        /// last setter call.
        /// </summary>
        private WorkspaceConfig WorkspaceConfig = new WorkspaceConfig();

        // Button Command Variables
        private RelayCommand _cmdWSPBrowse;
        /// <summary>
        /// Like _cmdWSPBrowse, these command fields are created on first access by their command
        /// getters and then cached, so every binding receives the same command instance.
        /// </summary>
        private RelayCommand _cmdDbBrowse;
        private RelayCommand _cmdFGDBCommand;

        // radio button variables
        private bool _radioDBConnectChecked = true;
        /// <summary>
        /// The database option starts selected and this flag starts false. Each radio setter clears
        /// the opposite flag only when it is set to true, never when it is set to false.
        /// </summary>
        private bool _radioFGBChecked;

        // Combo box variables for AvailablePortals

        private Visibility _manageVisible;
        /// <summary>
        /// A read-only wrapper over _portals, handed to the combo box so the view cannot change the
        /// list; it is built in the constructor because the field is readonly.
        /// </summary>
        private readonly ReadOnlyObservableCollection<string> _readOnlyPortals;

        // path strings
        private String workspaceName = String.Empty;
        private String _workspacePath = String.Empty;
        private String fileGDBPath = String.Empty;
        /// <summary>
        /// This is a bare file name, not a full path. BuildWorkspaceConfig joins it to the
        /// workspace folder, e.g. C:\Data\Proj plus RiMAP.gdb gives C:\Data\Proj\RiMAP.gdb.
        /// </summary>
        private String fileGDBPathDefault = "RiMAP.gdb";
        private String databaseConnectPath = String.Empty;
        /// <summary>
        /// Backing field for SelectedPortal. Because it is public, writing to it directly bypasses
        /// the setter and leaves NeedsPortal and WorkspaceConfig unchanged.
        /// </summary>
        public String selectedPortal = String.Empty;

        /// <summary>
        /// Guards _portals. The same object is registered with BindingOperations, so WPF takes this
        /// lock when it reads the collection while the background portal task adds items.
        /// </summary>
        private readonly object _lockCollection = new object();
        private readonly ObservableCollection<string> _portals = new ObservableCollection<string>();

        // booleans determining button states
        private bool _needsWSPName = true;
        private bool _needsFolderName = true;
        private bool _needsDB = true;
        private bool _needsPortal = true;

        #endregion variables

        /// <summary>
        /// Registers this instance as MainModule.WorkspaceConfigWindow so other add-in code can
        /// reach the open dialog. It then sets up the synchronized portal list before UpdateCombo
        /// starts filling it.
        /// </summary>
        public WorkspaceConfigViewModel()
        {
            log = MainModule.Log;
            UtilitiesLibrary.ConfigureLogging("Workspace Setup Window Activated");

            MainModule.WorkspaceConfigWindow = this;

            _readOnlyPortals = new ReadOnlyObservableCollection<string>(_portals);
            // This must be in place before the background task adds any items. Without it, WPF
            // rejects changes made from a non-UI thread to a collection that is bound in the view.
            BindingOperations.EnableCollectionSynchronization(_readOnlyPortals, _lockCollection);

            // The manage section is shown only when the config already lists at least one
            // accessible workspace, e.g. a NumAccessibleInConfig of 0 collapses it.
            if (MainModule.NumAccessibleInConfig > 0)
            {
                ManageVisible = Visibility.Visible;
            }
            else
            {
                ManageVisible = Visibility.Collapsed;
            }

            UpdateCombo();
        }

        /// <summary>
        /// Fills the combo list with the portals that are signed into.
        /// </summary>
        internal void PopulatePortalList()
        {
            log.Debug(".Populate Portal List.");

            var sw = new Stopwatch();
            sw.Start();

            // The task is not awaited, so the method returns before any portal is added and the
            // logged time covers only the queuing. The combo box fills as the task runs.
            QueuedTask.Run(() =>
            {
                foreach (ArcGISPortal ap in ArcGISPortalManager.Current.GetPortals())
                {
                    log.Debug("portal check..." + ap.PortalUri.ToString());
                    // Each add takes the shared lock so it does not interleave with WPF reading
                    // the collection or with UpdateCombo clearing it.
                    lock (_lockCollection)
                    {
                        _portals.Add(ap.PortalUri.ToString());
                    }
                }
            });

            sw.Stop();
            var elapsed_time = sw.Elapsed;
            log.Debug("In window POPULATEPORTALLIST took: " + elapsed_time.TotalMilliseconds.ToString());
        }

        /// <summary>
        /// Rebuilds the portal list by clearing it under the lock and then starting a new
        /// background fill, so a second call replaces the entries instead of appending duplicates.
        /// </summary>
        internal void UpdateCombo()
        {
            log.Debug(".Update Combo.");

            var sw = new Stopwatch();
            sw.Start();

            lock (_lockCollection)
            {
                _portals.Clear();
            }

            PopulatePortalList();

            sw.Stop();
            var elapsed_time = sw.Elapsed;
            log.Debug("In window UPDATECOMBO took: " + elapsed_time.TotalMilliseconds.ToString());
        }


        #region "BrowseCommands"
        /// <summary>
        /// The command is created on first access and cached. Its CanExecute always returns true,
        /// so the command itself never disables the button.
        /// </summary>
        public ICommand BrowseWSCommand
            => _cmdWSPBrowse ?? (_cmdWSPBrowse = new RelayCommand(() =>
            {
                BrowseToWorkspace();
            }, () => true));


        /// <summary>
        /// Browse to a folder for the workspace.
        /// </summary>
        private void BrowseToWorkspace()
        {
            // Cancelling the picker leaves WorkspacePath unchanged. A chosen folder goes through
            // the WorkspacePath setter, which checks that the folder exists.
            var fp = new FolderPicker();
            fp.Title = "Select or create folder for a RiMAP Workspace";
            if (fp.ShowDialog() == true)
            {
                WorkspacePath = fp.ResultPath;
            }
        }




        /// <summary>
        /// Creates the command to browse to a database connection (*.sde) file.
        /// </summary>
        public ICommand BrowseDBCommand

            => _cmdDbBrowse ?? (_cmdDbBrowse = new RelayCommand(() =>
            {
                EBrowseToDBConnect();
            }, () => true));

        private void EBrowseToDBConnect()
        {
            // Limits the Pro browse dialog to enterprise geodatabase connection items.
            var filter = new BrowseProjectFilter("esri_browseDialogFilters_geodatabases_egdb_file");

            var dlg = new OpenItemDialog()
            {
                Title = "Select a Database for RiMAP",
                MultiSelect = false,
                BrowseFilter = filter
            };

            var result = dlg.ShowDialog();

            // With MultiSelect off, a confirmed dialog yields one item, so Items[0] is the choice.
            // Assigning it to DatabaseConnectPath runs that setter's file-existence check.
            if (result == true)
            {
                DatabaseConnectPath = dlg.Items[0].Path.ToString();
            }
        }




        /// <summary>
        /// Browse to a database connection (*.sde) file.
        /// </summary>
        /// <param name="param"></param>
        private void BrowseToDBConnect(object param)
        {
            // The parameter is a key naming which path the dialog should fill; a null key returns
            // without showing a dialog.
            if (param == null)
            {
                return;
            }

            string fileType = "Browse to Database connection";
            string filter = "Database Connection File|*.sde";
            string extension = "*.sde";

            // The title and extension change only for the "DBconnectPath" key, while the result
            // below is applied only for the "DatabaseConnectPath" key.
            if (param.ToString() == "DBconnectPath")
            {
                extension = ".";
                filter = "Database Connection File|*.sde";
                fileType = "Browse to database connection";
            }

            string filename = MainModule.OpenBrowseDialog(fileType, filter, extension);

            if (param.ToString() == "DatabaseConnectPath")
            {
                if (filename != null)
                {
                    // The last three characters decide acceptance, e.g. C:\conn\prod.sde is kept,
                    // while C:\conn\prod.txt clears DatabaseConnectPath and shows a message. A
                    // null result from a cancelled dialog changes nothing.
                    if (filename.Substring(filename.Length - 3) == "sde")
                    {
                        log.Debug("An db connection is set from the browse dialog " + filename);
                        DatabaseConnectPath = filename;
                    }
                    else if (filename.Substring(filename.Length - 3) != "sde")
                    {
                        DatabaseConnectPath = "";
                        MessageBox.Show("Please select an *.sde file", "Invalid file selection");
                    }
                }
            }
        }


        /// <summary>
        /// Creates the command to browse to a FileGeodatabase file.
        /// </summary>
        public ICommand BrowseFGDBCommand
            => _cmdFGDBCommand ?? (_cmdFGDBCommand = new RelayCommand(() =>
            {
                EBrowseToFGDB();
            }, () => true));

        /// <summary>
        /// Browse to a file Geodatabase.
        /// </summary>
        private void EBrowseToFGDB()
        {
            // This filter admits geodatabases in general. The chosen item's path goes straight
            // into FileGDBPath, whose setter performs no existence check.
            var filter = new BrowseProjectFilter("esri_browseDialogFilters_geodatabases");

            var dlg = new OpenItemDialog()
            {
                Title = "Select a Database for RiMAP",
                MultiSelect = false,
                BrowseFilter = filter
            };

            var result = dlg.ShowDialog();

            if (result == true)
            {
                FileGDBPath = dlg.Items[0].Path.ToString();
            }
        }

        #endregion

        #region "Radio Buttons"

        /// <summary>
        /// Indicates if the Database option is used.
        /// </summary>
        public bool RadioDBConnectChecked
        {
            get { return _radioDBConnectChecked; }
            set
            {
                // SetProperty stores the value and raises change notification first, so the check
                // that follows reads the new value.
                SetProperty(ref _radioDBConnectChecked, value, () => RadioDBConnectChecked);
                if (RadioDBConnectChecked)
                {
                    // Setting the file geodatabase flag to false runs its setter, which marks the
                    // database as needed again if no connection file has been chosen.
                    RadioFGBChecked = false;
                }
            }
        }

        /// <summary>
        /// Indicates if the File GDB option is used.
        /// </summary>
        public bool RadioFGBChecked
        {
            get { return _radioFGBChecked; }
            set
            {
                SetProperty(ref _radioFGBChecked, value, () => RadioFGBChecked);
                if (RadioFGBChecked)
                {
                    // This nested assignment of false does not come back into this setter, because
                    // the other setter only clears this flag when it is set to true.
                    RadioDBConnectChecked = false;
                    // A file geodatabase is created inside the workspace folder, so no connection
                    // file is needed. The bare default name also satisfies the both-empty check in
                    // BuildWorkspaceConfig.
                    NeedsDB = false;
                    FileGDBPath = fileGDBPathDefault;
                }
                else
                {
                    // Leaving the file geodatabase option keeps NeedsDB false when a connection
                    // file was already chosen, and sets it true otherwise.
                    if (DatabaseConnectPath == string.Empty)
                    {
                        NeedsDB = true;
                    }
                }
            }
        }

        #endregion

        #region "Manage visibility"

        /// <summary>
        /// Set to Visible if a workspace is already configured.
        /// </summary>
        public Visibility ManageVisible
        {
            get
            {
                return _manageVisible;
            }
            set
            {
                SetProperty(ref _manageVisible, value, () => ManageVisible);
            }
        }

        #endregion

        #region "Property Declarations"

        /// <summary>
        /// Set's the proposed name for the workspace and builds the proposed folder path.
        /// </summary>
        public String WorkspaceName
        {
            get
            {
                return workspaceName;
            }
            set
            {
                SetProperty(ref workspaceName, value, () => WorkspaceName);
                // The folder is rebuilt from the current WorkspacePath on every name change, e.g.
                // path C:\Data and name Proj give C:\Data\Proj. With an empty path the folder is
                // just Proj, until a path is set.
                WorkspaceConfig.WorkspaceName = WorkspaceName;

                WorkspaceConfig.WorkspaceFolder = Path.Combine(WorkspacePath, WorkspaceName);

                if (WorkspaceName != string.Empty)
                {
                    NeedsWSPName = false;
                }
                else
                {
                    NeedsWSPName = true;
                }
            }
        }

        /// <summary>
        /// Set's the path for creating a new RiMAP workspace.
        /// </summary>
        public String WorkspacePath
        {
            get
            {
                return _workspacePath;
            }
            set
            {
                SetProperty(ref _workspacePath, value, () => WorkspacePath);


                // A folder that does not exist is rejected. BadFolderPath shows a message and
                // resets the property to empty, which comes back into this setter and sets
                // NeedsFolderName true.
                if (WorkspacePath != string.Empty)
                {
                    if (Directory.Exists(WorkspacePath))
                    {
                        // The folder is recomputed here as well because the name may have been
                        // entered before the folder was chosen.
                        WorkspaceConfig.WorkspaceFolder = Path.Combine(WorkspacePath, WorkspaceName);
                        NeedsFolderName = false;
                    }
                    else
                    {
                        BadFolderPath(WorkspacePath);
                    }
                }
                else
                {
                    NeedsFolderName = true;
                }
            }
        }

        /// <summary>
        /// Called from the WorkspacePath setter; its reset goes back through that setter's empty
        /// branch.
        /// </summary>
        public void BadFolderPath(string path)
        {
            MessageBox.Show("The folder " + path + " does not exist. Please choose an existing folder.", "Error");
            WorkspacePath = string.Empty;
        }

        /// <summary>
        /// Set's the path for the File Geodatabase.
        /// </summary>
        public String FileGDBPath
        {
            get
            {
                return fileGDBPath;
            }
            set
            {
                SetProperty(ref fileGDBPath, value, () => FileGDBPath);
                // Any value, including the bare default name, is copied into the config.
                // BuildWorkspaceConfig later overwrites it with a full path or an empty string,
                // depending on the chosen option.
                WorkspaceConfig.FileGDBPath = FileGDBPath;
            }
        }

        /// <summary>
        /// Returns the name of the default File Geodatabase *.gdb.
        /// </summary>
        public String FileGDBPathDefault
        {
            get
            {
                return fileGDBPathDefault;
            }
        }

        /// <summary>
        /// Set's the path for the Database Connection file.
        /// </summary>
        public String DatabaseConnectPath
        {
            get
            {
                return databaseConnectPath;
            }
            set
            {
                SetProperty(ref databaseConnectPath, value, () => DatabaseConnectPath);
                // A path is accepted only if the file exists, and only then is it copied into
                // WorkspaceConfig, so a rejected path never reaches the config.
                if (DatabaseConnectPath != string.Empty)
                {
                    if (File.Exists(DatabaseConnectPath))
                    {
                        WorkspaceConfig.DbConnectionPath = DatabaseConnectPath;
                        NeedsDB = false;
                    }
                    else
                    {
                        // BadDbConnectionPath resets the property to empty, which comes back into
                        // this setter and sets NeedsDB true.
                        BadDbConnectionPath(DatabaseConnectPath);
                    }
                }
                else
                {
                    NeedsDB = true;
                }
            }
        }

        public void BadDbConnectionPath(string path)
        {
            MessageBox.Show("The file " + path + " does not exist. Please choose a valid database connection file.", "Error");
            DatabaseConnectPath = string.Empty;
        }

        /// <summary>
        /// Set's the selected portal URL.
        /// </summary>
        public String SelectedPortal
        {
            get
            {
                return selectedPortal;
            }
            set
            {
                SetProperty(ref selectedPortal, value, () => SelectedPortal);
                // The portal URL is copied into the config even when it is empty; NeedsPortal
                // tracks whether one has been chosen.
                WorkspaceConfig.RegisteredPortalPath = SelectedPortal;
                if (SelectedPortal != string.Empty)
                {
                    NeedsPortal = false;
                }
                else
                {
                    NeedsPortal = true;
                }
            }
        }

        /// <summary>
        /// Returns the portals in this ArcGIS Pro instance.
        /// </summary>
        public ReadOnlyObservableCollection<string> AvailablePortalOC
        {
            get { return _readOnlyPortals; }
        }

        #endregion

        #region "buttons - needs property setters"

        /// <summary>
        /// Determines whether a Workspace name is needed, which causes the button controlling the RunCommand to deactivate.
        /// <seealso cref="RunCommand"/>
        /// </summary>
        public bool NeedsWSPName
        {
            get
            {
                return _needsWSPName;
            }
            set
            {
                // Every flag change re-evaluates the run button through CheckInput. SetProperty
                // runs first so that CheckInput reads the new value; the other three flag setters
                // follow the same order.
                SetProperty(ref _needsWSPName, value, () => NeedsWSPName);
                CheckInput();
            }
        }

        /// <summary>
        /// Determines whether a Workspace folder is needed, which causes the button controlling the RunCommand to deactivate.
        /// <seealso cref="RunCommand"/>
        /// </summary>
        public bool NeedsFolderName
        {
            get
            {
                return _needsFolderName;
            }
            set
            {
                SetProperty(ref _needsFolderName, value, () => NeedsFolderName);
                CheckInput();
            }
        }

        /// <summary>
        /// Determines whether a Database *.gdb file or Database *.sde file is needed, which causes the button controlling the RunCommand to deactivate.
        /// <seealso cref="RunCommand"/>
        /// </summary>
        public bool NeedsDB
        {
            get
            {
                return _needsDB;

            }
            set
            {
                SetProperty(ref _needsDB, value, () => NeedsDB);
                CheckInput();
            }
        }

        /// <summary>
        /// Determines whether a Portal is needed, which causes the button controlling the RunCommand to deactivate.
        /// <seealso cref="RunCommand"/>
        /// </summary>
        public bool NeedsPortal
        {
            get
            {
                return _needsPortal;
            }
            set
            {
                SetProperty(ref _needsPortal, value, () => NeedsPortal);
                CheckInput();
            }
        }

        /// <summary>
        /// Evaluates NeedsWSPName, NeedsFolderName, NeedsPortal and NeedsDB properties to activate or deactivate the final RunCommand button.
        /// </summary>
        public void CheckInput()
        {
            // Name, folder and portal must all be set, and after that the database flag matters
            // only for the connection option. For example, with all three set and RadioFGBChecked
            // true, the button is enabled even if NeedsDB is true; with RadioDBConnectChecked true
            // and NeedsDB true, it is disabled.
            if (!NeedsWSPName)
            {
                if (!NeedsFolderName)
                {
                    if (!NeedsPortal)
                    {
                        if (RadioDBConnectChecked)
                        {
                            if (!NeedsDB)
                            {
                                MainModule.UpdateConfigureWspBtns = true;
                                return;
                            }
                            else
                            {
                                MainModule.UpdateConfigureWspBtns = false;
                                return;
                            }
                        }
                        else
                        {
                            MainModule.UpdateConfigureWspBtns = true;
                            return;
                        }
                    }
                }
            }
            // Reached when any one of name, folder or portal is still missing.
            MainModule.UpdateConfigureWspBtns = false;
        }
        #endregion

        #region "workspace configuration commands"
        /// <summary>
        /// Initiates the build of a new RiMAP workspace.
        /// </summary>
        public int Saving()
        {
            // Returns -1 only if RunSaveCommandOGTask throws past its own handler; otherwise its
            // code of 0, 1 or 2 is passed through unchanged.
            int rtn = -1;
            try
            {
                rtn = RunSaveCommandOGTask();
            }
            catch
            {
            }
            return rtn;
        }

        internal int RunSaveCommandOGTask()
        {
            int rtn = 0;
            try
            {
                // Return codes: 2 means the target folder already exists and nothing was built, 1
                // means success, and 0 means failure. A 0 also covers any exception, such as the
                // rethrow from folder creation in BuildWorkspaceConfig.
                if (Directory.Exists(WorkspaceConfig.WorkspaceFolder))
                {
                    rtn = 2;
                }
                else
                {
                    // Only the tuple's success flag is used here; its message is discarded.
                    if (BuildWorkspaceConfig().Item1)
                    {
                        //create states
                        FrameworkApplication.State.Activate("configured_state");
                        // Moves the add-in from its preconfigure and select states to the
                        // configured and import states. MainModule then parses the new folder,
                        // reactivates its states and resets the map and database.
                        FrameworkApplication.State.Activate("active_state_import");
                        FrameworkApplication.State.Deactivate("preconfigure_state");
                        FrameworkApplication.State.Deactivate("select_state");
                        MainModule.WorkspaceConfigured = true;
                        // Reads the workspace back from the folder just registered. By this point
                        // BuildWorkspaceConfig has already set MainModule.ConfigFilePath.
                        MainModule.ParseWorkspace(WorkspaceConfig.WorkspaceFolder);
                        MainModule.ActivateStates();
                        MainModule.ResetMapAndDB();

                        rtn = 1;
                    }
                    else
                    {
                        rtn = 0;
                    }
                }
            }
            catch (Exception)
            {
                rtn = 0;
            }
            return rtn;
        }

        /// <summary>
        /// Gathers the workspace configuration options and constructs a workspace according to those options.
        /// </summary>
        internal Tuple<bool, string> BuildWorkspaceConfig()
        {
            log.Info(".Build Workspace Config.");
            // produceWorkspace is never changed, so reaching the end returns (true, empty
            // message). Every failure leaves through an earlier return or an exception.
            bool produceWorkspace = true;
            // Records whether this call created the folder, so rollback deletes only a folder made
            // here and never one that existed before.
            bool createdWorkspaceFolder = false;
            string errorMessage = string.Empty;

            // The three required inputs are checked again by value here, independently of the
            // Needs flags.
            if (WorkspacePath != string.Empty && SelectedPortal != string.Empty && WorkspaceName != string.Empty)
            {
                log.Info("Workspace name: " + WorkspaceName);
                log.Info("Workspace path: " + WorkspacePath);
                log.Info("Workspace folder: " + WorkspaceConfig.WorkspaceFolder);

                log.Info("Portal: " + SelectedPortal);



                // With the file geodatabase option, RadioFGBChecked has already set FileGDBPath to
                // the default name, so this check passes for that option.
                if (DatabaseConnectPath == string.Empty & FileGDBPath == string.Empty)
                {
                    log.Error("No database option was selected");
                    MessageBox.Show("No database option was selected.");

                    return Tuple.Create(false, "No database option was selected");
                }

                //FileGeodatabase is selected
                if (RadioFGBChecked)
                {
                    // The file geodatabase is always placed at the workspace folder plus the
                    // default name, e.g. C:\Data\Proj\RiMAP.gdb, whatever FileGDBPath the dialog
                    // held.
                    WorkspaceConfig.DbConnectionPath = string.Empty;

                    var gdbLocation = Path.Combine(WorkspaceConfig.WorkspaceFolder, fileGDBPathDefault);
                    WorkspaceConfig.FileGDBPath = gdbLocation;
                    WorkspaceConfig.DbPlatform = "FileGDB";

                    log.Info("File Geodatabase option selected for workspace. " + gdbLocation);

                }


                //Database
                if (RadioDBConnectChecked)
                {
                    // The folder must exist before the copy below, because the connection file is
                    // copied into it.
                    createdWorkspaceFolder = !Directory.Exists(WorkspaceConfig.WorkspaceFolder);
                    try
                    {
                        Directory.CreateDirectory(WorkspaceConfig.WorkspaceFolder);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Unable to create workspace folder: " + ex);
                        MessageBox.Show("An error occured while creating the workspace. Please ensure you have permission to create in the directory: " + WorkspacePath);
                        // Rethrown after the message is shown; RunSaveCommandOGTask catches it and
                        // returns 0.
                        throw;
                    }

                    WorkspaceConfig.FileGDBPath = string.Empty;

                    if (DatabaseConnectPath != string.Empty)
                    {
                        log.Info("Database connection file used as database. Copying...");

                        FileInfo originalDBFileInfo = new FileInfo(DatabaseConnectPath);
                        // The copy keeps the original file name, e.g. D:\conns\prod.sde becomes
                        // C:\Data\Proj\prod.sde. An existing file with that name is reused rather
                        // than overwritten.
                        string destPath = Path.Combine(WorkspaceConfig.WorkspaceFolder, originalDBFileInfo.Name);

                        FileInfo destFileInfor = new FileInfo(destPath);
                        if (!destFileInfor.Exists)
                        {
                            originalDBFileInfo.CopyTo(destPath);
                        }

                        WorkspaceConfig.DbConnectionPath = destPath;
                        log.Info("Database connection file destination: " + destPath);
                        // The platform is read from the copy inside the workspace, and the config
                        // and settings point at that copy, not at the original file.
                        WorkspaceConfig.DbPlatform = MainModule.GetDBPlatform(destPath);
                        log.Info("Database Platform type: " + WorkspaceConfig.DbPlatform);

                        // The platform is read from the copied file. If it is rejected, a folder
                        // created above is removed again, together with the copied file.
                        if (WorkspaceConfig.DbPlatform != "SQLServer" & WorkspaceConfig.DbPlatform != "PostgreSQL")
                        {
                            log.Error("Wrong database type: " + WorkspaceConfig.DbPlatform);
                            RemoveCreatedWorkspaceFolder(createdWorkspaceFolder);
                            return Tuple.Create(false, "Unsupported Database Platform is selected.");
                        }
                    }
                    else
                    {
                        // Execution continues, so the workspace is registered with an empty
                        // connection path and platform.
                        log.Error("Issue - the Database Connection file path is empty");
                    }
                }

                // The registry file sits in a fixed folder under the user's local application data
                // and holds the entries for all workspaces.
                string configFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\WELNENEX\RiMAP\Log\", "workspaceConfigJson.json");
                log.Debug("Config file path: " + configFilePath);
                if (BuildConfigFile(configFilePath).Item1)
                {
                    //IMPORTANT - this must happen so that the addin can see the config file.
                    MainModule.ConfigFilePath = configFilePath;
                    // Settings are persisted only after the registry has accepted the new entry.
                    PersistWorkspaceSelectionInAddIn();
                }
                else
                {
                    // A declined overwrite or a failed write removes a folder this call created.
                    // For the file geodatabase option no folder exists yet at this point, and the
                    // flag is still false.
                    RemoveCreatedWorkspaceFolder(createdWorkspaceFolder);
                    return Tuple.Create(false, "No new workspace was configured.");
                }


                // For the file geodatabase option the folder is created only after the registry
                // entry is written, so a declined overwrite leaves no folder behind.
                if (RadioFGBChecked)
                {

                    //Geodatabase case - create workspace
                    try
                    {
                        Directory.CreateDirectory(WorkspaceConfig.WorkspaceFolder);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Unable to create workspace folder: " + ex);
                        MessageBox.Show("An error occured while creating the workspace. Please ensure you have permission to create in the directory: " + WorkspacePath);
                        return new Tuple<bool, string>(false, "Unable to create workspace folder");
                    }
                }
            }
            else
            {
                log.Error("Message: A Workspace name, folder and a Portal need to be selected in order to create a RiMAP workspace.");
                MessageBox.Show("A Workspace name, folder and a Portal need to be selected in order to create a RiMAP workspace.");
                return Tuple.Create(false, "Message: A Workspace name, folder and a Portal need to be selected in order to create a RiMAP workspace.");
            }


            log.Info("_Build Workspace Config_done");
            return Tuple.Create(produceWorkspace, errorMessage);
        }

        /// <summary>
        /// Adds the new workspace information to the workspace config file. If the config file does not exist, it will build one.
        /// </summary>
        /// <param name="ConfigFile"> Provides the full path (including file name *.json) to the config file. Contains information for each workspace. </param>
        /// <returns></returns>
        private Tuple<bool, string> BuildConfigFile(string ConfigFile)
        {
            // The first read only tests whether the file holds valid JSON. A missing, empty or
            // unparseable file sets hasContent false, and the else branch then overwrites it with
            // a new registry that holds just this workspace.
            log.Info(".Build Config File. " + ConfigFile);

            bool buildSuccessful = false;
            string errorMessage = String.Empty;

            // The entry is built from WorkspaceConfig at this moment, so it carries the paths and
            // platform set earlier in BuildWorkspaceConfig.
            JObject newWorkspace = newWorkspaceJObject();
            JObject contents = new JObject();

            bool hasContent = true;
            try
            {
                using (StreamReader file1 = File.OpenText(ConfigFile))
                {
                    contents = (JObject)JToken.ReadFrom(new JsonTextReader(file1));
                }
            }
            catch (Exception)
            {
                log.Debug("No valid contents in the workspace config file.");
                hasContent = false;
            }

            if (File.Exists(ConfigFile) & hasContent)
            {
                log.Debug("File already exists.");
                using (StreamReader file1 = File.OpenText(ConfigFile))
                {
                    contents = (JObject)JToken.ReadFrom(new JsonTextReader(file1));
                    bool listContainsWorkspace = false;
                    // -to this point we have a file and the workspaces

                    List<JToken> oldWorkspaces = new List<JToken>();
                    // loop through all of the workspaces to see if we have it already
                    JArray workspaces = (JArray)contents["Workspaces"];

                    // Entries are matched on Folder only. For each match the user is asked: Yes
                    // marks the old entry for removal and No keeps it, and the flag keeps the
                    // answer to the last match. For example, a single match answered No leaves
                    // listContainsWorkspace true, so nothing is added and false is returned.
                    foreach (JToken arrayItem in workspaces)
                    {
                        //convert to a string, otherwise comparison doesn't work.
                        if (arrayItem["Folder"].ToString() == newWorkspace["Folder"].ToString())
                        {
                            log.Warn("Workspace name is already registered. Error - user cannot rewrite a workspace that has already been registered.");
                            listContainsWorkspace = true;
                            errorMessage = "This workspace has already been regsitered. Would you like to rewrite the workspace?";
                            //message user that the workspace already exists and ask if they would like to overwrite it

                            MessageBoxResult result = MessageBox.Show(errorMessage, "Already registerered", MessageBoxButton.YesNo, MessageBoxImage.Information);

                            switch (result)
                            {
                                case MessageBoxResult.Yes:
                                    log.Info("      YES -> User would like to rewrite the workspace.");
                                    listContainsWorkspace = false;
                                    oldWorkspaces.Add(arrayItem);
                                    break;

                                case MessageBoxResult.No:
                                    log.Info("      NO -> User does not want to rewrite the workspace.");
                                    // Inside the switch, continue moves on to the next array item.
                                    continue;
                            }
                        }

                    }

                    if (!listContainsWorkspace)
                    {

                        // Old entries are removed after the loop, because removing from the JArray
                        // while enumerating it would invalidate the enumerator.
                        foreach (var oldWorkspace in oldWorkspaces)
                        {
                            workspaces.Remove(oldWorkspace);
                        }

                        // this is good to go.
                        workspaces.Add(newWorkspace);
                        buildSuccessful = true;
                        log.Debug("Workspace added to config file.");
                    }
                }

                // write the file again
                using (StreamWriter file = File.CreateText(ConfigFile))
                {
                    // The file is rewritten in every case, including when the user declined and
                    // the contents are unchanged.
                    file.Write(contents.ToString());
                }
            }
            else
            {
                log.Info("No config exists - we build a brand new one and add the workspace");
                // Produces the registry shape {"Workspaces":[entry]}; the JObject copy constructor
                // wraps a copy of newWorkspace.
                JObject thedata = new JObject(new JProperty("Workspaces", new JArray(new JObject(newWorkspace))));

                using (StreamWriter file = File.CreateText(ConfigFile))
                {
                    file.Write(thedata.ToString());
                    buildSuccessful = true;
                }
            }

            log.Debug($"build passed: {buildSuccessful}, message: {errorMessage}");
            return Tuple.Create(buildSuccessful, errorMessage);
        }

        private void RemoveCreatedWorkspaceFolder(bool created)
        {
            // Does nothing unless the caller created the folder. Deletion is recursive, so it also
            // removes the copied connection file, and any failure is only logged.
            if (!created)
            {
                return;
            }
            try
            {
                Directory.Delete(WorkspaceConfig.WorkspaceFolder, true);
            }
            catch (Exception ex)
            {
                log.Error("Unable to remove workspace folder: " + ex);
            }
        }

        private JObject newWorkspaceJObject()
        {
            // Folder is the key that BuildConfigFile compares to find duplicates. Accessible is
            // written as "yes" for every new entry.
            JObject newWorkspace = new JObject
            (
                new JProperty("Name", this.WorkspaceConfig.WorkspaceName),
                new JProperty("Folder", this.WorkspaceConfig.WorkspaceFolder),
                new JProperty("GDBPath", this.WorkspaceConfig.FileGDBPath),
                new JProperty("DatabaseConnectionPath", this.WorkspaceConfig.DbConnectionPath),
                new JProperty("DatabasePlatform", this.WorkspaceConfig.DbPlatform),
                new JProperty("Portal", this.WorkspaceConfig.RegisteredPortalPath),
                new JProperty("PortalFolder", this.WorkspaceConfig.PortalFolder),
                new JProperty("Accessible", "yes")
            );

            return newWorkspace;
        }

        /// <summary>
        /// Persists workspace selection in the RiMAP AddIn settings.
        /// </summary>
        internal void PersistWorkspaceSelectionInAddIn()
        {
            log.Info(".Persist Workspace Selection in AddIn.");
            try
            {
                // Written into the add-in's user settings, which Settings.Default.Save stores
                // beyond the life of this dialog.
                Settings.Default.RiMAP_SelectedWorkspace_Name = this.WorkspaceConfig.WorkspaceName;
                Settings.Default.RiMAP_SelectedWorkspace_Path = this.WorkspaceConfig.WorkspaceFolder;

                // A file geodatabase path wins when both paths are set, but BuildWorkspaceConfig
                // empties the one not chosen, so the selected option decides. The stored name is
                // the last path segment, e.g. C:\Data\Proj\RiMAP.gdb gives RiMAP.gdb. If neither
                // path is set, the previous database path and name stay in settings.
                if (!string.IsNullOrEmpty(this.WorkspaceConfig.FileGDBPath))
                {
                    Settings.Default.RiMAP_SelectedDatabase_Path = this.WorkspaceConfig.FileGDBPath;
                    var fileInfo = new FileInfo(this.WorkspaceConfig.FileGDBPath);
                    var dbName = fileInfo.Name;
                    Settings.Default.RiMAP_SelectedDatabase_Name = dbName;
                }
                else if (!string.IsNullOrEmpty(this.WorkspaceConfig.DbConnectionPath))
                {
                    Settings.Default.RiMAP_SelectedDatabase_Path = this.WorkspaceConfig.DbConnectionPath;
                    var fileInfo = new FileInfo(this.WorkspaceConfig.DbConnectionPath);
                    var dbName = fileInfo.Name;
                    Settings.Default.RiMAP_SelectedDatabase_Name = dbName;
                }

                Settings.Default.RiMAP_Geodatabase_Platform = this.WorkspaceConfig.DbPlatform;
                Settings.Default.RiMAP_Portal_Url = this.WorkspaceConfig.RegisteredPortalPath;

                // Mirrors the selected database path into a second setting.
                Settings.Default.RiMAP_Geodatabase_Path = Settings.Default.RiMAP_SelectedDatabase_Path;

                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so BuildWorkspaceConfig still reports success
                // even if Save never ran.
                log.Error("An error occured while persisting workspace settings. This will interupt everything!: " + ex);
                return;
            }
            log.Info("_Persist Workspace Selection in AddIn_ done");
        }

        /// <summary>
        /// COPIES A DIRECTORY FROM ONE FOLDER LOCATION TO ANOTHER.
        /// </summary>
        /// <param name="sourceDir"></param>
        /// <param name="destinationDir"></param>
        /// <param name="recursive"></param>
        private static void CopyDirectory(string sourceDir, string destinationDir, bool recursive)
        {
            // Get information about the source directory
            var dir = new DirectoryInfo(sourceDir);

            // Check if the source directory exists
            if (!dir.Exists)
                throw new DirectoryNotFoundException("Source directory not found: " + dir.FullName);

            // Cache directories before we start copying
            DirectoryInfo[] dirs = dir.GetDirectories();

            // Create the destination directory
            Directory.CreateDirectory(destinationDir);

            // Get the files in the source directory and copy to the destination directory
            foreach (FileInfo file in dir.GetFiles())
            {
                // CopyTo without overwrite throws if the target file already exists, which stops
                // the copy partway through.
                string targetFilePath = Path.Combine(destinationDir, file.Name);
                file.CopyTo(targetFilePath);
            }

            // If recursive and copying subdirectories, recursively call this method
            if (recursive)
            {
                // Uses the subdirectory list taken before the destination was created, so a
                // destination inside the source is not copied into itself.
                foreach (DirectoryInfo subDir in dirs)
                {
                    string newDestinationDir = Path.Combine(destinationDir, subDir.Name);
                    // Each subdirectory is copied through the same method under its own name, so
                    // the whole tree is reproduced level by level.
                    CopyDirectory(subDir.FullName, newDestinationDir, true);
                }
            }
        }

        #endregion
    }
}
