/*
 * Backs the single-project import dock pane. The user browses to an .rpp file, which loads the
 * scan lists in the background, and then runs the import into the selected geodatabase. Several
 * property setters also copy their values into MainModule, the shared state that other code reads.
 * RunImport checks the processing library, prepares or connects to the database, asks before
 * overwriting an existing project, imports, and then opens the map, while a cancelable progressor
 * feeds CancelableProgressorAction to move progress onto the UI thread. Show opens the pane only
 * after a host version check and a library check.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Microsoft.Win32;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using log4net.Repository.Hierarchy;
using log4net;
using ArcGIS.Desktop.Core;
using System.Windows.Interop;
using Window = System.Windows.Window;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;
using System.Windows.Documents;
using System.Threading.Tasks;
using RiMAP.Properties;
using System.Reflection;

using System.Windows.Controls;

using System.IO.Compression;
using RiMAP.Common;
using System.Windows.Media.Animation;

namespace RiMAP.UI.SingleImport
{
    internal class ImportDockpaneViewModel : DockPane
    {
        /// <summary>
        /// Assigned from MainModule.Log in the constructor; it is static so that the static Show
        /// method can use it.
        /// </summary>
        private static ILog log;

        /// <summary>
        /// Id that Show looks up through the DockPaneManager; it has to match the id the pane is
        /// registered under.
        /// </summary>
        private const string _dockPaneID = "RiMAP_UI_SingleImport_RiMAP_ImportDockpane";

        private string _rppItemPath = "";
        private string _commentsInput = "";
        private string _rppStatus = "";
        private string _rppMessage = "";
        private int _rppStatusValue;
        private string _previousText = string.Empty;
        private string _UpdateStatus;
        private string _ProgressText;
        /// <summary>
        /// _iProgressValue and _iProgressMax hold the last values the progress callback applied;
        /// starting them at -1 makes the first callback always differ from them.
        /// </summary>
        private int _iProgressValue = -1;
        private int _iProgressMax = -1;
        private ICommand _runImportCommand;
        private RelayCommand _btnCmd;
        private RelayCommand _cmdBrowse;
        private RelayCommand _btnRunCmd;
        private double _progressValue = 1;
        private double _maxProgressValue = 100;

        private List<IDisposable> _flushList = new List<IDisposable>();
        private bool _rppIsRequired = true;
        private string _currentUnits;

        /// <summary>
        /// Backs IsRunValid. RunImport sets it false at the start, sets it true again in its
        /// finally block when the library check passed, and leaves it false when that check fails.
        /// </summary>
        private bool _isRunValid = false;
        public bool _showProgress = false;

        /// <summary>
        /// Made visible while MainModule.PopulateLists runs on the QueuedTask started by the
        /// RppItemPath setter, and hidden again after that call returns.
        /// </summary>
        public System.Windows.Visibility FolderLoadAnimation { get => _folderLoadAnimation; set => SetProperty(ref _folderLoadAnimation, value, () => FolderLoadAnimation); }

        private System.Windows.Visibility _folderLoadAnimation = System.Windows.Visibility.Hidden;

        /// <summary>
        /// Registers this instance on MainModule.ImportDockpane so module code can reach the pane.
        /// It then enables collection synchronisation on the UI thread, which lets PopulateLists
        /// change the bound ListOfScanRecords from a background thread.
        /// </summary>
        internal ImportDockpaneViewModel()
        {
            log = MainModule.Log;
            UtilitiesLibrary.ConfigureLogging("Single Data Import");
            MainModule.ImportDockpane = this;

            UtilitiesLibrary.RunOnUiThread(() =>
            {
                BindingOperations.EnableCollectionSynchronization(MainModule.ListOfScanRecords, _lockItemCollection);
            });
        }

        /// <summary>
        /// Clearing through the properties rather than the fields also resets
        /// MainModule.MainRppItemPath and sets RppIsRequired back to true, so a reopened pane
        /// starts empty.
        /// </summary>
        protected override void OnHidden()
        {
            RppItemPath = "";
            CommentsInput = "";
        }

        public string RppItemPath
        {
            get { return _rppItemPath; }
            set
            {
                SetProperty(ref _rppItemPath, value, () => RppItemPath);

                // Every assignment, including an empty one, is copied to
                // MainModule.MainRppItemPath and switches the module to Single import mode.
                log.Info("Path to Rpp Item in dockpane: " + RppItemPath);
                MainModule.MainRppItemPath = RppItemPath;
                MainModule.ImportMode = "Single";

                // Only a path naming an existing file starts a load. An empty or missing path just
                // marks the field as required again.
                if (File.Exists(value))
                {
                    if (_rppItemPath == null || _rppItemPath == "") // If it gets cleared out
                    {
                        SetProperty(ref _rppIsRequired, true, () => RppIsRequired);
                        return;
                    }

                    // The file's folder becomes the current folder. Its setter copies it to
                    // MainModule.CurrentFolderDirectory before the queued PopulateLists call
                    // starts.
                    PaneCurrentFolderDirectory = Path.GetDirectoryName(_rppItemPath);
                    // The scan lists are filled on the QueuedTask without waiting for it, so
                    // RppIsRequired turns false while loading may still be running.
                    QueuedTask.Run(() =>
                            {
                                FolderLoadAnimation = System.Windows.Visibility.Visible;
                                //   Get only the bounding boxes or DataHolders of each scan project
                                MainModule.PopulateLists();
                                FolderLoadAnimation = System.Windows.Visibility.Hidden;
                            },
                         System.Threading.Tasks.TaskCreationOptions.None);
                    SetProperty(ref _rppIsRequired, false, () => RppIsRequired);
                }
                else SetProperty(ref _rppIsRequired, true, () => RppIsRequired);
            }
        }

        internal string PaneCurrentFolderDirectory
        {
            get { return _paneCurrentFolderDirectory; }
            set
            {
                // The value is mirrored into MainModule.CurrentFolderDirectory, so the two log
                // lines below print the same path.
                SetProperty(ref _paneCurrentFolderDirectory, value, () => PaneCurrentFolderDirectory);

                MainModule.CurrentFolderDirectory = _paneCurrentFolderDirectory;
                log.Info("The Current Folder Directory form Dockpane is: " + PaneCurrentFolderDirectory);
                log.Info("The Current Folder Directory form Main Module is: " + MainModule.CurrentFolderDirectory);
            }
        }

        /// <summary>
        /// Static, so the current folder is shared by every instance of this view model.
        /// </summary>
        private static string _paneCurrentFolderDirectory;

        public string CommentsInput
        {
            get { return _commentsInput; }
            set
            {
                SetProperty(ref _commentsInput, value, () => CommentsInput);
            }
        }

        public string RppMessage
        {
            get { return _rppMessage; }
            set { SetProperty(ref _rppMessage, value, () => RppMessage); }
        }

        public string RppStatus
        {
            get { return _rppStatus; }
            set { SetProperty(ref _rppStatus, value, () => RppStatus); }
        }

        public int RppStatusValue
        {
            get { return _rppStatusValue; }
            set { SetProperty(ref _rppStatusValue, value, () => RppStatusValue); }
        }

        public double ProgressValue
        {
            get
            {
                return _progressValue;
            }
            set
            {
                SetProperty(ref _progressValue, value, () => ProgressValue);
            }
        }

        public double MaxProgressValue
        {
            get
            {
                return _maxProgressValue;
            }
            set
            {
                SetProperty(ref _maxProgressValue, value, () => MaxProgressValue);
            }
        }

        public string UpdateStatus
        {
            get
            {
                return _UpdateStatus;
            }
            set
            {
                SetProperty(ref _UpdateStatus, value, () => UpdateStatus);
            }
        }

        public string ProgressText
        {
            get { return _ProgressText; }
            set
            {
                SetProperty(ref _ProgressText, value, () => ProgressText);
            }
        }

        public string CurrentUnits
        {
            get
            {
                return _currentUnits;
            }
            set
            {
                SetProperty(ref _currentUnits, value, () => CurrentUnits);
            }
        }

        public bool RppIsRequired
        {
            get
            {
                return _rppIsRequired;
            }
            set
            {
                SetProperty(ref _rppIsRequired, value, () => RppIsRequired);
            }
        }

        public bool IsRunValid
        {
            get
            {
                 // Every read logs the current value, so each binding refresh of the Run state
                 // appears in the log.
                 log.Info("Valid RUN changed to : " + _isRunValid);
                    return _isRunValid;
            }

            set
            {
                SetProperty(ref _isRunValid, value, () => IsRunValid);
            }
        }

        public bool ShowProgress
        {
            get
            {
                return _showProgress;
            }

            set
            {
                SetProperty(ref _showProgress, value, () => ShowProgress);
            }
        }

        public ICommand BrowseCommand
        {
            get
            {
                if (_cmdBrowse == null)
                {
                    // Created once, on first access. The command parameter from the view is passed
                    // to BrowseToRpp, and the command can always execute.
                    _cmdBrowse = new RelayCommand(BrowseToRpp, () => true, true, true);
                }

                return _cmdBrowse;
            }
        }

        public ICommand RunImportCommand
        {
            get
            {
                if (_runImportCommand == null)
                {
                      // Exceptions that RunImport throws synchronously, before its first await,
                      // are caught here and only logged. Because RunImport is async void, later
                      // exceptions never reach this catch.
                      _runImportCommand = new RelayCommand(() =>
                    {
                        try
                        {
                            RunImport();
                        }

                        catch (Exception ex)
                        {
                            log.Error("RUN error: " + ex);
                        }
                    }, () => true, true, true);
                }

                return _runImportCommand;
            }
        }

        public ICommand BtnCmd
        {
            get
            {
                if (_btnCmd == null)
                {
                    _btnCmd = new RelayCommand(() =>
                    {
                    }, () => true, true, true);
                }

                return _btnCmd;
            }
        }

        public ICommand BtnRunCmd
        {
            get
            {
                if (_btnRunCmd == null)
                {
                    _btnRunCmd = new RelayCommand(() =>
                    {
                    }, () => true, true, true);
                }

                return _btnRunCmd;
            }
        }

        /// <summary>
        /// Only the parameter "rppItemPath" gets the .rpp filter and title and has its result used.
        /// Any other non-null parameter opens a generic dialog whose result is discarded, and a
        /// null parameter does nothing.
        /// </summary>
        private void BrowseToRpp(object param)
        {
            if (param == null) return;

            string entryTitle = "Browse";
            string entryFilter = "";
            string entryExtension = "";

            if (param.ToString() == "rppItemPath")
            {
                entryExtension = ".rpp";
                entryFilter = "RiPROCESS Project|*.rpp";
                entryTitle = "Browse to item";
            }

            string fileName = MainModule.OpenBrowseDialog(entryTitle, entryFilter, entryExtension);

            if (param.ToString() == "rppItemPath")
            {
                // A null result, or the same path as now, leaves everything as it is. Otherwise
                // the module lists are cleared before the new path triggers a fresh load.
                if (fileName != null && fileName != RppItemPath)
                {
                    MainModule.ImportMode = "Single";
                    MainModule.ClearLists();

                    // Compares the last three characters exactly. For example, "C:\data\job.rpp"
                    // passes, while "job.RPP" is rejected with the message below.
                    if (fileName.Substring(fileName.Length - 3) == "rpp")
                    {
                        log.Debug("An rpp is set from the browse dialog " + fileName);
                        RppItemPath = fileName;
                    }

                    else
                    {
                        RppItemPath = "";
                        MessageBox.Show("Please select an *.rpp file", "Invalid file selection");
                    }
                }
            }
        }

        internal async void RunImport()
        {
            Stopwatch sWatch = new Stopwatch();
            sWatch.Start();
            log.Info(".....................RUN SELECTED.....................");

            // Run stays disabled until the finally block re-enables it; if the library check
            // fails, it stays disabled.
            IsRunValid = false;

            //  Check install of RiPROCESS
            Tuple<bool, string> tupleRdblib = RppLibrary.CheckRdblib();

            // The maximum starts at the scan record count plus 11, so 4 records give 15. Every
            // change to this source is reported through CancelableProgressorAction.
            CancelableProgressorSource cps = new CancelableProgressorSource(CancelableProgressorAction)
            {
                Max = (uint)MainModule.ListOfScanRecords.Count + 11,
                Status = "Importing",
                Message = "Importing..."
            };
            cps.Value += 1;  // Starting to Validate the DB connection

            CancelableProgressor cProg = cps.Progressor;

            // Item1 tells whether the library check passed. On success, Item2 is passed to the
            // prepare and import calls; on failure, it is shown as the error text.
            if (tupleRdblib.Item1)
            {
                try
                {
                    try
                    {
                        ShowProgress = true;

                        // let's make sure the comments are never null
                        if (CommentsInput == null) { CommentsInput = ""; }

                        // The comments are copied to MainModule before preparation starts, so the
                        // import can read them.
                        MainModule.CommentsInput = CommentsInput;
                        // Prepares or connects to the target geodatabase, reporting through the
                        // same progressor. The geodatabase it returns is reused for the existence
                        // check and for the import.
                        Task<(bool result, Geodatabase geodatabase)> taskPrepareImport =
                            GeodataLibrary.PrepareForImportAsync(tupleRdblib.Item2, MainModule.PofxFullAvailable, MainModule.PofxIndiAvailable, cProg);

                        await taskPrepareImport;

                        // A failed preparation is reported and skips the import. On success, if
                        // preparation used fewer than 11 steps, the maximum is reset to records +
                        // current value + 1; for example, 4 records at value 7 give 12.
                        if (!taskPrepareImport.Result.result)
                        {
                            log.Error("An error occured while creating or connecting to the database.");
                            MessageBox.Show("An error occured while creating or connecting to the database.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        else
                        {
                            // Fix for when no ScanRecords is null or ccount is 0
                            if (cProg.Value < 11)
                                cps.Max = (uint)MainModule.ListOfScanRecords.Count + cProg.Value + 1;

                            // Checking if project already exists
                            bool projectExists = Task.Run(async () => await GeodataLibrary.ProjectExists(taskPrepareImport.Result.geodatabase, MainModule.ListOfProjectInfo[0].ProjectName)).Result;

                            // The existence check waits synchronously on a thread-pool task and
                            // reads ListOfProjectInfo[0], so at least one project entry must be
                            // loaded. An empty list throws, and the catch below logs it.
                            if (projectExists)
                            {
                                // The Yes/No box returns only Yes or No. Yes sets OverwriteFlag
                                // for the import. No returns out of the try, so the finally block
                                // still refreshes counts and re-enables Run, but the comment reset
                                // and the timing log are skipped.
                                MessageBoxResult userResponse = System.Windows.MessageBox.Show($"'{MainModule.ListOfProjectInfo[0].ProjectName}' already exists in this workspace. Would you like to overwrite it?", "Project Already Exists", MessageBoxButton.YesNo);

                                if (userResponse == MessageBoxResult.Yes) MainModule.OverwriteFlag = true;
                                else if (userResponse == MessageBoxResult.No)
                                {
                                    MainModule.OverwriteFlag = false;
                                    return;
                                }
                            }

                            // Import project
                            Task<bool> taskImport =
                                GeodataLibrary.ImportOnlyAsync(tupleRdblib.Item2, taskPrepareImport.Result.geodatabase, MainModule.PofxFullAvailable, MainModule.PofxIndiAvailable, cProg);

                            // Imports into the prepared geodatabase using the same progressor;
                            // only a true result counts as success.
                            await taskImport;

                            if (taskImport.Result)
                            {
                                // On success, the pane's own progress fields are reset and the
                                // Contents pane is activated before the map is opened.
                                UpdateStatus = "";
                                ProgressValue = 0;
                                ProgressText = "Complete";

                                var pane = FrameworkApplication.DockPaneManager.Find("esri_core_contentsDockPane");
                                pane.Activate();

                                await ProLibrary.OpenMapAndFL("After Import");
                            }

                            else
                            {
                                log.Error("An error occured while importing the project.");
                                MessageBox.Show("An error occured while importing the project.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            }

                            taskImport = null;
                        }

                        // These resets run whichever way preparation ended, but not after the
                        // No-overwrite return or after an exception.
                        ProgressText = "";
                        CommentsInput = "";
                        taskPrepareImport = null;
                    }

                    catch(Exception ex) 
                    { 
                        log.Error("An error was caught on MAIN run: " + ex.Message);
                    }
                }

                finally
                {
                    // get a count of what's in the DB destination path
                    Task<Tuple<long, long>> taskWspCounts = UtilitiesLibrary.GetWspInfoCounts(RiMAP.Properties.Settings.Default.RiMAP_SelectedDatabase_Path);
                    // Workspace counts are read from the saved database path and stored in
                    // MainModule.ProjTrajCounts after every run that passed the library check.
                    await taskWspCounts; 
                    MainModule.ProjTrajCounts = taskWspCounts.Result;

                    // Disposing the source ends this run's progress reporting. The pane then hides
                    // progress, re-enables Run and clears the path, which also marks the .rpp
                    // field as required again.
                    cps.Dispose(); 

                    ShowProgress = false;
                    IsRunValid = true;
                    RppItemPath = "";
                }
            }

            else 
            {
                // The run ends without any progress or database work, and Item2 is shown as the
                // reason.
                IsRunValid = false;
                MessageBox.Show(tupleRdblib.Item2, "Error");
            }

            sWatch.Stop();
            TimeSpan t2 = sWatch.Elapsed;
            log.Info("Total Running Time: " + t2.TotalMilliseconds);
            log.Info("________________________________________________________IMPORT DONE________________________________________________________");
        }

        /// <summary>
        /// Copies the progressor's values into locals first, so the dispatched lambda uses this
        /// call's values even if the progressor has moved on.
        /// </summary>
        internal void CancelableProgressorAction(CancelableProgressor p_cp)
        {
            var iProgressValue = (int)p_cp.Value;
            var iProgressMax = (int)p_cp.Max;
            var sText = p_cp.Message;
            var oStatus = p_cp.Status;

            // On the UI thread the update runs inline. Otherwise the same update is queued with
            // BeginInvoke at Background priority, and this method returns at once.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // A changed maximum updates only MaxProgressValue in this call. The value itself
                // is applied on a later call in which the maximum is unchanged.
                if (_iProgressMax != iProgressMax)
                {
                    MaxProgressValue = iProgressMax;
                }

                else if (_iProgressValue != iProgressValue)
                {
                    ProgressValue = iProgressValue;
                    // The percentage uses integer division; for example, value 3 of maximum 12
                    // gives 300/12 = 25 and shows 25%. Reaching the maximum shows Done instead.
                    ProgressText = iProgressValue == iProgressMax ? "Done" : $"{iProgressValue * 100 / iProgressMax:0}%";
                }
                if (sText != _previousText)
                {
                    UpdateStatus = sText;
                }

                // The remembered values are updated on every call, even when nothing was pushed,
                // so the next comparison is against this call.
                _previousText = sText;
                _iProgressValue = iProgressValue;
                _iProgressMax = iProgressMax;
            }

            else
            {
                // Same logic as the inline branch, so in both branches the remembered fields are
                // read and written only on the dispatcher thread.
                Application.Current.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        if (_iProgressMax != iProgressMax)
                        {
                            MaxProgressValue = iProgressMax;
                        }

                        else if (_iProgressValue != iProgressValue)
                        {
                            ProgressValue = iProgressValue;
                            ProgressText = iProgressValue == iProgressMax ? "Done" : $"{iProgressValue * 100 / iProgressMax:0}%";
                        }
                        if (sText != _previousText)
                        {
                            UpdateStatus = sText;
                        }

                        _previousText = sText;
                        _iProgressValue = iProgressValue;
                        _iProgressMax = iProgressMax;
                    }));
            }
        }

        //	---------------------------------------  DOCKPANE Button Space  ------------------------------------------//

        protected override void OnHelpRequested()
        {
            UtilitiesLibrary.ShowUserGuide();
        }

        internal static void Show()
        {
            DockPane pane = FrameworkApplication.DockPaneManager.Find(_dockPaneID);

            if (pane == null)
                return;

            // Reads the file version of the host's entry assembly and parses its first three
            // characters with the invariant culture. For example, a version starting 3.1 gives 3.1
            // and passes, while one starting 2.9 gives 2.9 and is refused with a message.
            string appCorrectVer = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetEntryAssembly().Location).FileVersion;

            if (System.Convert.ToDouble(appCorrectVer.Substring(0, 3), System.Globalization.CultureInfo.InvariantCulture) < 3.0)
            {
                log.Error("Wrong ArcGIS Pro version. Current version: " + appCorrectVer);

                MessageBox.Show("Please make sure you are using a compatible ArcGIS Pro version. (3.0 or higher)");

                return;
            }

            else
                log.Info("Correct pro version");

            // The pane is activated only when the library check passes; otherwise its message is
            // shown and the pane is not activated.
            Tuple<bool, string> tupleRdblib = RppLibrary.CheckRdblib();

            if (!tupleRdblib.Item1)
            {
                MessageBox.Show(tupleRdblib.Item2, "Error");
            }

            else
            {
                pane.Activate();
            }
        }

        public string Heading
        {
            get => _heading;
            set => SetProperty(ref _heading, value, () => Heading);
        }

        /// <summary>
        /// The lock WPF takes when reading ListOfScanRecords: the module's own lock, which its
        /// populate passes hold when they change that collection.
        /// </summary>
        private readonly object _lockItemCollection = MainModule._lockItemCollection;
        private string _heading = "";
    }
}
