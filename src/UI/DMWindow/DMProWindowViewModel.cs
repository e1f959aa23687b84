/*
 * Drives the Data Management window. The window compares the RiMAP projects in the open local
 * geodatabase with the contents of one folder on the selected ArcGIS portal, and offers publish,
 * sync, delete and re-import actions on that comparison. PopulateDMLists is the main refresh: it
 * loads the local configuration, rebuilds the delete list, checks publishing rights, reloads the
 * portal folder list and reads the local project table into ProjectStatuses. Choosing or typing a
 * folder name goes through DisplayItem to SetRestOfTable and PopulateDMTable2, which classify the
 * folder and build one status row per local project in PSV. The publish and sync flags steer each
 * other through their setters, and the transient SetSync flag is gathered during analysis and
 * turned into IsSyncValid in a finally block. Long operations report through a
 * CancelableProgressorSource whose callback, CancelableProgressorAction, copies value, maximum and
 * message onto the bound progress properties.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Portal;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RiMAP.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

namespace RiMAP.UI.DMWindow
{
    /// <summary>
    /// View model for the Data Management ProWindow. It derives from PropertyChangedBase, so each
    /// SetProperty call below raises change notification for the named property when the stored
    /// value actually changes.
    /// </summary>
    internal class DMProWindowViewModel : PropertyChangedBase
    {
        #region Define all req. properties
        //______Heading_______________
        private string _heading = "View Model";
        private ICommand _dropdowncmd;

        private string _riMAPSelectedFolderName;

        public string Headingvm
        {
            get => _heading;

            set => SetProperty(ref _heading, value, () => Headingvm);
        }
        public ICommand Dropdowncmd
        {
            get
            {
                return _dropdowncmd;
            }
        }

        public string RiMAPSelectedFolderName
        {
            get => _riMAPSelectedFolderName;
            set => SetProperty(ref _riMAPSelectedFolderName, value, () => RiMAPSelectedFolderName);
        }
        /// <summary>
        /// Static logger shared by every instance and reassigned from MainModule.Log each time the
        /// constructor runs.
        /// </summary>
        private static ILog log;

        /// <summary>
        /// Project status list exposed through LocalProjectStatuses. PopulateDMLists clears it on
        /// every refresh, and the property setter appends to it rather than replacing it.
        /// </summary>
        private readonly ObservableCollection<WelnenexProjectStatus> _localProjectStatuses = new ObservableCollection<WelnenexProjectStatus>();
        private readonly ReadOnlyObservableCollection<WelnenexProjectStatus> _readOnlyLocalProjectStatuses;

        /// <summary>
        /// Rows of the status table, one per local project. PopulateDMTable2 builds them.
        /// GetAppSelections, Publish, RunSync and UpdateLocalFromDM read their checkbox and
        /// availability flags.
        /// </summary>
        private readonly ObservableCollection<ProjectStatusVisDM> _PSV = new ObservableCollection<ProjectStatusVisDM>();
        private readonly ReadOnlyObservableCollection<ProjectStatusVisDM> _readOnlyPSV;

        private readonly ObservableCollection<ArcGISPortal> _portals = new ObservableCollection<ArcGISPortal>();
        private readonly ReadOnlyObservableCollection<ArcGISPortal> _readOnlyPortals;

        /// <summary>
        /// Folders of the signed-in portal user. UpdatePortalFolderList refills this list.
        /// CheckFolderName, TestFolderName and Publish look folders up in it by exact name or id,
        /// and the UI reads it through the PortalFoldersOC wrapper.
        /// </summary>
        internal readonly ObservableCollection<PortalFolder> _portalFolders = new ObservableCollection<PortalFolder>();
        private readonly ReadOnlyObservableCollection<PortalFolder> _readOnlyPortalFolders;


        /// <summary>
        /// One entry per row of the local project table. PopulateDMtable fills it after
        /// PopulateDMLists has cleared it, and PopulateDMTable2 turns each entry into a table row.
        /// </summary>
        internal ObservableCollection<WelnenexProjectStatus> ProjectStatuses = new ObservableCollection<WelnenexProjectStatus>();

        // Our Progress Collection for the UI
        private static ObservableCollection<WelnenexProject> _localProjects = new ObservableCollection<WelnenexProject>();
        /// <summary>
        /// These project collections are static, so every instance of this view model shares them
        /// through LocalProjects and PortalProjects. The local one is refilled from the local
        /// configuration. The portal one is refilled from the portal configuration, and ClearTable
        /// and PopulateDMTable2 clear it.
        /// </summary>
        private static ObservableCollection<WelnenexProject> _portalProjects = new ObservableCollection<WelnenexProject>();
        /// <summary>
        /// Instance-level local project list. PopulateDMLists points it at the static LocalProjects
        /// once the local configuration has loaded, and until then it is a separate empty
        /// collection. PopulateDMtable and PopulateDeleteList read from it.
        /// </summary>
        public ObservableCollection<WelnenexProject> localProjects = new ObservableCollection<WelnenexProject>();

        private readonly ReadOnlyObservableCollection<WelnenexProject> _readOnlyLocalProjects;
        private readonly ReadOnlyObservableCollection<WelnenexProject> _readOnlyPortalProjects;

        public ReadOnlyObservableCollection<ArcGISPortal> Portals { get { return _readOnlyPortals; } }
        public ReadOnlyObservableCollection<PortalFolder> PortalFoldersOC { get { return _readOnlyPortalFolders; } }

        internal static ObservableCollection<WelnenexProject> LocalProjects { get { return _localProjects; } }
        internal static ObservableCollection<WelnenexProject> PortalProjects { get { return _portalProjects; } }

        /// <summary>
        /// Names of projects deleted through DelSelectedProjs. That method joins them into the
        /// bullet text shown in DeletedProjectNames.
        /// </summary>
        public List<string> strDelProjs = new List<string>();
        /// <summary>
        /// Names found in the portal folder but not in the local project table. PopulateDMTable2
        /// rebuilds this list, and it feeds MissingLocalProjectNames and the sync confirmation
        /// text.
        /// </summary>
        private List<string> strProjNotLocal = new List<string>();

        /// <summary>
        /// The integer fields hold the last value and maximum pushed to the UI by
        /// CancelableProgressorAction. They start at -1, so the first callback always differs and
        /// always updates the bar.
        /// </summary>
        private int _iProgressValue = -1;
        private double _progressValue = 1;
        /// <summary>
        /// Bound maximum of the progress bar. CancelableProgressorAction raises it when a
        /// progressor overruns its declared Max.
        /// </summary>
        private int _iProgressMax = -1;
        private double _maxProgressValue = 100;
        /// <summary>
        /// Last progressor message seen, so that UpdateStatus is only reassigned when the message
        /// text changes between callbacks.
        /// </summary>
        private string _previousText = string.Empty;

        /// <summary>
        /// Stays true, which keeps import disabled, until RppItemPath is set to a path of an
        /// existing file.
        /// </summary>
        private bool _rppIsRequired = true;
        private string _rppItemPath = string.Empty;

        private string _localProjectCount = string.Empty;
        private string _portalProjectCount = string.Empty;

        /// <summary>
        /// Local configuration loaded by InitializeLocalConfigurationAsync, and portal
        /// configuration loaded by InitializePortalConfigurationAsync. The portal one is set to
        /// null at the start of each RunInitializePortal, and PopulateDMTable2 and RunSync read its
        /// dashboard data.
        /// </summary>
        internal RimapConfiguration _localConfig;
        internal RimapConfiguration _portalConfig;

        private string _homeFolderPath = string.Empty;
        private string newHomeFolderPath = string.Empty;

        private ICommand _delSelectedProjsCommand;
        private ICommand _updateLocalnotUTDCommand;
        private string _projectsToSync = string.Empty;
        private string _chosenUnits = string.Empty;

        /// <summary>
        /// Lock handed to BindingOperations.EnableCollectionSynchronization, so WPF bindings can
        /// follow collection changes made from QueuedTask worker threads.
        /// </summary>
        private readonly object _lockCollection = new object();
        private bool _localConfigInitialized = true;
        private bool _textboxEnabled = true;
        private bool _folderExists = true;

        private RelayCommand _helpDMCommand;
        private RelayCommand _refreshPortal;
        private Visibility _showPublishBanner = Visibility.Collapsed;
        private Visibility _showSyncBanner = Visibility.Collapsed;
        private Visibility _isFolderSelected = Visibility.Collapsed;
        private Visibility _isLocalConfigInvalid = Visibility.Collapsed;
        private Visibility _isPortalConfigInvalid = Visibility.Collapsed;
        private string _UpdateStatus;
        private string _updateLocalProjNameText;
        private bool _unitsEnabled = true;
        private string _errorTextNotification = string.Empty;
        private bool _isRunValid = false;
        private string _deletedProjectNames = "";
        private string _missingLocalProjectNames = "";
        private string _processingStatusText = "";
        private string _ProgressText;
        public bool _showProgress = false;
        public bool _showProgressLocalProjName = false;
        private string _dashboardUrl;
        private string _webappUrl;
        private string _fsUrl;
        private string _existingProjects = string.Empty;
        private bool _isPortalBad = true;

        /// <summary>
        /// Keyed by project GlobalID, holding 1 or 0 from the dashboard and searcher checkboxes.
        /// GetAppSelections rebuilds both before each publish and sync, and both are passed to the
        /// portal library.
        /// </summary>
        internal Dictionary<Guid, short> dctProjDashboardProjects = new Dictionary<Guid, short>();
        internal Dictionary<Guid, short> dctSearcherProjects = new Dictionary<Guid, short>();
        private Geodatabase _gdbPortal;
        /// <summary>
        /// Static, so the last folder of a chosen project file survives across instances. The
        /// setter mirrors it into MainModule.CurrentFolderDirectory.
        /// </summary>
        private static string _windowCurrentFolderDirectory;
        public Visibility _acceptInfo = Visibility.Hidden;

        /// <summary>
        /// Set to true after an import or a local update, and reset after a sync. OnWindowClosing
        /// uses it together with IsSyncValid to decide whether to warn before closing.
        /// </summary>
        private bool outstandingChanges = false;

        

        /// <summary>
        /// Sets up logging and registers the instance, wraps the collections in read-only views,
        /// and puts every banner and flag into its "nothing selected" state.
        /// </summary>
        public DMProWindowViewModel()
        {
            log = MainModule.Log;
            UtilitiesLibrary.ConfigureLogging("Data Management Table Activated");
            // Publishes this instance on MainModule so other parts of the add-in can reach the
            // live window model.
            MainModule.DMProWindow = this;
            _readOnlyLocalProjectStatuses = new ReadOnlyObservableCollection<WelnenexProjectStatus>(_localProjectStatuses);
            _readOnlyPSV = new ReadOnlyObservableCollection<ProjectStatusVisDM>(_PSV);
            _readOnlyPortalFolders = new ReadOnlyObservableCollection<PortalFolder>(_portalFolders);
            // The two project wrappers sit over the static collections, so they also show changes
            // made through any other instance.
            _readOnlyLocalProjects = new ReadOnlyObservableCollection<WelnenexProject>(LocalProjects);
            _readOnlyPortalProjects = new ReadOnlyObservableCollection<WelnenexProject>(PortalProjects);

            // Registers collection synchronization from the UI thread for the folder list and both
            // project lists, using _lockCollection.
            UtilitiesLibrary.RunOnUiThread(() =>
            {
                BindingOperations.EnableCollectionSynchronization(_readOnlyPortalFolders, _lockCollection);
                BindingOperations.EnableCollectionSynchronization(_readOnlyLocalProjects, _lockCollection);
                BindingOperations.EnableCollectionSynchronization(_readOnlyPortalProjects, _lockCollection);
            });



            GeodatabaseSelectedAnimation = Visibility.Collapsed;

            PortalSelectedAnimation = Visibility.Collapsed;

            // Hidden keeps the layout space of the invalid-local-config message, unlike the
            // Collapsed states set next to it.
            IsLocalConfigInvalid = Visibility.Hidden;
            IsPortalConfigInvalid = Visibility.Collapsed;
            IsFolderSelected = Visibility.Collapsed;
            // IsPublishValid is cleared before IsSyncValid is assigned, because the IsSyncValid
            // setter forces false whenever publish is still valid.
            IsPublishValid = false;
           IsSyncValid = false;
            NothingToSync = Visibility.Collapsed;

            DisplayItem = string.Empty;


            // The feature service name comes from saved settings and is refreshed again after each
            // successful portal configuration load.
            FSName = Settings.Default.RiMAP_FeatureService_Name;

        }

        private Visibility _showTable;
        private bool _isReadyToUpdate = false;
        private bool _isPublishValid = false;
        private bool _isSyncValid = false;
        private bool _lastProgressorTask = false;
        private string _localGDB;
        private string _replicaGDB;
        private string _fsName;
        private string _localWSPName;
        private string _localWorkspacePath;
        private string _localGDBName;
        private string _portalUrlName;
        private bool _enableDelProjects;
        private bool _displayNotifications;
        private bool _displayDeletedProjectNames;
        private bool _displayUpdateAllLocalNotUTD;
        private bool _displayMissingLocalProjectNames;
        private bool _displayProcessingStatus;
        private bool _displayErrorNotifiction;
        private bool _agolItemsAvailable;
        private string _checkFindingsText;

        /// <summary>
        /// Accumulates "sync needed" findings during InitializePortalConfigurationAsync and
        /// PopulateDMTable2. The finally block of PopulateDMTable2 converts it into IsSyncValid and
        /// then resets it.
        /// </summary>
        private bool _setSync;

        private string _userName;
        private PortalUserContent _userContent;
        private ICommand _publishCommand;
        private ICommand _syncCommand;
        private bool _isPortalGood;
        private Visibility _isPortalBadvis;
        private int _flag;

        /// <summary>
        /// Pipe-separated unit choices. ChoiceUnitsList splits this into the two entries "Metric"
        /// and "Imperial".
        /// </summary>
        private const string UnitSourceTypes = "Metric|Imperial";
        private string _rimapFolderID;
        private PortalFolder _rimapSelectedFolder;
        private PortalFolder _selectedItem;
        private string _displayItem;
        private bool _isPopupOpen;
        private Visibility _defaultTextVis;
        private Visibility _nothingToSync;
        private Visibility _animationPortalSelected;
        private Visibility _animationGeodatabaseSelected;
        /// <summary>
        /// Replaced by a new source at the start of each Publish, RunSync and RunImportForDMAsync
        /// run. OnWindowClosing reads its Status to find out whether a publish or sync is under
        /// way.
        /// </summary>
        public CancelableProgressorSource cps = new CancelableProgressorSource();
        /// <summary>
        /// Kept opposite to each other by the CreateFolder setter: true means the typed name is not
        /// an existing portal folder.
        /// </summary>
        private bool _createFolder = false;
        private bool _createFolderNot = true;
        private string _inputFolderName;

        #endregion

        #region Define public properties
        public string RiMAPFolderID
        {
            get { return _rimapFolderID; }
            set => SetProperty(ref _rimapFolderID, value, () => RiMAPFolderID);
        }
        public bool textboxEnabled
        {
            get { return _textboxEnabled; }
            set => SetProperty(ref _textboxEnabled, value, () => textboxEnabled);
        }
        /// <summary>
        /// Selecting a folder copies its ID and Name into the bound text properties and shows the
        /// table. Setting null clears only the ID, so RiMAPSelectedFolderName keeps the previous
        /// name.
        /// </summary>
        public PortalFolder RiMAPSelectedFolder
        {
            get { return _rimapSelectedFolder; }
            set
            {
                log.Debug($"RiMAPSelectedFolder changed...if null, no new folder below");
                SetProperty(ref _rimapSelectedFolder, value, () => RiMAPSelectedFolder);
                if (RiMAPSelectedFolder != null)
                {
                    log.Info("!!new folder selected : " + _rimapSelectedFolder?.ToString());
                    RiMAPFolderID = RiMAPSelectedFolder.ID;
                    RiMAPSelectedFolderName = RiMAPSelectedFolder.Name;
                    ShowTable = System.Windows.Visibility.Visible;
                }
                else
                {
                    // An empty ID makes RunInitializePortal throw and makes Publish stop for an
                    // existing folder, so later portal work needs a folder reselected first.
                    RiMAPFolderID = string.Empty;
                    log.Debug("RiMAPSelectedFolder set to null...");
                }
            }

        }
        /// <summary>
        /// Selecting a folder from the list routes through DisplayItem, which runs the folder check
        /// and rebuilds the table. A null selection is stored but triggers nothing else.
        /// </summary>
        public PortalFolder SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                SetProperty(ref _selectedItem, value, () => SelectedItem);
                if (SelectedItem != null)
                {
                    // The folder is assigned before DisplayItem, so RiMAPSelectedFolderName
                    // already equals the name and the DisplayItem setter skips selecting it a
                    // second time.
                    RiMAPSelectedFolder = SelectedItem;
                    DisplayItem = SelectedItem.Name;

                    // Layers remembered on MainModule belong to the previous folder, so they are
                    // dropped on each new selection.
                    MainModule.FSlayers.Clear();

                    AcceptInfo = Visibility.Hidden;
                }
            }

        }

        public bool folderExists
        {
            get { return _folderExists; }
            set => SetProperty(ref _folderExists, value, () => folderExists);
        }
        /// <summary>
        /// Text of the folder box, either picked or typed. An existing folder name selects that
        /// folder and rebuilds the table from the portal. A new name switches to create-folder mode
        /// with InputFolderName set and no portal read. An empty value resets the selection and
        /// hides the table.
        /// </summary>
        public string DisplayItem
        {
            get => _displayItem;
            set
            {
                SetProperty(ref _displayItem, value, () => DisplayItem);

                log.Debug($"Dispaly Item / Folder Name: {DisplayItem}.");
                // Any change closes the dropdown popup.
                IsPopupOpen = false;

                if (!string.IsNullOrEmpty(DisplayItem))
                {
                    DefaultTextVis = Visibility.Collapsed;

                    // CheckFolderName also sets CreateFolder, which in turn toggles
                    // CreateFolderNot and the portal banner.
                    folderExists = CheckFolderName(DisplayItem);
                    if (folderExists)
                    {
                        log.Debug("Folder already exists");
                        // Reselection only happens when the typed name differs from the current
                        // folder. This avoids a second SetRestOfTable through SelectedItem.
                        if (RiMAPSelectedFolderName != DisplayItem)
                        {
                            // CheckFolderName has just found at least one folder with this name,
                            // so this returns the first match in list order.
                            RiMAPSelectedFolder = PortalFoldersOC.Where(X => X.Name == DisplayItem).FirstOrDefault();
                            MainModule.FSlayers.Clear();
                        }

                        SetRestOfTable();
                    }
                    else
                    {
                        // For a new name, the ID and name are blanked so no portal read happens.
                        // The typed text becomes the name of the folder Publish will create.
                        log.Debug("folder doesnt exist -> create new folder");
                        RiMAPFolderID = string.Empty;
                        RiMAPSelectedFolderName = string.Empty;
                        InputFolderName = DisplayItem;
                        SetRestOfTable();
                    }
                }
                else
                {
                    // Clearing the box also clears the selected folder and every portal-derived
                    // flag and link, through ClearTable.
                    log.Debug("Empty display item");
                    RiMAPSelectedFolder = null;
                    ClearTable();
                    ShowTable = System.Windows.Visibility.Collapsed;
                    DefaultTextVis = Visibility.Visible;
                }
            }

        }
        /// <summary>
        /// Exact, case-sensitive name match against the loaded folder list. As a side effect it
        /// sets CreateFolder to the opposite of the result.
        /// </summary>
        internal bool CheckFolderName(string displayItem)
        {
            try
            {
                if (PortalFoldersOC.Where(X => X.Name == displayItem).FirstOrDefault() != null)
                {
                    CreateFolder = false;
                    return true;
                }
                else
                {
                    CreateFolder = true;
                    return false;
                }
            }
            catch
            {
                // An exception inside the lookup reports the folder as not existing and leaves
                // CreateFolder unchanged.
                return false;
            }
        }

        /// <summary>
        /// After a refresh has reloaded the folder list, this reselects the folder whose name
        /// matches RiMAPSelectedFolderName. It does nothing if a folder is already selected or the
        /// list is empty.
        /// </summary>
        public void ResetFolderListAfterCreate()
        {
            log.Debug($"...Reset Folder List After Create...");
            if (SelectedItem != null) return;
            if (PortalFoldersOC.Count == 0) return;
            // The loop does not stop at the first hit, so with duplicate names the last matching
            // folder becomes SelectedItem.
            foreach (PortalFolder folder in PortalFoldersOC)
            {
                if (RiMAPSelectedFolderName == folder.Name)
                {
                    SelectedItem = folder; ;
                }

            }
        }
        public bool IsPopupOpen
        {
            get { return _isPopupOpen; }
            set
            {
                SetProperty(ref _isPopupOpen, value, () => IsPopupOpen);
            }
        }
        public Visibility DefaultTextVis
        {
            get { return _defaultTextVis; }
            set => SetProperty(ref _defaultTextVis, value, () => DefaultTextVis);
        }
        public bool IsReadyToUpdate
        {
            get { return _isReadyToUpdate; }
            set => SetProperty(ref _isReadyToUpdate, value, () => IsReadyToUpdate);
        }

        /// <summary>
        /// Turning publish on enables the units choice, shows the publish banner and clears
        /// AGOLItemsAvailable. Turning it off disables units and hides the banner.
        /// </summary>
        public bool IsPublishValid
        {
            get { return _isPublishValid; }
            set
            {
                SetProperty(ref _isPublishValid, value, () => IsPublishValid);
                log.Info($"ISPUBLISH changed to {IsPublishValid}");
                if (IsPublishValid)
                {
                    UnitsEnabled = true;
                    ShowPublishBanner = Visibility.Visible;
                    AGOLItemsAvailable = false;
                }
                else
                {
                    UnitsEnabled = false;
                    ShowPublishBanner = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// While IsPublishValid is true, every assignment stores false and leaves ShowSyncBanner as
        /// it was. Otherwise the value is stored and the sync banner follows it.
        /// </summary>
        public bool IsSyncValid
        {
            get { return _isSyncValid; }
            set
            {
                // Example: with IsPublishValid true, IsSyncValid = true stores false. After
                // IsPublishValid = false, the same assignment stores true and shows the banner.
                if (IsPublishValid)
                {
                    log.Debug($" IsPublishValid is true so IsSyncValid can only be set to FALSE.");
                    SetProperty(ref _isSyncValid, false, () => IsSyncValid);
                    return;
                }
                else
                {
                    SetProperty(ref _isSyncValid, value, () => IsSyncValid);

                    log.Debug($"SYNC VALID CHANGED TO " + IsSyncValid.ToString());

                    if (IsSyncValid)
                    {
                        ShowSyncBanner = Visibility.Visible;
                    }
                    else
                    {
                        ShowSyncBanner = Visibility.Collapsed;
                    }
                }
            }
        }
        public Visibility ShowPublishBanner
        {
            get { return _showPublishBanner; }
            set => SetProperty(ref _showPublishBanner, value, () => ShowPublishBanner);
        }
        public Visibility ShowSyncBanner
        {
            get { return _showSyncBanner; }
            set => SetProperty(ref _showSyncBanner, value, () => ShowSyncBanner);
        }
        public Visibility IsLocalConfigInvalid
        {
            get { return _isLocalConfigInvalid; }
            set => SetProperty(ref _isLocalConfigInvalid, value, () => IsLocalConfigInvalid);
        }
        public Visibility IsFolderSelected
        {
            get { return _isFolderSelected; }
            set => SetProperty(ref _isFolderSelected, value, () => IsFolderSelected);
        }
        public Visibility NothingToSync
        {
            get { return _nothingToSync; }
            set => SetProperty(ref _nothingToSync, value, () => NothingToSync);

        }
        public Visibility PortalSelectedAnimation
        {
            get { return _animationPortalSelected; }
            set => SetProperty(ref _animationPortalSelected, value, () => PortalSelectedAnimation);
        }
        public Visibility GeodatabaseSelectedAnimation
        {
            get { return _animationGeodatabaseSelected; }
            set => SetProperty(ref _animationGeodatabaseSelected, value, () => GeodatabaseSelectedAnimation);
        }
        public Visibility ShowTable
        {
            get { return _showTable; }
            set => SetProperty(ref _showTable, value, () => ShowTable);
        }
        public string FSName
        {
            get { return _fsName; }
            set => SetProperty(ref _fsName, value, () => FSName);
        }
        public string PortalProjectCount
        {
            get { return _portalProjectCount; }
            set => SetProperty(ref _portalProjectCount, value, () => PortalProjectCount);
        }
        public string LocalProjectCount
        {
            get { return _localProjectCount; }
            set => SetProperty(ref _localProjectCount, value, () => LocalProjectCount);
        }
        /// <summary>
        /// Mirrors the chosen unit system into MainModule.ChosenUnits for code outside this window.
        /// </summary>
        public string ChosenUnits
        {
            get { return _chosenUnits; }
            set
            {
                SetProperty(ref _chosenUnits, value, () => ChosenUnits);
                MainModule.ChosenUnits = ChosenUnits;
                log.Debug($"Display units chosen: {ChosenUnits}");
            }
        }

        /// <summary>
        /// Read by the view to enable or disable the import action. Only the RppItemPath setter
        /// changes it here.
        /// </summary>
        public bool RppIsRequired
        {
            get { return _rppIsRequired; }
            set => SetProperty(ref _rppIsRequired, value, () => RppIsRequired);
        }

        public bool IsRunValid
        {
            get
            {
                log.Info("Valid RUN changed to : " + _isRunValid.ToString());
                return _isRunValid;
            }
            set => SetProperty(ref _isRunValid, value, () => IsRunValid);
        }

        /// <summary>
        /// Setting a project file path also sets MainModule.MainRppItemPath and ImportMode "DMtab".
        /// If the file exists, its directory becomes WindowCurrentFolderDirectory and RppIsRequired
        /// turns false; any other path sets RppIsRequired to true.
        /// </summary>
        public string RppItemPath
        {
            get { return _rppItemPath; }
            set
            {
                SetProperty(ref _rppItemPath, value, () => RppItemPath);
                log.Info($"Path to Rpp Item in DMwindow: " + RppItemPath);
                MainModule.MainRppItemPath = RppItemPath;
                MainModule.ImportMode = "DMtab";

                //CHECK IF RPP IS REQUIRED -> just to enable import button or not.
                if (File.Exists(value))
                {
                    if (_rppItemPath == null || _rppItemPath == "")
                    {
                        SetProperty(ref _rppIsRequired, true, () => RppIsRequired);
                    }
                    else
                    {
                        WindowCurrentFolderDirectory = Path.GetDirectoryName(_rppItemPath);
                        SetProperty(ref _rppIsRequired, false, () => RppIsRequired);
                    }

                }
                else
                {
                    SetProperty(ref _rppIsRequired, true, () => RppIsRequired);
                }
            }

        }
        /// <summary>
        /// Backed by a static field and copied to MainModule.CurrentFolderDirectory on every set.
        /// </summary>
        internal string WindowCurrentFolderDirectory
        {
            get { return _windowCurrentFolderDirectory; }
            set
            {
                SetProperty(ref _windowCurrentFolderDirectory, value, () => WindowCurrentFolderDirectory);
                MainModule.CurrentFolderDirectory = _windowCurrentFolderDirectory;
                log.Info("The Current Folder Directory form Dockpane is: " + WindowCurrentFolderDirectory);
                log.Info("The Current Folder Directory form Main Module is: " + MainModule.CurrentFolderDirectory);
            }
        }
        public string FeatureServiceLink
        {
            get { return _fsUrl; }
            set => SetProperty(ref _fsUrl, value, () => FeatureServiceLink);
        }
        public string LocalGDBPath
        {
            get { return _localGDB; }
            set => SetProperty(ref _localGDB, value, () => LocalGDBPath);
        }
        public string LocalWSPName
        {
            get { return _localWSPName; }
            set => SetProperty(ref _localWSPName, value, () => LocalWSPName);
        }
        public string LocalWorkspaceToolTip
        {
            get { return _localWorkspacePath; }
            set => SetProperty(ref _localWorkspacePath, value, () => LocalWorkspaceToolTip);
        }
        public string LocalGDBName
        {
            get { return _localGDBName; }
            set => SetProperty(ref _localGDBName, value, () => LocalGDBName);
        }
        public string ReplicaGDBPath
        {
            get { return _replicaGDB; }
            set => SetProperty(ref _replicaGDB, value, () => ReplicaGDBPath);
        }
        public string PortalUrlName
        {
            get { return _portalUrlName; }
            set => SetProperty(ref _portalUrlName, value, () => PortalUrlName);
        }
        public string WebApplicationUrl
        {
            get { return _webappUrl; }
            set => SetProperty(ref _webappUrl, value, () => WebApplicationUrl);
        }

        /// <summary>
        /// When true, CancelableProgressorAction reports the bar as full. This setter raises the
        /// change notification even if the value did not change.
        /// </summary>
        public bool LastProgressorTask
        {
            get { return _lastProgressorTask; }
            set
            {
                _lastProgressorTask = value;
                NotifyPropertyChanged(nameof(LastProgressorTask));
            }
        }
        public string DashboardUrl
        {
            get { return _dashboardUrl; }
            set => SetProperty(ref _dashboardUrl, value, () => DashboardUrl);
        }
        public Visibility IsPortalConfigInvalid
        {
            get { return _isPortalConfigInvalid; }
            set => SetProperty(ref _isPortalConfigInvalid, value, () => IsPortalConfigInvalid);
        }
        public string ProgressText
        {
            get { return _ProgressText; }
            set => SetProperty(ref _ProgressText, value, () => ProgressText);
        }
        public double MaxProgressValue
        {
            get { return _maxProgressValue; }
            set => SetProperty(ref _maxProgressValue, value, () => MaxProgressValue);
        }
        public double ProgressValue
        {
            get { return _progressValue; }
            set => SetProperty(ref _progressValue, value, () => ProgressValue);
        }
        public string UpdateLocalProjNameText
        {
            get { return _updateLocalProjNameText; }
            set => SetProperty(ref _updateLocalProjNameText, value, () => UpdateLocalProjNameText);
        }
        public string UpdateStatus
        {
            get { return _UpdateStatus; }
            set => SetProperty(ref _UpdateStatus, value, () => UpdateStatus);
        }

        public bool ShowProgressLocalProjName
        {
            get { return _showProgressLocalProjName; }
            set => SetProperty(ref _showProgressLocalProjName, value, () => ShowProgressLocalProjName);
        }
        public bool ShowProgress
        {
            get { return _showProgress; }
            set => SetProperty(ref _showProgress, value, () => ShowProgress);
        }
        public bool EnableDelProjects
        {
            get { return _enableDelProjects; }
            set => SetProperty(ref _enableDelProjects, value, () => EnableDelProjects);
        }
        public bool UnitsEnabled
        {
            get { return _unitsEnabled; }
            set => SetProperty(ref _unitsEnabled, value, () => UnitsEnabled);
        }
        public bool DisplayNotifications
        {
            get { return _displayNotifications; }
            set
            {
                log.Debug($"yyyyyyyyyyyyyyyyyyyyyy DisplayNotifictation = " + _displayNotifications.ToString());
                SetProperty(ref _displayNotifications, value, () => DisplayNotifications);
            }
        }
        /// <summary>
        /// Switching the deleted-names notice off recomputes the aggregate DisplayNotifications
        /// from the three notice flags.
        /// </summary>
        public bool DisplayDeletedProjectNames
        {
            get { return _displayDeletedProjectNames; }
            set
            {
                log.Debug($"zzzzzzzzzzzzzzz DisplayDeletedProjectNames = " + _displayDeletedProjectNames.ToString());
                SetProperty(ref _displayDeletedProjectNames, value, () => DisplayDeletedProjectNames);
                if (!_displayDeletedProjectNames)
                {
                    SetNotificationsVisibility("set DisplayDeletedProjectNames to false");
                }

            }
        }
        /// <summary>
        /// Setting this to true forces DisplayNotifications to false, and setting it to false
        /// leaves DisplayNotifications alone. The aggregate is recomputed later by
        /// SetNotificationsVisibility.
        /// </summary>
        public bool DisplayUpdateAllLocalNotUTD
        {
            get { return _displayUpdateAllLocalNotUTD; }
            set
            {
                SetProperty(ref _displayUpdateAllLocalNotUTD, value, () => DisplayUpdateAllLocalNotUTD);
                if (_displayUpdateAllLocalNotUTD)
                {
                   
                    DisplayNotifications = false;
                }
            }
        }
        /// <summary>
        /// Every assignment, true or false, recomputes DisplayNotifications through
        /// SetNotificationsVisibility.
        /// </summary>
        public bool DisplayMissingLocalProjectNames
        {
            get { return _displayMissingLocalProjectNames; }
            set
            {
                SetProperty(ref _displayMissingLocalProjectNames, value, () => DisplayMissingLocalProjectNames);
                SetNotificationsVisibility($"set DisplayMissingLocalProjectNames true or false: " + value.ToString());
            }
        }
        public bool DisplayProcessingStatus
        {
            get { return _displayProcessingStatus; }
            set => SetProperty(ref _displayProcessingStatus, value, () => DisplayProcessingStatus);
        }
        public bool DisplayErrorNotifiction
        {
            get { return _displayErrorNotifiction; }
            set => SetProperty(ref _displayErrorNotifiction, value, () => DisplayErrorNotifiction);
        }
        public string ErrorTextNotification
        {
            get { return _errorTextNotification; }
            set => SetProperty(ref _errorTextNotification, value, () => ErrorTextNotification);
        }

        /// <summary>
        /// False after a failed or null local configuration load. It is set back to true at the
        /// start of each InitializeLocalConfigurationAsync run.
        /// </summary>
        public bool LocalConfigInitialized
        {
            get
            {
                return _localConfigInitialized;
            }
            set
            {

                log.Debug($"Change on the local config initialize to {value}");
                SetProperty(ref _localConfigInitialized, value, () => LocalConfigInitialized);

            }
        }

        public string DeletedProjectNames
        {
            get { return _deletedProjectNames; }
            set => SetProperty(ref _deletedProjectNames, value, () => DeletedProjectNames);
        }
        public string MissingLocalProjectNames
        {
            get { return _missingLocalProjectNames; }
            set => SetProperty(ref _missingLocalProjectNames, value, () => MissingLocalProjectNames);
        }

        public string ProcessingStatusText
        {
            get { return _processingStatusText; }
            set => SetProperty(ref _processingStatusText, value, () => ProcessingStatusText);
        }
        public bool AGOLItemsAvailable
        {
            get { return _agolItemsAvailable; }
            set
            {
                log.Debug("AGOLItemsAvailable changed to: " + value.ToString());
                SetProperty(ref _agolItemsAvailable, value, () => AGOLItemsAvailable);
            }
        }
        public string ExistingProjects
        {
            get { return _existingProjects; }
            set => SetProperty(ref _existingProjects, value, () => ExistingProjects);
        }

        /// <summary>
        /// Transient "sync needed" marker. Any analysis step that finds a difference sets it, and
        /// the finally block of PopulateDMTable2 reads it and then resets it.
        /// </summary>
        internal bool SetSync
        {
            get { return _setSync; }
            set => SetProperty(ref _setSync, value, () => _setSync);
        }
        public string UserName
        {
            get { return _userName; }
            set => SetProperty(ref _userName, value, () => UserName);
        }
        public PortalUserContent UserContentTL
        {
            get { return _userContent; }
            set => SetProperty(ref _userContent, value, () => UserContentTL);
        }
        /// <summary>
        /// Assigning a collection appends its items to _PSV instead of replacing the bound
        /// instance.
        /// </summary>
        public ObservableCollection<ProjectStatusVisDM> PSV
        {
            get { return _PSV; }
            set
            {
                foreach (var v in value)
                {
                    _PSV.Add(v);
                }
            }
        }
        /// <summary>
        /// A new RelayCommand is built on each read. Its parameter is expected to be the ProWindow,
        /// which gets a DialogResult and is closed.
        /// </summary>
        public ICommand CmdOk
        {
            get
            {
                return new RelayCommand(proWindow => { (proWindow as ProWindow).DialogResult = true; (proWindow as ProWindow).Close(); }, () => { return true; });
            }
        }
        public ICommand CmdCancel
        {
            get
            {
                return new RelayCommand(proWindow => { (proWindow as ProWindow).DialogResult = false; (proWindow as ProWindow).Close(); }, () => { return true; });
            }
        }
        /// <summary>
        /// Created on first read and then reused. Exceptions raised while Publish runs up to its
        /// first await are logged here.
        /// </summary>
        public ICommand PublishCommand
        {
            get
            {
                if (_publishCommand == null)
                {
                    _publishCommand = new RelayCommand(() =>
                    {
                        try
                        {
                            Publish();
                        }
                        catch (Exception e)
                        {
                            log.Error("An error was caught on PUBLISH in DM window. " + e);
                        }
                    },
                    () => true);
                }

                return _publishCommand;
            }
        }
        /// <summary>
        /// Built lazily and reused, like PublishCommand. The command is always executable, and
        /// RunSync itself decides whether to ask for confirmation.
        /// </summary>
        public ICommand SyncCommand
        {
            get
            {
                if (_syncCommand == null)
                {
                    _syncCommand = new RelayCommand(() =>
                    {
                        try
                        {
                            RunSync();
                        }
                        catch (Exception e)
                        {
                            log.Error("An error was caught on PUBLISH in DM window. " + e);
                        }
                    },
                    () => true);
                }
                return _syncCommand;
            }
        }
        /// <summary>
        /// Deletes every project checked in the delete list, then refreshes the window through
        /// DelSelectedProjs.
        /// </summary>
        public ICommand DelSelectedProjsCommand
        {
            get
            {
                if (_delSelectedProjsCommand == null)
                {
                    _delSelectedProjsCommand = new RelayCommand(() =>
                    {
                        DelSelectedProjs();
                    },
                    () =>
                    {
                        return true;
                    });
                }
                return _delSelectedProjsCommand;
            }
        }
        public ICommand HelpDMCommand
        {
            get
            {
                if (_helpDMCommand == null)
                {
                    _helpDMCommand = new RelayCommand(() =>
                    {
                        OpenHelp();
                    },
                    () =>
                    {
                        return true;
                    });
                }
                return _helpDMCommand;
            }
        }
        /// <summary>
        /// Re-imports every local project whose project file is newer than its imported copy. See
        /// UpdateLocalFromDM.
        /// </summary>
        public ICommand UpdateLocalnotUTDCommand
        {
            get
            {
                if (_updateLocalnotUTDCommand == null)
                {
                    _updateLocalnotUTDCommand = new RelayCommand(() =>
                    {
                        UpdateLocalFromDM();
                    },
                    () =>
                    {
                        return true;
                    });
                }
                return _updateLocalnotUTDCommand;
            }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Loads the RiMAP configuration associated with the open local geodatabase.
        /// </summary>
        internal async Task InitializeLocalConfigurationAsync()
        {
            // Validates that a local geodatabase exists, fills the path and name properties, loads
            // the local configuration on a QueuedTask and copies its projects into the static
            // LocalProjects. It flags the configuration invalid on a null result or on any
            // exception.
            log.Info("...Initialize Local Configuration Async on DM..." + LocalConfigInitialized.ToString());

            NothingToSync = Visibility.Collapsed;
            IsPortalConfigInvalid = Visibility.Collapsed;
            LocalConfigInitialized = true;

            GeodatabaseSelectedAnimation = Visibility.Visible;

            try
            {
                // An empty path or a pending new geodatabase stops here with a message, before any
                // project list is touched. LocalConfigInitialized stays true on this path.
                if (MainModule.GeodatabasePath == string.Empty || MainModule.FlagCreateNewGdb == true)
                {
                    log.Info("The RiMAP local geodatabase path has not been set");
                    MessageBox.Show("A RiMAP geodatabase has not been created yet for workspace: " + MainModule.WorkspaceName +
                    ".\nImport a RiPROCESS project into RiMAP before you can manage the data.", "No Data", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                LocalWSPName = MainModule.WorkspaceName;
                LocalGDBPath = MainModule.GeodatabasePath;

                LocalWorkspaceToolTip = $"Location: {MainModule.WorkspaceFolder}\nLocal Database: {MainModule.SelectedDatabaseName}";
                LocalGDBName = MainModule.SelectedDatabaseName;

                // The replica geodatabase path is derived from the current project home folder,
                // for example a home folder of C:\Work gives C:\Work\Replica.gdb.
                ReplicaGDBPath = CoreModule.CurrentProject.HomeFolderPath + @"\Replica.gdb";

                PortalUrlName = MainModule.SelectedPortal.PortalUri.ToString();

                // The configuration task is waited on with .Result inside the worker thread, so
                // _localConfig is assigned before the await returns.
                await QueuedTask.Run(() =>
                {
                    LocalProjects.Clear();
                    _localConfig = UtilitiesLibrary.GetLocalConfigurationAsync(LocalGDBPath).Result;
                });

                // A null configuration stops here. IsLocalConfigInvalid is shown and
                // LocalConfigInitialized is set to false, so callers can tell the load failed.
                if (_localConfig == null)
                {
                    log.Warn($"Publish cannot be initialized. The RiMAP local configuration is INVALID.");
                    IsLocalConfigInvalid = Visibility.Visible;
                    LocalConfigInitialized = false;
                    return;
                }

                // LocalProjects was cleared inside the QueuedTask, so after this loop it holds
                // exactly the projects of the new configuration.
                foreach (var _p in _localConfig.Projects)
                {
                    LocalProjects.Add(_p);
                }

                log.Debug("     2The local config is set up. The projects are being added...");
                log.Debug("     2Current number in LocalProjects " + LocalProjects.Count().ToString());
                log.Debug("     The local config is set up. The projects are being added...");
                log.Debug("     Current number in LocalProjects " + LocalProjects.Count().ToString());
                // The heading text counts the loaded projects, for example three projects give
                // "Projects (3)".
                LocalProjectCount = "Projects (" + LocalProjects.Count.ToString() + ")";
                IsLocalConfigInvalid = Visibility.Collapsed;
                if (RiMAPSelectedFolder != null)
                {
                    log.Debug("RiMAPSelectedFolder: " + RiMAPSelectedFolder.Name);
                }
                else
                {
                    log.Debug("RiMAPSelectedFolder is NULL!");
                }
                LocalConfigInitialized = true;
            }
            catch (Exception ex)
            {
                log.Error("Error caught on InitializeLocalConfigurationAsync: " + ex);
                IsLocalConfigInvalid = Visibility.Visible;
                LocalConfigInitialized = false;
            }

            GeodatabaseSelectedAnimation = Visibility.Collapsed;
            log.Info("___Initialize Local Configuration Async___ done " + LocalProjects.Count().ToString());
        }

        /// <summary>
        /// Classifies the selected portal folder from the items it holds. No RiMAP items sets up
        /// publishing, a full set loads the portal configuration and sets up sync, and anything
        /// else is an error. Failures are logged, sometimes acted on, and always rethrown to
        /// GetPortalStatus.
        /// </summary>
        public async Task RunInitializePortal(ArcGISPortal selectedPortal)
        {
            log.Debug("..Run Initialize Portal..");
            // This progressor is local, so OnWindowClosing, which reads the cps field, does not
            // see its status.
            CancelableProgressorSource cps = new CancelableProgressorSource(CancelableProgressorAction);
            CancelableProgressor cp = cps.Progressor;
            try
            {
                // Initialize the RiMAP configuration associated with the current portal folder contents.
                _portalConfig = null;

                await QueuedTask.Run(async () =>
                {
                    await PortalLibrary.GetPortalType(MainModule.SelectedPortal);
                    log.Debug($"fortest RiMAPFolderID: " + RiMAPFolderID + " folder name: " + RiMAPSelectedFolderName);
                    
                    // Without a folder ID there is nothing to read. The OperationCanceledException
                    // thrown here is rethrown as a new one by the catch below.
                    if (string.IsNullOrEmpty(RiMAPFolderID))
                    {
                        log.Error("There is no folder ID. Something went wrong on the folder selection.");
                        throw new OperationCanceledException("No folder ID found");
                    }
                    var userContent = await MainModule.SelectedPortal.GetUserContentAsync(UserName, RiMAPFolderID);
                    var FolderContent = userContent.PortalItems;

                    log.Debug($"User folder content count {FolderContent.Count()}");
                    // The count check decides the mode. Only the two named statuses are accepted,
                    // and every other result goes to SetErrorConfiguration.
                    var rimapItemCount = UtilitiesLibrary.CheckForRiMAPItems(FolderContent);
                    switch (rimapItemCount)
                    {
                        // An empty RiMAP folder means publish: the portal banner shows, publish is
                        // set before sync, and the portal project list is emptied.
                        case RimapCheckFolderStatus.NoRiMAPItems: // Publish.
                            log.Debug("Check folder found no rimap items -> set up for Publish");
                            IsPortalConfigInvalid = Visibility.Visible;
                            IsPublishValid = true;
                            IsSyncValid = false;
                            
                            PortalProjects.Clear();
                            break;

                        // A complete item set means sync. InitializePortalConfigurationAsync then
                        // loads the portal projects and may switch sync off again when nothing
                        // differs.
                        case RimapCheckFolderStatus.FullRiMAPItems: // Synchronize.
                            IsPublishValid = false;
                            IsSyncValid = true;
                            await InitializePortalConfigurationAsync(UserContentTL, FolderContent, cp);
                            break;

                        // Partial or unexpected item sets clear both modes and throw with a marker
                        // message.
                        default:
                            SetErrorConfiguration();
                            break;

                    }

                    // The message text "incorrect number of items" is matched word for word by the
                    // catch below, so the two strings must stay identical.
                    void SetErrorConfiguration()
                    {
                        IsPublishValid = false;
                        IsSyncValid = false;
                        throw new Exception("incorrect number of items");

                    }
                });

            }
            catch (OperationCanceledException oc)
            {
                // Cancellation is rethrown with a new message. PopulateDMTable2 catches it through
                // GetPortalStatus and raises its own OperationCanceledException.
                log.Error($"     CAUGHT CANCEL ON RUN INITALIZE");
                throw new OperationCanceledException("  we've caught the cancel on the Run Initialize");

            }
            catch (HttpRequestException e)
            {
                // HTTP failures reset every portal-derived flag and link through ClearTable before
                // being rethrown.
                log.Error("Http Request Exception Error caught on Run Initializal Portal." + e.ToString());
                ClearTable();
                throw;
            }
            catch (Exception ex)
            {
                // The handling is chosen by exception message text, matching the strings thrown in
                // SetErrorConfiguration and in InitializePortalConfigurationAsync.
                switch (ex.Message)
                {
                    case "incorrect number of items":
                        log.Error("Incorrect number of items in portal. ");
                        System.Windows.MessageBox.Show("Something went wrong in the folder selection. Please try again.");
                        throw;
                    // A platform mismatch drops the folder selection, re-enables the folder box
                    // and starts a full PopulateDMLists refresh before rethrowing.
                    case "Database platform mismatch":
                        RiMAPSelectedFolder = null;
                        textboxEnabled = true;
                        SelectedItem = null;
                        PopulateDMLists();
                        throw;
                    default:
                        log.Error("Error caught on Run Initialize Portal: " + ex.ToString());
                        throw;
                }
            }
            log.Debug("__Run Initialize Portal__done");
        }

        public string ProjectsToSync
        {
            get { return _projectsToSync; }
            set => SetProperty(ref _projectsToSync, value, () => ProjectsToSync);
        }

        /// <summary>
        /// Loads the RiMAP configuration associated with the web map or web scene in scope.  If the configuration
        /// is found to be valid, the portal content is then checked for compatibility with the local geodatabase.
        /// </summary>
        /// <param name="userContent"></param>
        /// <param name="FolderContent"></param>
        /// <param name="cp"></param>
        /// <returns></returns>
        private async Task InitializePortalConfigurationAsync(PortalUserContent userContent, IReadOnlyList<PortalItem> FolderContent, CancelableProgressor cp)
        {
            // Resets portal-derived state, loads the portal configuration for the selected folder
            // and, if it holds projects, compares it with the local configuration to decide
            // between sync and "nothing to sync". A null configuration switches to publish mode
            // instead. The progressor is advanced once at the start and once in finally.
            log.Info($"...~~~ Initialize Portal Configuration Async~~~...");
            cp.Message = "Configuring AGOL Portal...";
            cp.Value += 1;
            PortalSelectedAnimation = Visibility.Visible;
            IsPublishValid = false;
            IsSyncValid = false;
            NothingToSync = Visibility.Collapsed;
            PortalProjects.Clear();
            DashboardUrl = string.Empty;
            FeatureServiceLink = string.Empty;
            WebApplicationUrl = string.Empty;
            // Units fall back to Metric on every portal load, and MainModule.ChosenUnits is
            // updated through the setter.
            ChosenUnits = "Metric";

            try
            {
                log.Debug($"in initialize portal...going to get gdb...");
                try
                {
                    // A null result means the folder has no usable configuration and leads to the
                    // publish setup in the else branch below.
                    var taskGetPortalConfiguration = UtilitiesLibrary.GetPortalConfigurationAsync(MainModule.SelectedPortal, RiMAPFolderID, userContent, FolderContent);

                    await taskGetPortalConfiguration;
                    if (taskGetPortalConfiguration.Result != null)
                    {
                        _portalConfig = taskGetPortalConfiguration.Result;
                        log.Debug($"DM RiMAP portal config RiMAP folder id is : {_portalConfig.RiMAPFolderID} vs already: {RiMAPFolderID}");

                        PortalProjects.Clear();
                        foreach (var _p in _portalConfig.Projects)
                        {
                            PortalProjects.Add(_p);
                        }

                        PortalProjectCount = "Projects (" + PortalProjects.Count.ToString() + ")";

                        log.Debug($"Portal project count:: " + PortalProjectCount);

                        DashboardUrl = _portalConfig.ProjectsDashboardUrl;
                       // The feature service link comes from saved settings, while the dashboard
                       // and web app links come from the loaded configuration.
                       FeatureServiceLink = RiMAP.Properties.Settings.Default.RiMAP_FeatureService_Link;

                        WebApplicationUrl = _portalConfig.SearcherWebAppUrl;
                        log.Debug($"The usable URLS: dashboard: {DashboardUrl}");
                        log.Debug($"the saved url: dashboard: {Settings.Default.RiMAP_ProjectsDashboard_Link}");

                        // Starts as "in sync". Any difference found below sets it to false and is
                        // recorded in lstSyncFindings.
                        var snyc_check = true;


                        //local vs portal number of records (count)
                        if (_portalConfig.Projects.Count > 0)
                        {
                            // Each local project is paired by name with a portal project. Dates
                            // and trajectory counts are compared, matched names go into
                            // ExistingProjects and unmatched names into ProjectsToSync.
                            log.Debug("analyzing Local vs Portal...");
                            var lstSyncFindings = new List<string>();
                            ProjectsToSync = string.Empty;
                            ExistingProjects = string.Empty;

                            foreach (var p in LocalProjects)
                            {
                                WelnenexProject prj = null;
                                // The inner loop does not break, so if several portal projects
                                // share a name, the last one is used for the comparison.
                                foreach (var portProj in PortalProjects)
                                {
                                    if (portProj.ProjectName == p.ProjectName)
                                    {
                                        prj = portProj;
                                    }
                                }
                                if (prj != null)
                                {
                                    // Counts mismatches for this project. Only a project with zero
                                    // mismatches is listed here as existing, while a mismatched
                                    // one was already listed by the branches above.
                                    var differences = 0;
                                    //compare date time
                                    if (p.RppLastModifiedDateTime != prj.RppLastModifiedDateTime)
                                    {
                                        differences++;
                                        log.Debug($"    [1] Sync check not succeeded because: rpp last mod dates are different {p.ProjectName}");
                                        snyc_check = false;
                                        lstSyncFindings.Add(p.ProjectName + ": RppLastModifiedDate different\n");
                                        if (!ExistingProjects.Contains(p.ProjectName))
                                        {
                                            ExistingProjects = ExistingProjects + "• " + p.ProjectName + "\n";
                                        }

                                    }

                                    //compare trajectories

                                    if (p.TrajectoryCount != prj.TrajectoryCount)
                                    {
                                        log.Debug($"    local traj count {p.TrajectoryCount} != portal traj count of {prj.TrajectoryCount}");
                                        differences++;
                                        log.Debug($"    [2] Sync check not succeeded because: trajecory count is different {p.ProjectName}");
                                        snyc_check = false;
                                        lstSyncFindings.Add(p.ProjectName + ": Trajectory count different\n");
                                        if (!ExistingProjects.Contains(p.ProjectName))
                                        {
                                            ExistingProjects = ExistingProjects + "• " + p.ProjectName + "\n";
                                        }
                                    }

                                    // Example: local P1 and portal P1 with the same date and the
                                    // same trajectory count give zero differences and add "• P1"
                                    // plus a newline to ExistingProjects.
                                    if (differences == 0)
                                    {
                                        log.Debug($"Existing project : " + prj.ProjectName);
                                        ExistingProjects = ExistingProjects + "• " + prj.ProjectName + "\n";
                                    }
                                }
                                else
                                {
                                    // A local project that is missing from the portal always
                                    // forces sync and is listed once in ProjectsToSync for the
                                    // sync confirmation message.
                                    log.Debug("    [3] Sync check not succeeded because: portal project is null...not in portal");
                                    snyc_check = false;

                                    //Add prj to "need to be published in the portal..."
                                    lstSyncFindings.Add(p.ProjectName + " does not exist in portal");
                                    log.Debug($"    Project " + p.ProjectName + " does not exist in the potal. Added to portal Sync " + p.ProjectName);
                                    if (!ProjectsToSync.Contains(p.ProjectName))
                                    {
                                        ProjectsToSync = ProjectsToSync + "• " + p.ProjectName + "\n";
                                    }
                                }
                            }


                            // The portal field count is reduced by one before the comparison. For
                            // example, a portal count of 12 is compared with 11 local overview
                            // fields.
                            var iOverviewFieldCount = _portalConfig.OverviewFieldCount - 1;
                            if (_localConfig.OverviewFields.Count != iOverviewFieldCount)
                            {
                                log.Debug($"    [4] Sync check not succeeded because: Overview field count is different {_localConfig.OverviewFields.Count} vs portal {iOverviewFieldCount}");
                                snyc_check = false;

                                lstSyncFindings.Add($"RiMAPConfiguration Overview field count is different.");

                            }

                            // Trajectory fields are compared the same way: the portal count minus
                            // one against the number of local trajectory fields.
                            var iTrajectoryFieldCount = _portalConfig.TrajectoryFieldCount - 1;
                            if (_localConfig.TrajectoryFields.Count != iTrajectoryFieldCount)
                            {
                                log.Debug($"    [5] Sync check not succeeded because: Trajectory field count is different {_localConfig.TrajectoryFields.Count} vs portal {iTrajectoryFieldCount}");
                                snyc_check = false;

                                lstSyncFindings.Add($"RiMAPConfiguration Trajectory field count is different");
                            }

                            log.Debug($"       Here to COMPARE:: local number: LocalProjects {LocalProjects.Count} {LocalProjectCount} with portal number: {PortalProjects.Count} {PortalProjectCount}");
                            // A project-count mismatch forces sync even when every local project
                            // matched, for example three local projects against four in the
                            // portal.
                            if (LocalProjects.Count != PortalProjects.Count)
                            {
                                log.Debug($"    [6] Sync check not succeeded because: Project count is different {LocalProjects.Count} vs portal {PortalProjects.Count}");
                                snyc_check = false;
                                log.Debug("     number of projects in fc and fs are different");
                            }

                            // When anything differs, SetSync is raised for PopulateDMTable2 and
                            // the findings are joined with CRLF, for example "A: Trajectory count
                            // different\n" + "\r\n" + "B does not exist in portal".
                            if (snyc_check == false)
                            {
                                log.Debug("    Sync check not succeeded so we reactivate the sync button.");
                                SetSync = true;
                                _checkFindingsText = string.Empty;
                                var i = 0;
                                log.Debug($"List findings count: "+ lstSyncFindings.Count.ToString());
                                foreach (var f in lstSyncFindings)
                                {
                                    if (i == 0)
                                    {
                                        _checkFindingsText = f;
                                        i++;
                                    }
                                    else
                                    {
                                        _checkFindingsText = _checkFindingsText + "\r\n" + f;
                                    }

                                }

                                log.Debug($"List findings from analysis..." + _checkFindingsText);
                            }
                            else
                            {
                                // All checks passed: sync is switched off and the "nothing to
                                // sync" notice is shown.
                                IsSyncValid = false;
                                NothingToSync = Visibility.Visible;
                                log.Debug("Nothing to Sync.");
                            }
                            IsPortalConfigInvalid = Visibility.Collapsed;
                        }
                        else
                        {
                            // The portal configuration exists but lists no projects, so sync is
                            // enabled directly without the comparison.
                            IsSyncValid = true;
                        }
                    }
                    else
                    {
                        // No configuration in the folder: publish is offered only if there are
                        // local projects to publish. The early return skips the settings save
                        // below, but the finally block still runs.
                        log.Info("Setting up UI elements. Publish valid, Sync not ");
                        IsPortalConfigInvalid = Visibility.Visible;
                        // With zero local projects there is nothing to publish, so IsPublishValid
                        // stays false.
                        if (LocalProjects.Count == 0)
                        {
                            IsPublishValid = false;
                        }
                        else
                        {
                            IsPublishValid = true;
                            AGOLItemsAvailable = true;
                        }
                        IsSyncValid = false;
                        NothingToSync = Visibility.Collapsed;
                        log.Info("__ Initialize Portal Configuration Async done but no Sync valid__");
                        return;
                    }

                    // Reached only when a configuration was loaded. It refreshes the feature
                    // service name and persists the settings.
                    FSName = Settings.Default.RiMAP_FeatureService_Name;
                    Settings.Default.Save();
                }
                catch (OperationCanceledException ex)
                {
                    log.Error("The RiMAP Portal configuration is invalid. Operation canceled");
                    // The platform mismatch is detected by its exact message and turned into a
                    // plain Exception with the marker text "Database platform mismatch", which
                    // RunInitializePortal and GetPortalStatus match.
                    if (ex.Message == "The portal folder contains data from a different data platform.")
                    {
                        MessageBox.Show("The RiMAP folder in the AGOL portal contains data which originated from a "+ 
                            "different database platform.\n\rPlease create a RiMAP Workspace with the correct database type"+
                            " to view data in this portal folder.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        throw new Exception("Database platform mismatch");

                    }
                    // Any other cancellation from the configuration load is reported as an
                    // unexpected item count and rethrown as a new OperationCanceledException.
                    log.Error($"message is: {ex}");
                    MessageBox.Show("The RiMAP folder in the AGOL portal contains an unexpected "+
                        "number of items.\n\rPlease remove duplicates and/or non-RiMAP items before continuing with Data Management.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    throw new OperationCanceledException("From Get Portal Configuration odd number of items in folder");

                }
                catch (GeodatabaseFieldException)
                {
                    // Field errors in portal items are reported to the user and rethrown
                    // unchanged.
                    log.Error("The RiMAP Portal configuration is invalid. Geodatabase Field Exception caught");
                    MessageBox.Show("There was an issue with one or more RiMAP Portal items." +
                        "\n\rPlease remove all RiMAP items from your AGOL account and try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Every failure from the block above, including the exceptions raised by the inner
                // catches, is logged and rethrown to RunInitializePortal.
                log.Error("Error on InitializePortalAsync(): " + ex);
                throw ex;
            }
            finally
            {
                // Second progressor step for this method. It runs on success, on early return and
                // on failure.
                cp.Value += 1;
                PortalSelectedAnimation = Visibility.Collapsed;
            }
            log.Info("_____ Initialize Portal Configuration Async_____done");
        }

        #endregion Internal Methods

        /// <summary>
        /// Like PSV, assigning a collection appends its items to the existing list.
        /// </summary>
        public ObservableCollection<WelnenexProjectStatus> LocalProjectStatuses
        {
            get { return _localProjectStatuses; }
            set
            {
                foreach (var v in value)
                {
                    _localProjectStatuses.Add(v);
                }
            }
        }

        /// <summary>
        /// Delete-list rows, one per row of the local project table. Each carries a delete_proj
        /// checkbox, and HandleDeleteCheckBoxClicked and DelSelectedProjs read it.
        /// </summary>
        public readonly ObservableCollection<ProjectDeleteList> _PDL = new ObservableCollection<ProjectDeleteList>();

        /// <summary>
        /// Setter appends the given rows to _PDL instead of replacing the bound instance.
        /// </summary>
        public ObservableCollection<ProjectDeleteList> PDL
        {
            get { return _PDL; }
            set
            {
                foreach (var v in value)
                {
                    _PDL.Add(v);
                }
            }
        }
        /// <summary>
        /// Builds a new list on each read from the pipe-separated constant, giving "Metric" then
        /// "Imperial".
        /// </summary>
        public IList<string> ChoiceUnitsList
        {
            get { return UnitSourceTypes.Split("|".ToCharArray()).ToList(); }
        }

        #region Private Methods
        /// <summary>
        /// Opens the user guide through the shared utility, with no state change in this view
        /// model.
        /// </summary>
        private void OpenHelp()
        {
            UtilitiesLibrary.ShowUserGuide();
        }

        //##close event method
        public void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Decides whether the window may close, in order. A running publish asks whether to
            // cancel it, a running sync blocks closing, and an ongoing table refresh blocks
            // closing. With no sync needed and no outstanding changes the window closes, and
            // otherwise the user confirms leaving unsynchronized.
            log.Info("_.On Window closing._");

            // The status strings checked here are the Status values given to cps by Publish and
            // RunSync, so they must match exactly.
            if (cps.Progressor != null)
            {
                if (cps.Progressor.Status == "Publishing")
                {
                    // Yes cancels the publish token and lets the window close. No, or any other
                    // answer, keeps it open.
                    var x = MessageBox.Show("RiMAP is currently " + cps.Progressor.Status + " to the portal.\n\rAre you sure you want to cancel the operation?", "Cancel operation?", MessageBoxButton.YesNo);
                    switch (x)
                    {
                        case System.Windows.MessageBoxResult.Yes:
                            cps.CancellationTokenSource.Cancel();
                            e.Cancel = false;
                            break;

                        case System.Windows.MessageBoxResult.No:
                            e.Cancel = true;
                            break;

                        default:
                            e.Cancel = true;
                            break;
                    }

                    return;
                }
                else if (cps.Progressor.Status == "Synchronizing")
                {
                    // A sync in progress cannot be interrupted from here. Closing is refused until
                    // it finishes.
                    MessageBox.Show("The sync process is not complete. You must wait until it is finished.", "Synchronization");
                    e.Cancel = true;
                    return;
                }
            }

            // DisplayProcessingStatus is true while PopulateDMLists reloads folders and the
            // project table, so closing waits for that to end.
            if (DisplayProcessingStatus == true)
            {
                e.Cancel = true;
                log.Info("...canceled the DM window close event because the DM window is still updating itself...");
                return;
            }

            // Nothing pending: no sync is offered and no import or update has happened since the
            // last sync.
            if (IsSyncValid == false && outstandingChanges == false)
            {
                e.Cancel = false;
                return;
            }

            // Yes closes without syncing. No, or any other answer, keeps the window open.
            var result = MessageBox.Show("The portal and local geodatabases are out of Sync.\n\rAre you sure you want to close without synchronizing?", "Avoid Synchronizing?", MessageBoxButton.YesNo);
            switch (result)
            {
                case System.Windows.MessageBoxResult.Yes:
                    e.Cancel = false;
                    break;

                case System.Windows.MessageBoxResult.No:
                    e.Cancel = true;
                    break;

                default:
                    e.Cancel = true;
                    break;
            }
        }

        /// <summary>
        /// Reads every row of the local project table into ProjectStatuses, then checks that the
        /// user may publish. It appends without clearing, so PopulateDMLists clears first. HTTP
        /// errors are rethrown, while every other exception, including the privilege cancellation,
        /// is only logged.
        /// </summary>
        public async Task PopulateDMtable()
        {
            log.Info("...Populate DM table...");

            Table tbProject = null;
            TableDefinition tbDefProject = null;

            try
            {
                // Geodatabase access runs on the QueuedTask thread as the ArcGIS Pro SDK requires.
                await QueuedTask.Run(() =>
                {
                    log.Debug("getting project status' and attributes...");

                    // The connection type is chosen by the last four characters of the path:
                    // ".sde" opens an enterprise connection file and anything else opens a file
                    // geodatabase.
                    using (Geodatabase gdbL = MainModule.GeodatabasePath.Substring(MainModule.GeodatabasePath.Length - 4) == ".sde" ?
                        new Geodatabase(new DatabaseConnectionFile(new Uri(MainModule.GeodatabasePath, UriKind.Absolute))) :
                        new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(MainModule.GeodatabasePath, UriKind.Absolute))))
                    {

                        tbProject = gdbL.OpenDataset<Table>(Settings.Default.RiMAP_Table_Name_Project);
                        tbDefProject = tbProject.GetDefinition();

                        int ProjectNameFld = tbDefProject.FindField("ProjectName");
                        int ProjectPathFld = tbDefProject.FindField("ProjectPath");
                        int ProjectTypeFld = tbDefProject.FindField("ProjectType");
                        int ObjectIdFld = tbDefProject.FindField("ObjectID");
                        int NumberOfRecordsFld = tbDefProject.FindField("NumberOfRecords");
                        int RPP_Last_Mod_Date = tbDefProject.FindField("RppLastModifiedDate");
                        int GlobalIdFld = tbDefProject.FindField("GlobalID");
                        using (RowCursor rowCursor = tbProject.Search(null, false))
                        {
                            while (rowCursor.MoveNext())
                            {
                                using (Row row = rowCursor.Current)
                                {
                                    WelnenexProjectStatus thisRPS = new WelnenexProjectStatus();

                                    thisRPS.ProjectName = row[ProjectNameFld].ToString();
                                    thisRPS.ProjectPath = row[ProjectPathFld].ToString();
                                    thisRPS.ProjectType = row[ProjectTypeFld].ToString();
                                    thisRPS.NumOfRecords = (int)row[NumberOfRecordsFld];

                                    // The trajectory count comes from localProjects matched by
                                    // name, so localProjects must already hold the loaded
                                    // configuration, which PopulateDMLists ensures.
                                    thisRPS.NumOfTrajectories = localProjects.Where(i => i.ProjectName == thisRPS.ProjectName).FirstOrDefault().TrajectoryCount;

                                    thisRPS.RppLastModifiedDate = (DateTime)row[RPP_Last_Mod_Date];
                                    // Braces are stripped from the GlobalID so PopulateDMTable2
                                    // can parse it with Guid.Parse and compare it, lowercased,
                                    // with the portal project id string.
                                    thisRPS.GlobalId = row[GlobalIdFld].ToString().Replace("{", "").Replace("}", "");

                                    ProjectStatuses.Add(thisRPS);
                                }
                            }
                        }
                    }
                });


                // Publishing rights are checked after the table read. A false result is reported
                // to the user, and the cancellation thrown here ends up in the general catch
                // below.
                var CheckUserCredsTask = PortalLibrary.UserCanPublishAsync(MainModule.SelectedPortal);
                await CheckUserCredsTask;
                log.Debug($"     Checkuser returned: " + CheckUserCredsTask.Result.ToString());
                if (CheckUserCredsTask.Result == false)
                {
                    log.Error($"CANNOT PUBLISH. ");
                    MessageBox.Show("The current user does not have the correct role or user type to be able to Publish RiMAP items. Please refer to the user guide and contact your ArcGIS administrator for help.", "Incorrect privileges");
                    throw new OperationCanceledException("User does not have privileges to publish.");
                }

                log.Debug("_Populate DM table 1_done");

            }
            catch (HttpRequestException e)
            {
                // Connection problems clear all portal-derived state and are rethrown to the
                // caller.
                MessageBox.Show("There was an issue accessing your portal. Please check your service connection.");
                ClearTable();
                throw;
            }
            catch (Exception e)
            {
                // Any other error is logged and swallowed, so PopulateDMLists carries on with
                // whatever rows were read.
                log.Error("GeodataLibrary.GetProjectAttributes(): " + e);
            }
        }

        /// <summary>
        /// Rebuilds the table for the current folder choice while the folder box is disabled.
        /// PopulateDMTable2 is async void, so the box is re-enabled as soon as that method reaches
        /// its first await.
        /// </summary>
        public void SetRestOfTable()
        {
            // Disabling the box keeps the folder text from changing while ClearTable and the
            // rebuild start.
            textboxEnabled = false;

            ClearTable();

            if (ProjectStatuses.Count > 0)
            {
                log.Debug($"..Set Rest Of Table.. project status count: {ProjectStatuses.Count}");
                PopulateDMTable2();
            }
            textboxEnabled = true;
        }

        /// <summary>
        /// Reads the portal folder (unless a new folder is being created), lists portal projects
        /// missing locally, then builds one PSV row per local project with local and portal status.
        /// Finally it sets the publish and sync modes. Any error clears the table and is rethrown,
        /// and the finally block always applies SetSync and shows the table.
        /// </summary>
        public async void PopulateDMTable2()
        {
            log.Debug($".Populate DM Table 2. ");

            try
            {
                // The rows and the static portal project list are always rebuilt from scratch for
                // the current folder.
                _PSV.Clear(); // always clear 
                _portalProjects.Clear(); // always clear

               
                // For a new folder there is nothing on the portal yet, so PortalProjects stays
                // empty and every row shows "Not yet published".
                if (CreateFolder != true)
                {
                    try
                    {
                        await GetPortalStatus();
                    }
                    catch (OperationCanceledException oc)
                    {
                        log.Error(" Get portal status returned a caught error of operation canceled exception...");
                        throw new OperationCanceledException("operation caught on DM table populate");
                    }
                    catch (Exception e)
                    {
                        // Other portal errors stop the rebuild here, before any "missing locally"
                        // names are computed. The finally block still runs.
                        log.Error(" Get portal status returned an error..." + e.Message);
                        return; // stop... don't continue....potentially remove pres project names not in fc etc.
                    }
                }

                log.Debug($"PortalProjects count: {PortalProjects.Count()}");

                //purge any project names in the fs but not in the fc -> so we can't delete these with Sync
                //see the IsSyncValid update in popDMtab for the settingup of the Sync button
                strProjNotLocal.Clear();
                // Every portal project whose name has no local counterpart is collected, and
                // SetSync is raised so the next sync removes it from the portal.
                foreach (var portProj in PortalProjects)
                {
                    log.Debug("Project in the portal... " + portProj.ProjectName);
                    bool found = false;
                    foreach (var p in ProjectStatuses)
                    {
                        if (portProj.ProjectName == p.ProjectName)
                        {
                            found = true;
                        }
                    }
                    if (found == false)
                    {
                        log.Debug("   " + portProj.ProjectName + " name was found in the fs but not locally. This will be removed from the fs on the next Sync.");
                        strProjNotLocal.Add(portProj.ProjectName);
                        SetSync = true;
                    }
                }

                if (PortalProjects.Count() == 0) { strProjNotLocal.Clear(); }


                MissingLocalProjectNames = "";
                DisplayMissingLocalProjectNames = false;
                // Names are joined as bullets, for example X and Y give "•  X", a newline, then "•
                // Y". The notice flag recomputes DisplayNotifications.
                if (strProjNotLocal.Count > 0)
                {
                    
                    DisplayMissingLocalProjectNames = true;
                    var i = 0;
                    foreach (string s in strProjNotLocal)
                    {
                        i++;
                        if (i > 1)
                        {
                            MissingLocalProjectNames = MissingLocalProjectNames + Environment.NewLine + "•  " + s;
                        }
                        else
                        {
                            MissingLocalProjectNames = "•  " + s;
                        }
                    }
                    
                    SetSync = true;
                }

                // Reset before the loop. Any project whose file is newer than its import switches
                // the update-all notice back on.
                DisplayUpdateAllLocalNotUTD = false;
                bool bFoundProjectInPortal = false;
                foreach (var p in ProjectStatuses)
                {
                    log.Info($"~~~ building table data for: " + p.ProjectName);
                    ProjectStatusVisDM thisPSV = new ProjectStatusVisDM();

                    thisPSV.local_IsAvailable = "default";
                    thisPSV.local_IsUpToDate = "default";
                    thisPSV.portal_InFS = "default";
                    thisPSV.portal_InFS_Text = "Not yet published";
                    // A project file that exists is checked for freshness. A missing file marks
                    // the row unavailable, which excludes it from UpdateLocalFromDM.
                    if (File.Exists(p.ProjectPath))
                    {
                        log.Debug("   " + p.ProjectName + " path exists");
                        thisPSV.local_IsAvailable = "yes";
                        thisPSV.IsAvailable = true;
                        // The file's last-modified date is compared with the date stored at
                        // import. Any difference marks the project out-of-date locally.
                        if (MainModule.GetProjectLastModifiedDate(p.ProjectPath) == p.RppLastModifiedDate)
                        {
                            log.Debug($"     local project is up-to-date with rpp");
                            thisPSV.local_IsUpToDate = "yes";
                            thisPSV.IsUpToDate = true;
                        }
                        else
                        {
                            log.Debug($"     local project is not up-to-date with rpp. UpdateLocal button activated.");
                            thisPSV.local_IsUpToDate = "out-of-date";
                            thisPSV.IsUpToDate = false;
                            DisplayUpdateAllLocalNotUTD = true;
                        }
                    }
                    else
                    {
                        log.Debug("   " + p.ProjectName + " path does not exist. The project cannot be checked for local updates.");
                        thisPSV.local_IsAvailable = "no";
                        thisPSV.IsAvailable = false;
                        thisPSV.local_IsUpToDate = "not found";
                    }

                    // Identity and count columns are copied for every row. GuidGlobalId becomes
                    // the dictionary key in GetAppSelections, and Guid.Parse throws if the stored
                    // id is not a valid GUID.
                    thisPSV.project_name = p.ProjectName;
                    thisPSV.project_path = p.ProjectPath;
                    thisPSV.ObjectId = p.ObjectId;
                    thisPSV.GlobalId = p.GlobalId;
                    thisPSV.GuidGlobalId = Guid.Parse(p.GlobalId);
                    thisPSV.numOfTrajectories = p.NumOfTrajectories.ToString();
                    thisPSV.numOfRecords = p.NumOfRecords.ToString();
                    thisPSV.project_type = p.ProjectType;
                    // As soon as the portal holds any project, the row defaults to "notinfs". The
                    // row for the matching name then overrides that status and stops the loop.
                    foreach (var portProj in PortalProjects)
                    {
                        bFoundProjectInPortal = true;
                        thisPSV.portal_InFS = "notinfs";
                        thisPSV.portal_InFS_Text = "Project is not currently in the Feature Service";
                        if (portProj.ProjectName == p.ProjectName)
                        {
                            // The local date is turned into a string and compared with the stored
                            // portal string, so both sides must use the same text format to count
                            // as up to date.
                            if (p.RppLastModifiedDate.ToString() == portProj.RppLastModifiedDateTime)
                            {
                                log.Debug("      project in FS and same last modified as Pro project item : " + p.ProjectName + ". Colour changed to GREEN.");
                                thisPSV.portal_InFS = "yesinfs";
                                thisPSV.portal_InFS_Text = "Project is in the Feature Service and up-to-date";
                            }
                            else
                            {
                                log.Debug("       project in FS but last modified not the same as in FS : " + p.ProjectName + ". Colour changed to UPDATE.");
                                thisPSV.portal_InFS = "out-of-date";
                                thisPSV.portal_InFS_Text = "Project is in the Feature Service but is out-of-date";
                                SetSync = true;
                            }

                            log.Debug($" ////\\\\\\\\ compare project IDs to make sure it is the same RiMAP item:: local p.Id {p.GlobalId.ToLower()} vs portProj.ProjectID {portProj.ProjectId}");

                            log.Debug($"       also just for complete-ness the Object ID in p is: {p.ObjectId} and now in thisPSV: {thisPSV.ObjectId}");

                            // Same name but different ids means a different project, so the row is
                            // shown out-of-date and sync replaces the portal copy.
                            if (p.GlobalId.ToLower() != portProj.ProjectId.ToString()) //the strings are case sensitive
                            {
                                thisPSV.portal_InFS = "out-of-date";
                                thisPSV.portal_InFS_Text = "Project is in the Feature Service but is out-of-date";
                                log.Debug("     local and portal Id's DON'T match for the project with the same name. We will thus remove the portal project and replace it with the local one on the next Sync.");
                                log.Debug("     ID's don't match. Colour chnaged to UPDATE.");
                                SetSync = true;
                            }

                            // Portal flags of 1 check the searcher and projects-dashboard boxes,
                            // and any other value leaves them unchecked.
                            if (portProj.AvInSearcher == 1)
                            {
                                thisPSV.Show_searcher = true;
                            }
                            else { thisPSV.Show_searcher = false; }

                            if (portProj.AvInProjectsDash == 1)
                            {
                                thisPSV.Show_opsdash = true;
                            }

                            else { thisPSV.Show_opsdash = false; }

                            // Logs every id in the status-dashboard list. The membership test
                            // below then decides the status checkbox for this row.
                            foreach (var i in _portalConfig.StashDashinProjDashIdList)
                            {
                                log.Debug($" i in StashDashinProjDashIdList: "+ i);
                            }
                            log.Debug("The global ID: " +  thisPSV.GlobalId);
                            //arcade check
                            if (_portalConfig.StashDashinProjDashIdList.Contains(thisPSV.GlobalId))
                            {
                                log.Debug("     Found ID in Arcade exp. Show Status is checked!!");
                                thisPSV.Show_statusdash = true;
                            }
                            else
                            {
                                log.Debug("     NO ID found in Arcade exp. Show Status is NOT checked!");
                                thisPSV.Show_statusdash = false;
                            }
                            break;
                        }

                    }
                    // Rows not yet in the feature service get every box enabled, and the dashboard
                    // and searcher boxes checked by default. Rows already in the service keep the
                    // portal's values.
                    if (thisPSV.portal_InFS == "notinfs" || thisPSV.portal_InFS == "default")
                        {
                        log.Debug("     This project is not in the fs. Default checkboxes set.");
                            thisPSV.enable_statusdash = true;
                            thisPSV.enable_opsdash = true;
                            thisPSV.enable_searcher = true;
                        thisPSV.Show_opsdash = true;
                        thisPSV.Show_searcher = true;
                    }
                    else
                    {
                        thisPSV.enable_statusdash = true;
                        thisPSV.enable_opsdash = true;
                        thisPSV.enable_searcher = true;
                    }

                    _PSV.Add(thisPSV);
                }
                // True only when the folder held at least one portal project, because the inner
                // loop sets it on its first pass.
                AGOLItemsAvailable = bFoundProjectInPortal;
                

                // A new folder is always a publish. Since publish is set first, the following
                // IsSyncValid assignment stores false.
                if (CreateFolder == true)
                {
                    IsPublishValid = true;
                    IsSyncValid = false;
                    IsPortalConfigInvalid = Visibility.Visible;
                }
                else
                {
                    // An existing folder with a valid configuration but no portal projects gets
                    // sync enabled when local projects exist.
                    if (IsPortalConfigInvalid == Visibility.Collapsed && PortalProjects.Count() == 0)
                    {
                        if (ProjectStatuses.Count() != 0)
                        {
                            IsSyncValid = true;
                        }
                        else { IsSyncValid = false; }
                    }
                    else
                    {
                        IsSyncValid = false;
                    }


                    // With no local projects there is nothing to publish, whatever the portal
                    // state.
                    if (ProjectStatuses.Count() == 0)
                    {
                        IsPublishValid = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors clear every portal-derived flag and are rethrown. Since this method is
                // async void, the exception goes to the synchronization context rather than to a
                // caller.
                log.Error("Error caught on Updating Project Status Table: " + ex);
                ClearTable();
                throw;
            }
            finally
            {
                // Any finding raised during portal analysis or the row build turns sync on here,
                // unless publish is valid, in which case the IsSyncValid setter stores false. The
                // marker is then reset for the next rebuild.
                ProcessingStatusText = "";
                if (SetSync == true)
                {
                    IsSyncValid = true;
                }
                SetSync = false;
                ShowTable = Visibility.Visible;
            }
            log.Info("_Populate DM Table 2 done_");
        }

        /// <summary>
        /// Setting true hides the bad-portal banner. Setting false leaves it alone, so
        /// PopulateDMLists also sets IsPortalBadvis explicitly.
        /// </summary>
        public bool IsPortalGood
        {
            get { return _isPortalGood; }
            set
            {
                SetProperty(ref _isPortalGood, value, () => IsPortalGood);
                // Only the true case changes visibility. Callers that detect a bad portal set
                // IsPortalBadvis themselves.
                if (IsPortalGood == true)
                {
                    IsPortalBadvis = Visibility.Collapsed;
                }
            }
        }
        public Visibility IsPortalBadvis
        {
            get { return _isPortalBadvis; }
            set => SetProperty(ref _isPortalBadvis, value, () => IsPortalBadvis);
        }
        public bool IsPortalBad
        {
            get { return _isPortalBad; }
            set => SetProperty(ref _isPortalBad, value, () => IsPortalBad);
        }

        public Visibility AcceptInfo
        {
            get { return _acceptInfo; }
            set => SetProperty(ref _acceptInfo, value, () => AcceptInfo);
        }

        /// <summary>
        /// Public entry point to the full refresh. It starts PopulateDMLists without awaiting it.
        /// </summary>
        public void SetUpDMLists()
        {
            PopulateDMLists();
        }

        /// <summary>
        /// Full refresh in a fixed order: clear statuses, load the local configuration, rebuild the
        /// delete list and check publish rights. When allowed, it also reloads portal folders,
        /// reads the project table and reselects the previous folder. Every exception is logged and
        /// swallowed.
        /// </summary>
        public async void PopulateDMLists()
        {
            log.Info($"...~ Populate DM Lists~...");
            try
            {
                // Both status lists are emptied first because PopulateDMtable only appends.
                _localProjectStatuses.Clear(); //always clear
                ProjectStatuses.Clear(); //always clear
                         

                log.Debug($"before await localProjects:{localProjects.Count()} ; LocalProjects{LocalProjects.Count()} and {_localProjectCount}");

                // Awaited so LocalProjects is loaded before localProjects is pointed at it and the
                // delete list is built from it.
                await InitializeLocalConfigurationAsync(); //RUN...

                log.Debug($"after await localProjects:{localProjects.Count()} ; LocalProjects{LocalProjects.Count()} and {_localProjectCount}");

                // don't unset this because when the user views another portal folder, LocalProjects is not reset
                localProjects = LocalProjects;


                // With no local projects, both publish and sync are switched off before any portal
                // work.
                if (localProjects.Count == 0)

                {
                    log.Info("No projects exist in the Local RiMAP geodatabase");
                    IsPublishValid = false;
                    IsSyncValid = false;
                }

                // Builds the delete list from the local project table, which needs localProjects
                // set just above.
                await PopulateDeleteList();

                // Rights are checked once here. A user who may not publish gets the bad-portal
                // banner, and the folder list and project table are not loaded.
                var CheckUserCredsTask = PortalLibrary.UserCanPublishAsync(MainModule.SelectedPortal);
                await CheckUserCredsTask;
                log.Debug($"     Checkuser in PopulateDMLists returned: " + CheckUserCredsTask.Result.ToString());
                if (CheckUserCredsTask.Result == false)
                {
                    IsPortalGood = false;
                    IsPortalBadvis = System.Windows.Visibility.Visible;
                    log.Error("Cannot populate DM window. Portal did not pass check.");
                }
                else
                {
                    // DisplayProcessingStatus blocks closing the window until the folder list and
                    // project table have been reloaded.
                    IsPortalGood = true;
                    DisplayProcessingStatus = true;

                    // The folder list must be reloaded before ResetFolderListAfterCreate can find
                    // the previously selected folder by name.
                    await QueuedTask.Run(async () =>
                    {
                        await UpdatePortalFolderList();
                        await PopulateDMtable(); // 1st populate the list of projects in ProjectStatuses
                    });
                    // Reselecting the folder sets DisplayItem, which rebuilds the status table for
                    // the refreshed data.
                    ResetFolderListAfterCreate();

                }



                // Cleared on both the allowed and the refused path, so closing is no longer
                // blocked.
                DisplayProcessingStatus = false;

                SetNotificationsVisibility("end of PopulateDMLists");
            }
            catch (Exception ex)
            {
                // Failures are only logged, so callers such as Publish and RunSync carry on as if
                // the refresh completed.
                log.Info($"___ Populate DM List picked up an exception: " + ex.Message);
            }
            log.Info($"___~ Populate DM Lists~___done");
        }

        /// <summary>
        /// DisplayNotifications is on when any of the deleted-names, missing-local-names or
        /// update-all notices is on. CallerName only appears in the log.
        /// </summary>
        public void SetNotificationsVisibility(string CallerName)
        {
            log.Info($"SetNotificationsVisibility CALLED FROM: " + CallerName);
            if (DisplayDeletedProjectNames == false && DisplayMissingLocalProjectNames == false && DisplayUpdateAllLocalNotUTD == false)
            {
                DisplayNotifications = false;
            }
            else
            {
                DisplayNotifications = true;
            }
        }


        /// <summary>
        /// Rebuilds the delete list from the OBJECTID and ProjectName of every row in the local
        /// project table. Rows are gathered on the QueuedTask into a private collection and copied
        /// into the bound _PDL afterwards. Errors are logged and leave the list as far as it got.
        /// </summary>
        public async Task PopulateDeleteList()
        {
            try
            {
                log.Info($".Populate Delete List. {localProjects.Count}");
                ProcessingStatusText = $"Updating Delete List";
                ObservableCollection<ProjectDeleteList> localPDL = new ObservableCollection<ProjectDeleteList>();

                // No local projects means an empty delete list. The finally block still clears the
                // processing text.
                if (localProjects.Count == 0)
                {
                    _PDL.Clear();
                    return;
                }

                Table tbProject = null;
                TableDefinition tbDefProject = null;

                _PDL.Clear(); // always clear

                // Geodatabase reads run on the QueuedTask, with the same .sde-or-file choice as in
                // PopulateDMtable.
                await QueuedTask.Run(() =>
                {
                    using (Geodatabase gdbL = MainModule.GeodatabasePath.Substring(MainModule.GeodatabasePath.Length - 4) == ".sde" ?
                        new Geodatabase(new DatabaseConnectionFile(new Uri(MainModule.GeodatabasePath, UriKind.Absolute))) :
                        new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(MainModule.GeodatabasePath, UriKind.Absolute))))
                    {
                        tbProject = gdbL.OpenDataset<Table>(Settings.Default.RiMAP_Table_Name_Project);
                        tbDefProject = tbProject.GetDefinition();

                        int ObjectIdFld = tbDefProject.FindField("OBJECTID");
                        int ProjectNameFld = tbDefProject.FindField("ProjectName");

                        using (RowCursor rowCursor = tbProject.Search(null, false))
                        {
                            while (rowCursor.MoveNext())
                            {
                                using (Row row = rowCursor.Current)
                                {
                                    //instatiate new pl and add each to the list pl
                                    ProjectDeleteList thisPDL = new ProjectDeleteList();
                                    thisPDL.object_ID = (int)row[ObjectIdFld];
                                    thisPDL.project_name = row[ProjectNameFld].ToString();
                                    localPDL.Add(thisPDL);
                                }
                            }
                        }
                    }
                });

                // Bound rows are added only after the worker task finishes, so the view never sees
                // a partly built list from the worker thread.
                foreach (var pl in localPDL)
                {
                    _PDL.Add(pl);
                }
            }
            catch (Exception e)
            {
                // Only the message is logged, so whatever rows were already cleared or added stay
                // as they are.
                log.Error("Error caught on Building Delete List: " + e.Message);
            }
            finally
            {
                ProcessingStatusText = "";
            }
            log.Info("_Populate Delete List_done");
        }

        /// <summary>
        /// Runs the folder classification and passes every failure on to PopulateDMTable2.
        /// ProgressText is always cleared afterwards.
        /// </summary>
        internal async Task GetPortalStatus()
        {
            log.Info(".Get Portal Status.");
            try
            {
                // this goes to work out if the portal folder content is valid
                await RunInitializePortal(MainModule.SelectedPortal);
            }
            catch (Exception ex)
            {
                // A platform mismatch also clears both modes here before being rethrown.
                if (ex.Message == "Database platform mismatch")
                {
                    log.Error("Database platform mismatch");
                    IsSyncValid = false;
                    IsPublishValid = false;
                    throw ex;
                }
                log.Error("Error caught on Get Portal Status, could not reach the portal to establish DM status: " + ex);
                throw ex;
            }
            finally
            {
                ProgressText = "";
            }
            log.Info("_Get Portal Status_done");
        }

        /// <summary>
        /// Deletes every checked project from the local geodatabase one at a time, lists their
        /// names in DeletedProjectNames, then starts a full refresh and zooms to the remaining
        /// projects. The refresh is not awaited, so the zoom starts while it is still running.
        /// </summary>
        public async void DelSelectedProjs()
        {
            MainModule.TotalBatchProjects = 0;
            // Deletions run in list order and each one finishes before the next starts.
            foreach (var pl in _PDL)
            {
                if (pl.delete_proj)
                {
                    await GeodataLibrary.DeleteProjectFromLocalDBAsync(pl.project_name);
                    strDelProjs.Add(pl.project_name);
                }
            }

            // The bullet text is rebuilt from every name in strDelProjs, for example A then B give
            // "•  A", a newline, then "•  B".
            var i = 0;
            foreach (string s in strDelProjs)
            {
                i++;
                if (i > 1)
                {
                    DeletedProjectNames = DeletedProjectNames + Environment.NewLine + "•  " + s;
                }
                else
                {
                    DeletedProjectNames = "•  " + s;
                }
            }

            if (_PDL.Count == 0) { _PDL.Clear(); }

            // The refresh rebuilds the delete list, the statuses and the status table from the
            // changed geodatabase.
            PopulateDMLists();

            await ProLibrary.ZoomToAllProjects(Settings.Default.RiMAP_FeatureClass_AliasName_Overview);
        }

        /// <summary>
        /// The delete button is enabled when at least one row in the delete list is checked.
        /// </summary>
        public void HandleDeleteCheckBoxClicked()
        {
            EnableDelProjects = false;
            foreach (var pl in _PDL)
            {
                if (pl.delete_proj == true)
                {
                    EnableDelProjects = true;
                }
            }
        }

        /// <summary>
        /// Change counter set from outside this view model and read by ChangesMadeInTable.
        /// </summary>
        public int flag
        {
            get { return _flag; }
            set => SetProperty(ref _flag, value, () => flag);
        }

        /// <summary>
        /// Any positive flag turns sync on, subject to the IsSyncValid setter's rule that publish
        /// mode forces false. Zero or negative leaves the modes alone.
        /// </summary>
        internal void ChangesMadeInTable()
        {
            log.Debug(" in Changes Made In Table and the flag is: " + flag.ToString());

            if (flag > 0)
            {
                IsSyncValid = true;
                log.Debug("     A CHANGE WAS FLAGGED AS " + flag + " INITIATE SYNC BUTTON!");
            }
            else
            {
                log.Debug("     NAH NO CHANGE " + flag);
            }
        }
        #endregion Private Methods

        /// <summary>
        /// Turns each row's dashboard and searcher checkboxes into 1 or 0, keyed by the row's GUID,
        /// for the portal library calls in Publish and RunSync.
        /// </summary>
        internal void GetAppSelections(ObservableCollection<ProjectStatusVisDM> PSV)
        {
            log.Debug(".Get App Selection.");
            dctProjDashboardProjects.Clear();
            dctSearcherProjects.Clear();

            // Both dictionaries are cleared first. Dictionary.Add still throws if two rows share a
            // GuidGlobalId.
            foreach (ProjectStatusVisDM i in PSV)
            {
                short siShowinDashbaord = i.Show_opsdash ? (short)1 : (short)0;
                short siShowinSearcher = i.Show_searcher ? (short)1 : (short)0;

                log.Debug($"adding {i.project_name} OID {i.GuidGlobalId} with bibool dash: {siShowinDashbaord} bibool searcher: {siShowinSearcher}");
                // Example: a row with the dashboard box checked and the searcher box unchecked
                // stores 1 in the dashboard map and 0 in the searcher map under the same GUID.
                dctProjDashboardProjects.Add(i.GuidGlobalId, siShowinDashbaord);
                dctSearcherProjects.Add(i.GuidGlobalId, siShowinSearcher);

            }
            log.Debug("_Get App Selection_done");
        }

        /// <summary>
        /// Checks the native reader library, then runs the prepare and import stages with a new
        /// progressor. Returns true only when both stages succeed. Workspace counts are always
        /// refreshed and import is re-enabled in finally, and outstandingChanges is set on every
        /// path.
        /// </summary>
        internal async Task<bool> RunImportForDMAsync()
        {
            log.Info(".Run Import for DM Async.");

            Stopwatch fullTime = new Stopwatch();

            fullTime.Start();

            bool bContinue = false;
            log.Info(".....................RUN SELECTED.....................");


            // Import is disabled for the whole run and re-enabled only in the finally block.
            IsRunValid = false;


            // Item1 tells whether the library is usable. Item2 carries either the error text to
            // show or the value passed to both import stages.
            Tuple<bool, string> rdblibResult = RppLibrary.CheckRdblib();
            if (rdblibResult.Item1 == false)
            {
                MessageBox.Show(rdblibResult.Item2, "Error");
            }
            else
            {
                try
                {
                    log.Debug("Show Progress set to true");
                    ShowProgress = true;

                    // The progress maximum is the number of scan records plus 11 steps, for
                    // example 40 records give 51.
                    cps = new CancelableProgressorSource(CancelableProgressorAction)
                    {
                        Max = (uint)MainModule.ListOfScanRecords.Count + 11,
                        Status = "Importing",
                        Message = "Importing..."
                    };
                    cps.Value += 1;

                    CancelableProgressor cp = cps.Progressor;

                    var taskPrepareForImport = GeodataLibrary.PrepareForImportAsync(rdblibResult.Item2, MainModule.PofxFullAvailable, MainModule.PofxIndiAvailable, cp);
                    await taskPrepareForImport;
                    // The import stage only runs if preparation succeeded, and it receives the
                    // prepared value from Item2 of that result.
                    if (taskPrepareForImport.Result.Item1)
                    {
                        var taskImportOnly = GeodataLibrary.ImportOnlyAsync(rdblibResult.Item2, taskPrepareForImport.Result.Item2, MainModule.PofxFullAvailable, MainModule.PofxIndiAvailable, cp);
                        await taskImportOnly;
                        if (taskImportOnly.Result)
                        {
                            UpdateStatus = "";
                            ProgressValue = 0;
                            ProgressText = "Complete";
                            bContinue = true;
                        }
                        else
                        {
                            bContinue = false;
                        }
                    }
                    if (bContinue == false) { log.Error($"An error was caught on import from DM."); }

                    cps.Dispose();
                }
                catch (Exception e)
                {
                    log.Error($"An error was caught on import from DM: " + e);
                }
                finally
                {
                    // Project and trajectory counts for the workspace are refreshed whether the
                    // import succeeded, failed or threw.
                    var taskGetWSCount = UtilitiesLibrary.GetWspInfoCounts(Settings.Default.RiMAP_SelectedDatabase_Path);
                    await taskGetWSCount;

                    MainModule.ProjTrajCounts = taskGetWSCount.Result;

                    ShowProgress = false;
                    IsRunValid = true;
                }
            }

            fullTime.Stop();
            TimeSpan ts = fullTime.Elapsed;
            log.Info("Total Running Time: " + ts.TotalMilliseconds.ToString());


            log.Info($"_Run Import for  DM done");

            log.Info($"________________________________________________________IMPORT DONE________________________________________________________");
            // Marks the window as having changes, so closing asks about syncing even when the
            // import failed.
            outstandingChanges = true;

            return bContinue;
        }

        /// <summary>
        /// After confirmation, re-imports every available project whose file is newer than its
        /// imported copy, one after another, then refreshes the window if any project was
        /// re-imported. The wait cursor is shown throughout.
        /// </summary>
        private async void UpdateLocalFromDM()
        {
            log.Info(".Update Local fron DM.");

            // Nothing changes unless the user answers Yes.
            var r = MessageBox.Show("Are you sure you want to update all projects which are out-of-date?", "Update Projects", MessageBoxButton.YesNo);
            if (r == System.Windows.MessageBoxResult.Yes)
            {
                Mouse.OverrideCursor = Cursors.Wait;

                bool anyReimported = false;
                ShowProgressLocalProjName = true;
                UpdateLocalProjNameText = "";
                // Only rows whose project file exists and is out-of-date are processed. Each
                // import finishes before the next project starts.
                foreach (ProjectStatusVisDM t in _PSV)
                {
                    if (t.IsAvailable && t.IsUpToDate == false)
                    {
                        UpdateLocalProjNameText = "Updating project: " + t.project_name;
                        // Per-project order matters: clear MainModule's lists, set the project
                        // path (which also sets ImportMode), rebuild the lists on the QueuedTask,
                        // then import.
                        MainModule.ClearLists();
                        log.Info(t.project_name + " is available and needs to be updated...");
                        // The RppItemPath setter also sets MainRppItemPath, ImportMode and
                        // RppIsRequired for this project.
                        RppItemPath = t.project_path;
                        MainModule.MainRppItemPath = t.project_path;
                        MainModule.ImportMode = "DMtab";//the overview import and also the Homefolder.xml file differ between DMtab and importMain
                        // PopulateLists runs on the QueuedTask before the import reads the lists
                        // it produces.
                        await QueuedTask.Run(() =>
                        {
                        MainModule.PopulateLists();
                        });
                        MainModule.MainRppItemPath = t.project_path;
                        await RunImportForDMAsync();
                        anyReimported = true;
                    }
                }
                // The refresh runs only if at least one project was re-imported, and it clears the
                // update-all notice first.
                if (anyReimported == true)
                {
                    DisplayUpdateAllLocalNotUTD = false;
                    PopulateDMLists();
                    DisplayProcessingStatus = false;
                    SetNotificationsVisibility("end of UpdateLocalFromDM");
                }

                // Set even when nothing was re-imported, so closing the window then asks about
                // syncing.
                outstandingChanges = true; //signifies to the user the need to Sync


                Mouse.OverrideCursor = null;
                ShowProgressLocalProjName = false;
            }
            log.Info("_Update Local fron DM_done");
        }

        /// <summary>
        /// Progress callback for every progressor in this view model. It copies value, maximum and
        /// message onto the bound properties, on the UI thread directly or through a
        /// background-priority dispatch.
        /// </summary>
        internal void CancelableProgressorAction(CancelableProgressor p_cp)
        {
            ShowProgress = true;
            int iProgressValue = (int)p_cp.Value;
            int iProgressMax = (int)p_cp.Max;
            string sText = p_cp.Message;
            string sStatus = p_cp.Status;

            // The last step always shows as full, for example value 17 of 20 is reported as 20 of
            // 20, "Done".
            if (LastProgressorTask)
                iProgressValue = iProgressMax;
            else if (iProgressValue >= iProgressMax)
            {
                // An overrun never shows as "Done": value 20 of 20 becomes 20 of 21, which shows
                // "95%" by integer division (2000 / 21).
                iProgressMax = iProgressValue + 1;
            }

            // Already on the UI thread, so the properties are set at once. Only changed values are
            // pushed, compared with the last pushed value and maximum.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                if (_iProgressMax != iProgressMax)
                    MaxProgressValue = iProgressMax;
                if (_iProgressValue != iProgressValue)
                {
                    ProgressValue = iProgressValue;
                    // The percentage uses integer division, for example 7 of 20 gives 700 / 20 =
                    // "35%".
                    ProgressText = iProgressValue == iProgressMax ? "Done" : $"{(iProgressValue * 100) / iProgressMax:0}%";
                }

                // The status text is replaced only when the message differs from the previous
                // callback's message.
                if (sText != _previousText)
                    UpdateStatus = sText;
                _previousText = sText;


                // Remembered so that the next callback can skip unchanged updates.
                _iProgressValue = iProgressValue;
                _iProgressMax = iProgressMax;
            }
            else
            {
                // Values are captured before the dispatch, so the queued update shows this
                // callback's numbers even if later callbacks arrive first.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (_iProgressMax != iProgressMax)
                    {
                        MaxProgressValue = iProgressMax;
                    }
                    else if (_iProgressValue != iProgressValue)
                    {
                        ProgressValue = iProgressValue;
                        ProgressText = iProgressValue == iProgressMax ? "Done" : $"{(iProgressValue * 100) / iProgressMax:0}%";
                    }


                    if (sText != _previousText)
                        UpdateStatus = sText;

                    _previousText = sText;

                    _iProgressValue = iProgressValue;
                    _iProgressMax = iProgressMax;
                }));
            }
        }

        /// <summary>
        /// Create-folder mode. Setting it keeps CreateFolderNot opposite, and true also shows the
        /// portal-config banner. The CreateFolderNot setter then clears RiMAPSelectedFolder, which
        /// empties the folder ID.
        /// </summary>
        public bool CreateFolder
        {
            get { return _createFolder; }
            set
            {
                SetProperty(ref _createFolder, value, () => CreateFolder);
                // Example: CreateFolder = true sets CreateFolderNot to false, which sets
                // RiMAPSelectedFolder to null and RiMAPFolderID to an empty string.
                CreateFolderNot = !value;
                log.Debug($"Create Folder changed to: {CreateFolder}");
                if (CreateFolder)
                {
                    IsPortalConfigInvalid = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// The negated flag for the view. Setting it to false drops the current folder selection.
        /// </summary>
        public bool CreateFolderNot
        {
            get { return _createFolderNot; }
            set
            {
                log.Debug($"Create Folder NOT changed to " + value.ToString());
                SetProperty(ref _createFolderNot, value, () => CreateFolderNot);
                // Only the false case acts, because an existing folder cannot stay selected while
                // a new one is being created.
                if (CreateFolderNot == false)
                {
                    RiMAPSelectedFolder = null;
                }
            }
        }

        /// <summary>
        /// Name for the folder Publish will create. DisplayItem fills it when the typed text
        /// matches no existing folder.
        /// </summary>
        public string InputFolderName
        {
            get { return _inputFolderName; }
            set => SetProperty(ref _inputFolderName, value, () => InputFolderName);
        }

        /// <summary>
        /// Returns true when no loaded folder has exactly this name. It completes synchronously
        /// even though it is declared async.
        /// </summary>
        internal async Task<bool> TestFolderName(string inputFolderName)
        {
            if (_portalFolders.Where(r => r.Name == inputFolderName).FirstOrDefault() != null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Resets every portal-derived flag, link and notice and empties PortalProjects, leaving
        /// the local lists untouched.
        /// </summary>
        public void ClearTable()
        {
            log.Debug($"ClearTable activated");
            PortalProjects.Clear();
            IsLocalConfigInvalid = Visibility.Collapsed;
            IsPortalConfigInvalid = Visibility.Collapsed;
            ProgressValue = 0;
            ShowProgress = false;
            DisplayProcessingStatus = false;
            DisplayErrorNotifiction = false;
            SetNotificationsVisibility("in ClearTable");
            IsPublishValid = false;
            IsSyncValid = false;
            NothingToSync = Visibility.Collapsed;
            DashboardUrl = string.Empty;
            FeatureServiceLink = string.Empty;
            WebApplicationUrl = string.Empty;
            AGOLItemsAvailable = false;
        }

        /// <summary>
        /// Publishes all local projects to the chosen folder. It either creates the folder first or
        /// cleans a partial one, then calls the portal library with the current checkbox choices.
        /// On success it refreshes and saves the folder name. On failure it may retry once after a
        /// timeout, and it removes the partly published items. The finally block always resets
        /// modes and disposes the progressor.
        /// </summary>
        internal async void Publish()
        {
            Stopwatch fullTime = new Stopwatch();
            fullTime.Start();

            LastProgressorTask = false;
            log.Info($"....PUBLISH SELECTED....");
            // Progress runs on a scale of 20: 3 at start, 6 before publishing, then 16 and 17
            // after it. The "Publishing" status lets OnWindowClosing offer cancellation.
            cps = new CancelableProgressorSource(CancelableProgressorAction)
            {
                Message = "Publishing RiMAP data and applications...",
                Max = 20,
                Status = "Publishing"
            };
            // The progressor is advanced and the callback is invoked directly, so the bar shows
            // the starting value before any portal call.
            cps.Value += 3;

            CancelableProgressor cp = cps.Progressor;
            CancelableProgressorAction(cp);

            try
            {
                IsPublishValid = false;
                var PortalToken = string.Empty;
                // Checkbox choices are frozen into the two dictionaries before any portal work, so
                // later clicks do not affect this publish.
                GetAppSelections(PSV);

                // Create a new RiMAP folder
                if (CreateFolder == true)
                {
                    cps.Message = "Publishing RiMAP data and applications...";
                    // A missing name stops here. The finally block still resets the modes, clears
                    // CreateFolder and disposes the progressor.
                    if (string.IsNullOrEmpty(InputFolderName))
                    {
                        log.Error("No InputFolderName given. User error");
                        System.Windows.MessageBox.Show("Please give a valid name for the new folder.","Error Folder Name");
                        return;
                    }
                    // A name that is already in the loaded folder list is refused before any
                    // folder is created.
                    var taskcontinue = TestFolderName(InputFolderName);
                    await taskcontinue;
                    if (taskcontinue.Result)
                    {
                        
                        log.Debug($"InputFolderName as given: {InputFolderName}");
                    }
                    else
                    {
                        log.Error("InputFolderName already exists in Portal. User error thrown.");
                        System.Windows.MessageBox.Show("The given folder name already exists. Please give a unique name to the new folder.", "Error Folder Name");
                        return;
                    }

                    bool folderCreated = false;
                    // Folder creation runs on the QueuedTask. A return inside the lambda only
                    // leaves the lambda, so folderCreated carries the outcome out.
                    await QueuedTask.Run(async () =>
                    {
                        PortalToken = MainModule.SelectedPortal.GetToken();
                        var createFolder = PortalLibrary.CreateFolder(MainModule.SelectedPortal, InputFolderName, PortalToken, cp, log);
                    
                        await createFolder;

                        // On success the new id becomes the target. The folder list is reloaded,
                        // and the new folder is selected by id so its name is available for saving
                        // later.
                        if (createFolder.Result.success)
                        {
                            RiMAPFolderID = createFolder.Result.folder.id.ToString();
                            folderCreated = true;
                            log.Debug("RiMAP Folder ID: " + RiMAPFolderID);

                            // Selecting the new folder depends on the reload, and the selection
                            // stays unchanged if the reload reports failure.
                            if (await UpdatePortalFolderList())
                            {
                                RiMAPSelectedFolder = _portalFolders.Where(id => id.FolderID == createFolder.Result.folder.id.ToString()).FirstOrDefault();
                            }

                            // Collection synchronization for the folder wrapper is registered
                            // again on the UI thread after the list was refilled.
                            Action action = () => BindingOperations.EnableCollectionSynchronization(_readOnlyPortalFolders, _lockCollection);
                            UtilitiesLibrary.RunOnUiThread(action);
                        }
                        else
                        {
                            log.Error($"create folder failed: " + createFolder.Result.error.message + ' ' + createFolder.Result.error.details[0]);
                            System.Windows.MessageBox.Show(createFolder.Result.error.message + ' ' + createFolder.Result.error.details[0], "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }, cp);
                    // Stops the publish when creation failed, after the error has been shown.
                    if (!folderCreated)
                    {
                        return;
                    }
                }
                else //check the items in the folder
                {
                    
                    // An existing folder must have an ID, and an empty one stops the publish with
                    // a message.
                    if (string.IsNullOrEmpty(RiMAPFolderID))
                    {
                        MessageBox.Show("The folder you selected could not be found", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        log.Error("An error was caught while trying to Publish. The RiMAPFolderID was null or empty.");
                        return;
                    }
                    var userContent = await MainModule.SelectedPortal.GetUserContentAsync(UserName, RiMAPFolderID);

                    var FolderContent = userContent.PortalItems;
                    // Counts items that have a tag containing "RiMAPItem" to tell an empty folder,
                    // a complete set and a partial set apart.
                    int iFoundItems = 0;
                    foreach (var item in FolderContent)
                    {
                        if (item.ItemTags.Any(x => x.Contains("RiMAPItem")))
                        {
                            iFoundItems++;
                        }
                    }
                    // Only a partial set is cleaned out before publishing. An empty folder or a
                    // complete set is left as it is.
                    if (iFoundItems > RimapCheckFolderStatus.NoRiMAPItems && iFoundItems != RimapCheckFolderStatus.FullRiMAPItems) //there may no be any items. In this case, do not clear out any items.
                    {
                        log.Info("Cleaning out the publish folder because partial RiMAP items were found");
                        var iTaskDeleted = PortalLibrary.DeleteAllFromFolder(MainModule.SelectedPortal, RiMAPFolderID, false, log);
                        await iTaskDeleted;
                    }
                    if (RiMAPSelectedFolder != null)
                    {
                        log.Debug("RiMAPSelectedFolder is " + RiMAPSelectedFolder.Name);
                    }
                    else
                    {
                        log.Warn("Oh look, and issue => RiMAP selected folder is null");
                    }

                }
                if (RiMAPSelectedFolder != null)
                {
                    log.Debug("RiMAPSelectedFolder is " + RiMAPSelectedFolder.Name);
                }
                else
                {
                    log.Warn("Oh look, an issue => RiMAP selected folder is null");
                }


                // Publish RiMAP items to the selected portal folder
                cps.Value = 6;
                cps.Message = "Publishing RiMAP data and applications...";
                // The result's Item1 is success. Item2 is a message, where "0" marks a timeout and
                // "Process cancelled by user." marks a user cancel.
                var taskPublishContent = PortalLibrary.PublishContentAsync(PSV, dctProjDashboardProjects, dctSearcherProjects, MainModule.SelectedPortal, LocalProjects, RiMAPFolderID, cp, log);
                await taskPublishContent;

                // On success the portal banner hides, a full refresh starts and the folder name is
                // saved to settings for later sessions.
                if ((taskPublishContent.Result.Item1))
                {
                    log.Debug("PUBLISH WAS SUCCESSFUL");
                    IsPortalConfigInvalid = Visibility.Collapsed;
                    SetNotificationsVisibility("in Publish after publish, prior to PopulateDMLists");
                    PopulateDMLists();

                    DisplayNotifications = false;

                    // RiMAPSelectedFolder must be set by now, either by the folder creation above
                    // or by the user's earlier choice.
                    Settings.Default.RiMAP_SelectedPortalFolderName = RiMAPSelectedFolder.Name;
                    Settings.Default.Save();
                }
                else
                {
                    // A timeout offers one retry. Yes clears the folder and publishes again, and
                    // No goes to the failure handling.
                    if (taskPublishContent.Result.Item2 == "0")
                    {
                        log.Warn("Publish failed because max tries on featureServiceWaitAvailable timed out, ask the user whether to try again: ");
                        var result0 = MessageBox.Show("The request to the Portal timed out. Would you like to try again?", "Request Timed Out", MessageBoxButton.YesNo);
                        switch (result0)
                        {
                            case System.Windows.MessageBoxResult.Yes:
                                log.Debug($"User would like to try again");
                                // The partly published items are removed from the folder before
                                // the retry.
                                var iTaskDeleted = PortalLibrary.DeleteAllFromFolder(MainModule.SelectedPortal, RiMAPFolderID, false, log);
                                await iTaskDeleted;
                                
                                UpdateStatus = "";
                                ProgressValue = 0;
                                IsPublishValid = false;
                                ShowProgress = true;

                                // The retry uses the same dictionaries, folder and progressor as
                                // the first attempt, and there is no further retry after it.
                                var taskPublishContent2 = PortalLibrary.PublishContentAsync(PSV, dctProjDashboardProjects, dctSearcherProjects, MainModule.SelectedPortal, LocalProjects, RiMAPFolderID, cp, log);
                                await taskPublishContent2;

                                if ((taskPublishContent2.Result.Item1))
                                {
                                    log.Debug("PUBLISH WAS SUCCESSFUL");
                                    IsPortalConfigInvalid = Visibility.Collapsed;
                                    SetNotificationsVisibility("in Publish after publish, prior to PopulateDMLists. For retry due to timeout");
                                    PopulateDMLists();

                                    DisplayNotifications = false;

                                    Settings.Default.RiMAP_SelectedPortalFolderName = RiMAPSelectedFolder.Name;
                                    Settings.Default.Save();
                                }
                                else
                                {
                                    // A second timeout is replaced by a readable message. A user
                                    // cancel shows no dialog at all.
                                    var failureMessage = taskPublishContent2.Result.Item2.ToString();
                                    if (taskPublishContent2.Result.Item2.ToString()=="0")
                                    {
                                        failureMessage = "Request to the Portal timed out. Please check your Portal access and network before trying again.";
                                    }
                                    log.Error($"Publish failed: " + taskPublishContent2.Result.Item2.ToString());
                                    ProgressText = "Publish Failed";

                                    if (taskPublishContent2.Result.Item2.ToString() != "Process cancelled by user.")
                                    {
                                        MessageBox.Show(failureMessage, "Publish failed");
                                    }
                                    //cleans out the items in the folder from the publish function (if there are any)
                                    var iTaskDeleted4 = PortalLibrary.DeleteAllFromFolder(MainModule.SelectedPortal, RiMAPFolderID, CreateFolder, log);
                                    await iTaskDeleted4;
                                    UpdateStatus = "";
                                    ProgressValue = 0;
                                    IsPublishValid = false;
                                    ShowProgress = false;
                                    cps.Dispose();
                                    DisplayErrorNotifiction = true;
                                    ErrorTextNotification = "The Publish failed. Please check your connection to the portal and try again. Or refer to the log file for further analysis.";

                                    // After a failed publish the folder selection and text are
                                    // cleared and the table is hidden. A full refresh then reloads
                                    // the lists, and the error notice is left showing.
                                    RiMAPSelectedFolder = null;
                                    ShowTable = Visibility.Collapsed;
                                    DisplayItem = string.Empty;
                                    UpdateStatus = "Updating the Data Management table...";
                                    PopulateDMLists();
                                    DefaultTextVis = Visibility.Visible;

                                    DisplayNotifications = true;

                                }
                                break;
                            case System.Windows.MessageBoxResult.No:

                                // Declining the retry is handled like the failed retry: message,
                                // cleanup of the folder, reset of the selection and a refresh with
                                // the error notice.
                                var failureMessage2 = taskPublishContent.Result.Item2.ToString();
                                if (taskPublishContent.Result.Item2.ToString() == "0")
                                {
                                    failureMessage2 = "Request to the Portal timed out. Please check your connection to the Portal and network before trying again.";
                                }
                                log.Error($"Publish failed: " + taskPublishContent.Result.Item2.ToString());
                                ProgressText = "Publish Failed";

                                if (taskPublishContent.Result.Item2.ToString() != "Process cancelled by user.")
                                {
                                    MessageBox.Show(failureMessage2, "Publish failed");
                                }
                                // Cleans out whatever the failed publish left in the folder before
                                // the selection is reset.
                                var iTaskDeleted2 = PortalLibrary.DeleteAllFromFolder(MainModule.SelectedPortal, RiMAPFolderID, CreateFolder, log);
                                await iTaskDeleted2;
                                UpdateStatus = "";
                                ProgressValue = 0;
                                IsPublishValid = false;
                                ShowProgress = false;
                                cps.Dispose();
                                DisplayErrorNotifiction = true;
                                ErrorTextNotification = "The Publish failed. Please check your connection to the Portal and network before trying again. Or refer to the log file for further analysis.";

                                RiMAPSelectedFolder = null;
                                ShowTable = Visibility.Collapsed;
                                DisplayItem = string.Empty;
                                UpdateStatus = "Updating the Data Management table...";
                                PopulateDMLists();
                                DefaultTextVis = Visibility.Visible;


                                DisplayNotifications = true;

                                break;

                        }
                    }
                    else
                    {
                        // Any other failure is reported unless the user cancelled, the folder is
                        // cleaned, and the selection is reset without starting a refresh.
                        log.Error($"Publish failed: " + taskPublishContent.Result.Item2.ToString());
                        ProgressText = "Publish Failed";

                        if (taskPublishContent.Result.Item2.ToString() != "Process cancelled by user.")
                        {
                            MessageBox.Show(taskPublishContent.Result.Item2.ToString(), "Publish failed");
                        }
                        var iTaskDeleted3 = PortalLibrary.DeleteAllFromFolder(MainModule.SelectedPortal, RiMAPFolderID, CreateFolder, log);
                        await iTaskDeleted3;
                        UpdateStatus = "";
                        ProgressValue = 0;
                        IsPublishValid = false;
                        ShowProgress = false;
                        cps.Dispose();


                        // Clearing the selection and the folder text sends the view back to its
                        // "choose a folder" state.
                        RiMAPSelectedFolder = null;
                        ShowTable = Visibility.Collapsed;
                        DisplayItem = string.Empty;
                        UpdateStatus = "Updating the Data Management table...";
                        DefaultTextVis = Visibility.Visible;
                    }

                }
                // Reached after success and after every handled failure. The bar moves to 16, and
                // then the final step reports as full.
                cps.Value = 16;
                // Refresh the data management table.
                log.Info("Refresh DM table after publish...");
                // From here on the callback reports the bar as full, so the closing step shows
                // "Done".
                LastProgressorTask = true;
                cps.Value += 1;
                cps.Message = "updating the status table...";
                // Leaving create-folder mode also keeps CreateFolderNot true, so the folder chosen
                // or created during this publish stays selected.
                CreateFolder = false;
                UpdateStatus = "";
                ProgressValue = 0;
            }
            catch (Exception ex)
            {
                // Unexpected errors are shown once, logged, and then the finally block runs.
                MessageBox.Show("An error was encountered. Please refer to the log file.", "Publish failed");
                log.Error("An error was caught on PUBLISH: " + ex);
            }
            finally
            {
                // Always clears both modes and create-folder mode, blanks the status so closing is
                // no longer blocked as a publish, and disposes the progressor.
                cps.Message = "DONE";
                IsPublishValid = false;
                IsSyncValid = false;
                CreateFolder = false;
                cps.Status = "";
                ShowProgress = false;
                cps.Dispose();
            }

            fullTime.Stop();
            TimeSpan ts = fullTime.Elapsed;
            log.Info($"Total Running Time for Publish: {ts.TotalMilliseconds}");
            log.Info($"____PUBLISH done____");


        }


        /// <summary>
        /// Asks for confirmation when projects will be added or removed, then synchronizes the
        /// portal with the local projects and the checkbox choices. On success it updates the
        /// dashboard widgets and refreshes the window. On failure it reports the problem or cleans
        /// up a cancelled run. The finally block always clears the sync flag and
        /// outstandingChanges.
        /// </summary>
        internal async void RunSync()
        {
            Stopwatch fullTime = new Stopwatch();
            fullTime.Start();
            LastProgressorTask = false;
            log.Info($"....Sync in DM SELECTED....");


            // Confirmation is only requested when something will be added or removed. Updates
            // alone, with both lists empty, run without asking.
            if (!string.IsNullOrEmpty(ProjectsToSync) || !string.IsNullOrEmpty(MissingLocalProjectNames))
            {
                var message = string.Empty;

                if (!string.IsNullOrEmpty(ProjectsToSync))
                {
                    message = message + "The following projects will be added to the portal:\r" + ProjectsToSync;
                }

                if (!string.IsNullOrEmpty(ExistingProjects))
                {
                    message = message + "\rThe following projects were found in the portal and will be updated appropriately:\r" + ExistingProjects;
                }

                if (!string.IsNullOrEmpty(MissingLocalProjectNames))
                {
                    message = message + "\rThe following projects will be removed from the portal to synchronize the databases:\r" + MissingLocalProjectNames;
                }
                log.Info($"Sync message: " + message);


                // Cancel leaves before any progressor is created, so nothing changes.
                if (MessageBoxResult.Cancel == MessageBox.Show(message, "Sync database with portal", MessageBoxButton.OKCancel, MessageBoxImage.Information))

                {
                    log.Info($"Sync was CANCELLED from the messageBox.");
                    return;
                }
            }

            log.Debug("Show Progress set to true");
            ShowProgress = true;
            // Progress is on a scale of 15: 1 at start, then 4, then one step after the sync and
            // one before the refresh. The "Synchronizing" status makes OnWindowClosing refuse to
            // close.
            cps = new CancelableProgressorSource(CancelableProgressorAction)
            {
                Message = "Synchronizing RiMAP data and applications with the portal...",
                Max = 15,
                Status = "Synchronizing"
            };
            cps.Value += 1;
            CancelableProgressor cp = cps.Progressor;
            CancelableProgressorAction(cp);

            // Sync is switched off at once so the command cannot start a second run.
            cps.Value += 3;
            try
            {

                IsSyncValid = false;

                Tuple<bool, string> myResult = null;

                // Checkbox choices are frozen into the dictionaries before they are sent with the
                // portal and local project lists.
                GetAppSelections(PSV);
                // Item1 of the result is success, and Item2 holds the message, with "Process
                // cancelled by user." marking a user cancel.
                var taskSynchronizeContent = PortalLibrary.SynchronizeUpdateContentAsync(MainModule.SelectedPortal, dctProjDashboardProjects, dctSearcherProjects, PortalProjects, LocalProjects, cp);
                await taskSynchronizeContent;
                myResult = taskSynchronizeContent.Result;
                // A null result is only logged, and the finally block still resets the flags.
                if (myResult != null)
                {
                    if (myResult.Item1 == true)
                    {
                        cps.Message = "Getting Portal configuration...";
                        cps.Value += 1;

                        IsPortalConfigInvalid = Visibility.Collapsed;

                        Settings.Default.RiMAP_SelectedPortalFolderName = RiMAPSelectedFolder.Name;
                        Settings.Default.Save();
                    }
                    else
                    {
                        log.Error($"Synchronize Content failed: " + myResult.Item2.ToString());
                        ProgressText = "Synchronize Failed";

                        // A user cancel empties the whole portal folder, while any other failure
                        // shows a message. Both then return without refreshing.
                        if (myResult.Item2.ToString() == "Process cancelled by user.")
                        {
                            var iTaskDeleted = PortalLibrary.DeleteAllFromFolder(MainModule.SelectedPortal, RiMAPFolderID, false, log);
                            await iTaskDeleted;
                        }
                        else
                        {
                            MessageBox.Show("An error was encountered. Please refer to the log file.", "Synchronize failed");
                        }
                        UpdateStatus = "";
                        ProgressValue = 0;
                        IsPublishValid = false;
                        ShowProgress = false;
                        cps.Dispose();
                        UpdateStatus = "Updating the Data Management table...";

                        // The return still runs the finally block, which clears the sync flag and
                        // the outstanding changes.
                        return;
                    }
                    // Check if the portal dashboard widgets have been configured to match the portal geodatabase.

                    await (PortalLibrary.UpdateDashboardWidgetsAsync(MainModule.SelectedPortal, _portalConfig.ProjectsDashboardItemId, PSV, cp, log));

                    // Refresh the data management table.
                    LastProgressorTask = true;
                    // The closing progress step for sync runs while LastProgressorTask is true, so
                    // the bar shows "Done".
                    cps.Message = "Updating the Data Management table...";
                    cps.Value += 1;

                    // With no list selection, the synced folder is selected, which runs the
                    // DisplayItem logic and rebuilds the table.
                    if (SelectedItem == null)
                    {
                        SelectedItem = RiMAPSelectedFolder;
                    }
                    log.Info("Refresh DM table after Sync...");
                    DisplayProcessingStatus = true;

                    // The refresh is async void and is not awaited, so DisplayProcessingStatus is
                    // turned off again while it may still be running.
                    PopulateDMLists();

                    DisplayProcessingStatus = false;
                    
                    SetNotificationsVisibility("end of Sync");


                    ShowProgress = false;
                }
                else
                {
                    // No result object came back, so nothing is refreshed and the error is only
                    // logged.
                    log.Error($" we got a null of syncResults...");
                }

            }
            catch (Exception e)
            {

                // Any exception resets the progress display and is reported and logged. The
                // finally block then clears the flags.
                ProgressText = "Sync Failed";
                UpdateStatus = "";
                ProgressValue = 0;

                log.Error("Sync failed");

                ShowProgress = false;
                MessageBox.Show("An error was encountered. Please refer to the log file.", "Sync failed");
                log.Error("An error was caught on SYNC: " + e);

            }
            finally
            {
                // Runs after every sync attempt. Changes count as handled and the status no longer
                // blocks closing.
                IsSyncValid = false;
                outstandingChanges = false;
                cps.Status = "";
                cps.Dispose();
            }

            fullTime.Stop();
            TimeSpan ts = fullTime.Elapsed;
            log.Info("Total Running Time for Sync: " + ts.TotalMilliseconds.ToString());
            log.Info($"____SYNC done____");
        }

        /// <summary>
        /// Reloads the signed-in user's folders from the root of their content. Returns true unless
        /// an HTTP error occurs, and other exceptions propagate to the caller.
        /// </summary>
        internal async Task<bool> UpdatePortalFolderList()
        {
            bool bSuccess = false;
            try
            {
                log.Debug("Sorting portal folder list...");
                // The list is emptied before the request, so it stays empty if the request fails.
                _portalFolders.Clear();
                 
                UserName = MainModule.SelectedPortal.GetSignOnUsername();
                log.Info($"Portal user: " + UserName);

                // An empty folder id asks for the user's root content, which carries the list of
                // folders.
                var getUserContent = MainModule.SelectedPortal.GetUserContentAsync(UserName, "");
                await getUserContent;

                UserContentTL = getUserContent.Result;

                // A null folder list adds nothing but still counts as success.
                if (UserContentTL.PortalFolders != null)
                {
                    foreach (PortalFolder folder in UserContentTL.PortalFolders)
                    {
                        _portalFolders.Add(folder);
                    }

                    log.Debug($"UpdatePortalFolderList: found and added {_portalFolders.Count()} folder names to the combobox list");
                }
                // Success only means the request completed, so an account with no folders also
                // returns true.
                bSuccess = true;
            }
            catch (HttpRequestException e)
            {
                // Connection failures are logged and return false, leaving the folder list empty.
                log.Error($"error in Update Portal Folder -> Server connection error: " + e);
            }

            return bSuccess;
        }
    }
}
