/*
 * Sets up a RiMAP geodatabase, imports scan project data into it, removes a project's rows, checks
 * whether a project is already stored, and opens geodatabase connections. PrepareForImportAsync
 * runs first: it creates or checks the target database, saves the resolved path in
 * RiMAP_Geodatabase_Path, builds the schema objects and marks them as present in MainModule.
 * ImportOnlyAsync then reads that saved path, opens its own connection, decides on overwrite
 * through IfProjectExists, reads the main trajectory and generates features. It ends by writing a
 * batch report and resetting shared MainModule state. Most state moves through static MainModule
 * members and Properties.Settings.Default rather than through parameters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Desktop.Editing.Attributes;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Mapping.Events;
using ArcGIS.Desktop.Editing;
using IOPath = System.IO.Path;
using RiMAP.Properties;
using ArcGIS.Desktop.Framework.Gdb;
using System.Linq;
using System.IO;
using static System.Net.Mime.MediaTypeNames;
using ArcGIS.Desktop.Mapping.Internal.AttributeEditorJS;
using Geometry = ArcGIS.Core.Geometry;
using log4net.Core;
using System.Windows.Media.TextFormatting;
using System.Net.Mail;
using ArcGIS.Desktop.Mapping.Controls;
using ArcGIS.Desktop.Internal.Layouts.Editing;
using ArcGIS.Desktop.Internal.Geoprocessing.Tools;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;

namespace RiMAP
{
    internal partial class GeodataLibrary
    {
        /// <summary>
        /// Returns a success flag and the opened connection. The connection can be non-null even
        /// when the flag is false, for example when object creation fails after the database was
        /// opened. Failures are logged rather than thrown, so callers must check the flag.
        /// </summary>
        internal static async Task<(bool,Geodatabase)> PrepareForImportAsync(string rdbLibPath, bool pofxFullAvailable, bool pofxIndiAvailable, CancelableProgressor p_cp)
        {
            log4net.ILog log = MainModule.Log;
            log.Info("..~~~ PrepareForImportAsync ~~~");

            Geodatabase gdbRiMAP = null;
            bool bSuccess = false;
            try
            {
                // Runs before any geodatabase work so that every later step runs with editing
                // turned on.
                await MainModule.CheckEditingEnabled();

                string sWorkspacePath = Properties.Settings.Default.RiMAP_SelectedWorkspace_Path;
                string sGdbPath = Properties.Settings.Default.RiMAP_SelectedDatabase_Path;
                log.Info("Chosen Workspace Path MM = " + sWorkspacePath + " and selected dbpath MM = " + sGdbPath);
                log.Debug($"The Create New Gdb flags is {MainModule.FlagCreateNewGdb}");
                Task<string> taskGetGeodatabasePath;
                // FlagCreateNewGdb chooses between building a new database in the selected
                // workspace and reusing the database the user selected.
                if (MainModule.FlagCreateNewGdb)
                {
                    taskGetGeodatabasePath = ProLibrary.GetRiMAPGDBPathAsync(sWorkspacePath, Properties.Settings.Default.RiMAP_SelectedDatabase_Name, p_cp);
                    await taskGetGeodatabasePath;
                    // A null path means creation failed; the method returns (false, null) and
                    // leaves the create flag set.
                    if (taskGetGeodatabasePath.Result == null)
                    {
                        log.Error("Error with creating new database in PrepareForImportAsync.");
                        return(bSuccess, gdbRiMAP);
                    }

                    // Only this branch updates MainModule.GeodatabasePath.
                    // DeleteProjectFromLocalDBAsync connects through that member, while the import
                    // reads the settings value.
                    MainModule.GeodatabasePath = taskGetGeodatabasePath.Result;
                    Properties.Settings.Default.RiMAP_Geodatabase_Path = taskGetGeodatabasePath.Result;
                    Properties.Settings.Default.Save();

                    FrameworkApplication.State.Activate("active_state_addgdb");

                    // Clearing the flag means a later call takes the existing-database branch and
                    // does not create the database again.
                    MainModule.FlagCreateNewGdb = false;
                }
                else
                {
                    string sDbType = "file";
                    // The type is taken from the last four characters, and the comparison is
                    // case-sensitive. For example, "D:\conn\lib.sde" gives "sde" and
                    // "D:\data\lib.gdb" gives "file". A path shorter than four characters throws
                    // here, and the outer catch turns that into a failed result.
                    if (Properties.Settings.Default.RiMAP_SelectedDatabase_Path.Substring(Properties.Settings.Default.RiMAP_SelectedDatabase_Path.Length - 4) == ".sde") // value is .sde
                    {
                        sDbType = "sde";
                    }

                    taskGetGeodatabasePath = CheckDBPathAndAddAsync(Properties.Settings.Default.RiMAP_SelectedDatabase_Path, sDbType, p_cp);
                    await taskGetGeodatabasePath;
                    if (taskGetGeodatabasePath.Result == null)
                    {
                        log.Error("Error with checking existing database in PrepareForImportAsync.");
                        return (bSuccess, gdbRiMAP);
                    }

                    Properties.Settings.Default.RiMAP_Geodatabase_Path = taskGetGeodatabasePath.Result;
                    Properties.Settings.Default.Save();
                }

                // GetGeodatabaseAsync catches its own errors, so gdbRiMAP can be null here without
                // an exception.
                Task<Geodatabase> taskGetCreateGeodatabase = GetGeodatabaseAsync(Properties.Settings.Default.RiMAP_Geodatabase_Path, p_cp);
                await taskGetCreateGeodatabase;
                gdbRiMAP = taskGetCreateGeodatabase.Result;


                // The default projection sets only the output coordinate system, through its WKID.
                // Every other geoprocessing environment is passed as null so that it stays unset.
                SpatialReference mapSR = SpatialReferenceBuilder.CreateSpatialReference(MainModule.defaultProjection);
                var args = Geoprocessing.MakeEnvironmentArray(workspace: null, qualifiedFieldNames: null,
                            scratchWorkspace: null, overwriteoutput: null, XYResolution: null,
                            outputCoordinateSystem: mapSR.Wkid, referenceScale: null, configKeyword: null,
                            maintainSpatialIndex: null, extent: null, cellSizeProjectionMethod: null, autoCommit: null,
                            geographicTransformations: null, MTolerance: null, XYTolerance: null,
                            dataQuality: null, outputMFlag: null, outputZFlag: null, preserveGlobalIds: null,
                            PreserveReplicaSyncInfo: null, ZResolution: null, scanAllFeatureClasses: null,
                            raster_storage: null, tileSize: null, overlapSize: null, settingYChange: null,
                            settingXChange: null, defaultBandCount: null, pyramidSourceFormat: null, multidimensional_raster: null,
                            Output_CellSize: null, zTolerance: null, restoreCacheDir: null, restoreSymbolFile: null,
                            cacheSymbolFile: null, maxRAMPercent: null, cacheDir: null, transferSymbols: null,
                            cachingBehavior: null, calculateStatistics: null, workingDirectory: null, downloadDirectory: null,
                            downloadMaxChunkSize: null, statisticsView: null, adaptiveStride: null, adaptiveStrideMax: null,
                            adaptiveStrideMinDimSize: null, maxSubarraySize: null, guaranteedSampleMissRate: null, workHorizonEnd: null,
                            workHorizonInterval: null, export_statistics_file_max_size_mb: null, export_statistics_file_keep_time_hours: null,
                            export_statistics_file_min_disk_space_mb: null, export_statistics_file_max_num_files: null);


                // Object creation works from the saved path rather than from the connection opened
                // above.
                Task<bool> taskGetCreateGeodatabaseObjects = CreateGeodatabaseObjectsAsync(Properties.Settings.Default.RiMAP_Geodatabase_Path, args, mapSR, p_cp);
                await taskGetCreateGeodatabaseObjects;
                if (!taskGetCreateGeodatabaseObjects.Result)
                {
                    log.Error("Error with checking or creating database objects in PrepareForImportAsync.");
                    return (bSuccess, gdbRiMAP);
                }

                // These flags are set only after schema creation reports success. They tell later
                // steps that the feature classes, the project table and the relationship classes
                // exist. ImportOnlyAsync, for example, reads ProjectTblExists before checking for
                // duplicates.
                bSuccess = true;
                MainModule.TrajectoryFCExists = true;
                MainModule.OverviewFCExists = true;
                MainModule.ExtentFCExists = true;
                MainModule.LocationFCExists = true;
                MainModule.ProjectTblExists = true;

                MainModule.ProjectTrajectoryRCExists = true;
                MainModule.ProjectExtentRCExists = true;
                MainModule.ProjectLocationRCExists = true;
                MainModule.ProjectOverviewRCExists = true; 
            }
            catch (Exception e)
            {
                // Any exception here leaves bSuccess false. The existence flags keep whatever
                // values they had before the call.
                log.Error("exception on PrepareForImportAsync: " + e);
            }
            return (bSuccess, gdbRiMAP);
        }



        /// <summary>
        /// The gdbRiMAP argument is replaced by a fresh connection opened from the saved path, and
        /// that fresh connection is disposed in the finally block. Returns true only when feature
        /// generation succeeded, no trajectory or generation error was recorded, and the finally
        /// block did not override the result.
        /// </summary>
        internal static async Task<bool> ImportOnlyAsync(string rdbLibPath, Geodatabase gdbRiMAP, bool pofxFullAvailable, bool pofxIndiAvailable, CancelableProgressor p_cp)
        {
            log4net.ILog log = MainModule.Log;
            log.Info($"..~~~~~~~~Generate Async~~~~~~~~.. inputs: full pofx? {pofxFullAvailable} indi pofx? {pofxIndiAvailable}");

            bool bSuccess = false;
            bool bErrorForBatchReport = false;
            Exception eError = new Exception("There was an issue with the Import. Please refer to the log file.");
            Stopwatch totalTimer = new Stopwatch();
            totalTimer.Start();


            try
            {
                await MainModule.CheckEditingEnabled();

                // The scan records, sensor descriptions and project info lists are read from
                // MainModule and are handed unchanged to the feature generators.
                ObservableCollection<rppScanRecord> itemsInScanRecord = MainModule.ListOfScanRecords;
                ObservableCollection<rppSensorDescription> itemsInScannerDescription = MainModule.ListOfSensorDescriptions;
                ObservableCollection<rppProject> itemsInProjectInfo = MainModule.ListOfProjectInfo;

                // Uses the same single-setting environment array as PrepareForImportAsync, so
                // generated features are output in the default projection.
                SpatialReference canonicalSR = SpatialReferenceBuilder.CreateSpatialReference(MainModule.defaultProjection);
                var args = Geoprocessing.MakeEnvironmentArray(workspace: null, qualifiedFieldNames: null,
                            scratchWorkspace: null, overwriteoutput: null, XYResolution: null,
                            outputCoordinateSystem: canonicalSR.Wkid, referenceScale: null, configKeyword: null,
                            maintainSpatialIndex: null, extent: null, cellSizeProjectionMethod: null, autoCommit: null,
                            geographicTransformations: null, MTolerance: null, XYTolerance: null,
                            dataQuality: null, outputMFlag: null, outputZFlag: null, preserveGlobalIds: null,
                            PreserveReplicaSyncInfo: null, ZResolution: null, scanAllFeatureClasses: null,
                            raster_storage: null, tileSize: null, overlapSize: null, settingYChange: null,
                            settingXChange: null, defaultBandCount: null, pyramidSourceFormat: null, multidimensional_raster: null,
                            Output_CellSize: null, zTolerance: null, restoreCacheDir: null, restoreSymbolFile: null,
                            cacheSymbolFile: null, maxRAMPercent: null, cacheDir: null, transferSymbols: null,
                            cachingBehavior: null, calculateStatistics: null, workingDirectory: null, downloadDirectory: null,
                            downloadMaxChunkSize: null, statisticsView: null, adaptiveStride: null, adaptiveStrideMax: null,
                            adaptiveStrideMinDimSize: null, maxSubarraySize: null, guaranteedSampleMissRate: null, workHorizonEnd: null,
                            workHorizonInterval: null, export_statistics_file_max_size_mb: null, export_statistics_file_keep_time_hours: null,
                            export_statistics_file_min_disk_space_mb: null, export_statistics_file_max_num_files: null);

                string sWorkspacePath = Properties.Settings.Default.RiMAP_SelectedWorkspace_Path;
                string sGdbPath = Properties.Settings.Default.RiMAP_SelectedDatabase_Path;
                log.Info("Chosen Workspace Path MM = " + sWorkspacePath + " and selected dbpath MM = " + sGdbPath);
                log.Debug($"The Create New Gdb flags is {MainModule.FlagCreateNewGdb}");
                Task<Geodatabase> taskGetCreateGeodatabase = GetGeodatabaseAsync(Properties.Settings.Default.RiMAP_Geodatabase_Path, p_cp);
                await taskGetCreateGeodatabase;
                gdbRiMAP = taskGetCreateGeodatabase.Result;

                // The duplicate check runs here only outside "Single" mode, and only when the
                // project table is known to exist. Returning false from inside the try still runs
                // the finally block, which records a "not imported successfully" summary.
                if (MainModule.ImportMode != "Single")
                {
                    if (MainModule.ProjectTblExists)
                    {
                        log.Debug("RiMAP geodatabase objects exist, checking project existence...");
                        if(!IfProjectExists(gdbRiMAP, itemsInScanRecord, p_cp))
                            return false;
                    }
                }

                if (MainModule.OverwriteFlag)
                {
                    // Uses the project that the first scan record refers to, so there must be at
                    // least one scan record. With an empty list this index throws, and the outer
                    // catch handles it as a generation error.
                    MainModule.BatchProjOverwritesList.Add(MainModule.ListOfProjectInfo[itemsInScanRecord[0].ProjectReference].ProjectName);
                }

                // Trajectory reading has its own try, so a failure here marks the batch report as
                // failed but still lets feature generation run.
                try
                {
                    if (pofxFullAvailable)
                    {
                        log.Debug("..ReadPOFX full trajectory");
                        // On the POFX path, every referenced main trajectory is read. An empty
                        // reference list stops the import with false.
                        MainModule.ReferencedTrajPaths = RppLibrary.IdentifyMainRefTrajectory();
                        if (MainModule.ReferencedTrajPaths.Count == 0)
                        {
                            log.Error("No main trajectories are referenced in this project!!");
                            return false;
                        }
                        else
                        {
                            foreach (KeyValuePair<int, string> trajKVP in MainModule.ReferencedTrajPaths)
                            {
                                RppLibrary.ReadPofx(rdbLibPath, trajKVP.Value, p_cp);
                            }
                        }
                    }
                    else
                    {
                        log.Debug("..Read POF Binary Distance full trajectory");
                        // On the binary POF path, only the first entry of the referenced
                        // trajectories is read. The foreach exits after taking one value.
                        MainModule.ReferencedTrajPaths = RppLibrary.IdentifyMainRefTrajectory();
                        string sPofFullPath = string.Empty;
                        foreach (KeyValuePair<int, string> trajKVP in MainModule.ReferencedTrajPaths)
                        {
                            sPofFullPath = trajKVP.Value;
                            break;
                        }
                        // The read runs on the ArcGIS Pro worker thread with the progressor
                        // attached. Item1 reports success, Item2 is the distance, and Item3 is a
                        // message.
                        Tuple<bool, double, string> fullPofResult = await QueuedTask.Run(() =>
                        {
                            return RppLibrary.ReadPOFBinaryDistance(sPofFullPath, "FULL", p_cp);

                        }, p_cp, TaskCreationOptions.None);

                        if (fullPofResult.Item1)
                        {
                            log.Debug($@"Read full pof: " + fullPofResult.Item3);
                            // The distance adds to a running total, which the finally block resets
                            // to 0 once the import ends.
                            MainModule.TotalScannerOnDistance += fullPofResult.Item2;
                        }
                        else
                        {
                            // A failed POF read only logs a warning. Unlike an exception, it does
                            // not set the batch error flag.
                            log.Warn($@"FULL POF WAS NOT READ PROPERLY " + fullPofResult.Item3);
                        }
                    }
                }
                catch (Exception ex) //if only full trajectory is missing, still continue to generate features
                {
                    // Setting bErrorForBatchReport here later forces the summary to report
                    // failure, even if feature generation returns true.
                    log.Error($@"Error caught while getting main trajectory path: {ex}");
                    MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Error with main trajectory path.", ex.ToString(), "detail");
                    bErrorForBatchReport = true;
                }



                // The individual-trajectory POFX flag picks the generator. Only the POFX generator
                // receives rdbLibPath. bSuccess takes the generator's result directly.
                if (pofxIndiAvailable)
                {
                    log.Debug("#############POFX###########");
                    Task<bool> taskGenerateFeatures = GenerateFeaturesPOFXAsync(rdbLibPath, gdbRiMAP, args, itemsInScanRecord,
                    itemsInScannerDescription, itemsInProjectInfo, Properties.Settings.Default.RiMAP_Geodatabase_Path,
                    canonicalSR,  p_cp);
                    await taskGenerateFeatures;
                    bSuccess = taskGenerateFeatures.Result;
                }
                else
                {
                    log.Debug("~~~~~~POF~~~~~~~~");
                    Task<bool> taskGenerateFeatures = GenerateFeaturesPOFAsync(gdbRiMAP, args, itemsInScanRecord,
                    itemsInScannerDescription, itemsInProjectInfo, Properties.Settings.Default.RiMAP_Geodatabase_Path,
                    canonicalSR,  p_cp);
                    await taskGenerateFeatures;
                    bSuccess = taskGenerateFeatures.Result;
                }                
            }
            catch (Exception e)
            {
                // Generation exceptions are logged, added to the batch list as a detail entry, and
                // shown through the progressor message. The finally block then turns them into a
                // failure summary.
                log.Error("caught exception on Import Async: " + e);
                MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Error with generating features.", e.ToString(), "detail");
                bErrorForBatchReport = true;
                p_cp.Message = e.Message;

            }
            finally
            {
                // Writes a header entry so that the entries after it are grouped as this project's
                // result.
                MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "IMPORT RESULT:", "", "");
                string errors = string.Empty;
                // Collects every record that was dropped during generation into one text block,
                // which is used both for the log and for the summary.
                foreach (KeyValuePair<string, string> kvp in MainModule.RecordsThatWereRemoved)
                {
                    errors = errors + $"\n\t\t       The following record was removed from the project: {kvp.Key} because {kvp.Value}";

                }
                log.Info($@"Summary: {errors}");

                // With no removed records, the summary depends on the error flag first and then on
                // bSuccess. For example, if generation returned true but trajectory reading threw,
                // the flag wins, bSuccess becomes false and the method returns false.
                if (string.IsNullOrEmpty(errors))//the operation was successful
                {
                    if (bErrorForBatchReport)//an error was caught in the operation table
                    {
                        MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Project was not imported successfully.", "", "summary");
                        // Because the return comes after the finally block, this assignment
                        // changes the value the method returns.
                        bSuccess = false;
                    }
                    else if(bSuccess) //add success message
                    {
                        MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Project imported successfully.", "", "summary");
                    }
                    else
                    {
                        MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Project was not imported successfully.", "", "summary");
                    }
                }
                else
                {
                    // Each removed record also gets its own detail entry. A true bSuccess then
                    // becomes a success-with-issues summary that carries the collected text.
                    foreach (KeyValuePair<string, string> kvp in MainModule.RecordsThatWereRemoved)
                    {
                        errors = errors + $"\n\t\t       The following record was removed from the project: {kvp.Key} because {kvp.Value}";
                        MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, $@"The following record was removed from the project: {kvp.Key} because {kvp.Value}", $@"detail", "");
                    }

                    if (bSuccess)
                    {
                        MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Project imported successfully but with some issues.", errors, "summary");
                    }
                    else
                    {
                        MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Project was not imported successfully.", "", "summary");
                    }
                }

                // Cleared here so that records removed in this project do not show up in the next
                // import's report.
                MainModule.RecordsThatWereRemoved.Clear();

                // Disposes the connection opened at the start of this method. Callers should not
                // use their own gdbRiMAP argument as if this method kept it open.
                if (gdbRiMAP != null)
                {
                    gdbRiMAP.Dispose();
                }
                    
                // Both totals are module-wide accumulators, so they are reset for the next
                // project.
                MainModule.TotalCaptureDistance = 0;
                MainModule.TotalScannerOnDistance = 0;
            }

            return bSuccess;
        }
        //end Import Only


        internal static async Task DeleteProjectFromLocalDBAsync(string projectName)
        {
            // Connects through MainModule.GeodatabasePath and deletes the project table rows whose
            // ProjectName matches. Failures are logged, not thrown. The workspace counts are
            // refreshed in every case.
            log4net.ILog log = MainModule.Log;
            log.Info("..Delete Project from Local DB Async.." + projectName);
            try
            {
                string sTableName = Settings.Default.RiMAP_Table_Name_Project;

                Geodatabase gdbRiMAP = null;

                log.Info("Deleting current rows of project...");
                log.Debug("finding gdb path:: " + Settings.Default.RiMAP_Geodatabase_Path);
                log.Debug("using gdb path:: " + MainModule.GeodatabasePath);

                bool bDeleted = false;
                // The connection and the edit run inside QueuedTask.Run because ArcGIS Core data
                // access must run on the Pro worker thread.
                await QueuedTask.Run(() =>
                {
                    // Create a connection to the RiMAP geodatabase.
                    if (MainModule.GeodatabasePath.Substring(MainModule.GeodatabasePath.Length - 4) == ".sde") // value is .sde
                    {
                        gdbRiMAP = new Geodatabase(
                        new DatabaseConnectionFile(new Uri(MainModule.GeodatabasePath, UriKind.Absolute)));
                    }
                    else
                    {
                        gdbRiMAP = new Geodatabase(
                        new FileGeodatabaseConnectionPath(new Uri(MainModule.GeodatabasePath, UriKind.Absolute)));
                    }


                    // Delete the rows based on project name.
                    using (Table table = gdbRiMAP.OpenDataset<Table>(sTableName))
                    {
                        // Single quotes in the name are doubled so that the name stays one SQL
                        // literal. For example, O'Neil becomes 'O''Neil'.
                        string sqlDeleteQuery =
                            "ProjectName = '" + projectName?.Replace("'", "''") + "'";
                        QueryFilter queryFilter = new QueryFilter { WhereClause = sqlDeleteQuery };
                        // An ObjectID selection is enough here, since only the IDs are passed to
                        // the delete.
                        ArcGIS.Core.Data.Selection rowSelection = table.Select(queryFilter, SelectionType.ObjectID, SelectionOption.Normal);

                        var editOp = new EditOperation()
                        {
                            Name = "Delete features",
                            SelectNewFeatures = false
                        };
                        try
                        {
                            // The delete is queued in an edit operation and applied only by
                            // Execute. When Execute returns true, the edits are then saved to the
                            // project.
                            editOp.Delete(table, rowSelection.GetObjectIDs());
                            bDeleted = editOp.Execute();
                            if (bDeleted)
                                Project.Current.SaveEditsAsync();
                            else
                                log.Error("The edit operation did not execute. " + editOp.ErrorMessage);
                        }
                        catch (Exception e)
                        {
                            log.Error("Error was caught during the edit operation. " + e);
                        }


                    }
                }, TaskCreationOptions.None);
                // bDeleted is assigned inside the worker lambda and read after the await, so it
                // reflects the Execute result.
                if (bDeleted)
                    log.Info("...Rows deleted.");
                else
                    log.Warn("...Rows were not deleted.");
            }
            catch (Exception ex)
            {
                log.Error("Error caught while clearing fc: " + ex.ToString());
            }
            finally
            {
                // Runs even when the delete failed, so that MainModule.ProjTrajCounts matches the
                // selected database. The counts come from RiMAP_SelectedDatabase_Path.
                Task<Tuple<long, long>> ProjTrajCountsTask = UtilitiesLibrary.GetWspInfoCounts(Settings.Default.RiMAP_SelectedDatabase_Path);
                await ProjTrajCountsTask;
                MainModule.ProjTrajCounts = ProjTrajCountsTask.Result;
            }
        }


        /// <summary>
        /// Returns false only when the project exists, the mode is "Single" and the user answers
        /// No; every other path returns true. Besides the return value, it sets
        /// MainModule.OverwriteFlag, which ImportOnlyAsync reads next.
        /// </summary>
        internal static bool IfProjectExists(Geodatabase gdbRiMAP, ObservableCollection<rppScanRecord> itemsInScanRecord, CancelableProgressor p_cp)
        {
            log4net.ILog log = MainModule.Log;

            bool bResult = true;

            // The project name comes from the project info entry that the first scan record refers
            // to.
            string sProjName = MainModule.ListOfProjectInfo[itemsInScanRecord[0].ProjectReference].ProjectName;
            log.Debug("ifProjectExists using project name: " + sProjName);
            // Waits on ProjectExists synchronously by reading its Result, so this method blocks
            // until the lookup finishes.
            bool bProjectExists = ProjectExists(gdbRiMAP, sProjName).Result;
            if (bProjectExists)
            {
                switch (MainModule.ImportMode)
                {
                    case "Single":
                        // A Yes/No box returns only those two results, so one of the two cases
                        // always sets bResult.
                        switch (System.Windows.MessageBox.Show("'" + sProjName + "' already exists in this workspace. Would you like to overwrite it?", "Project Already Exists", MessageBoxButton.YesNo))
                        {
                            case MessageBoxResult.Yes:
                                MainModule.OverwriteFlag = true;
                                bResult = true;
                                break;
                            case MessageBoxResult.No:
                                bResult = false;
                                break;
                        }
                        break;
                    // Batch and DMtab modes overwrite an existing project without asking.
                    case "Batch":
                        MainModule.OverwriteFlag = true;
                        bResult = true;
                        break;
                    case "DMtab":
                        MainModule.OverwriteFlag = true;
                        bResult = true;
                        break;
                }
            }
            else
            {
                // When no stored project matches, the flag is cleared so that a value from an
                // earlier project does not cause an overwrite. In a mode not listed above, an
                // existing project leaves the flag unchanged.
                MainModule.OverwriteFlag = false;
                log.Info("The Project exists so the overwriteFlag is..." + MainModule.OverwriteFlag.ToString().ToUpper());
            }
            return bResult;
        }


        /// <summary>
        /// Opens a file geodatabase or an enterprise connection file from an absolute path and
        /// returns null if opening fails. The caller owns the returned connection and must dispose
        /// it.
        /// </summary>
        internal static async Task<Geodatabase> GetGeodatabaseAsync(string p_sGdbPath, CancelableProgressor p_cp)
        {
            log4net.ILog log = MainModule.Log;
            log.Info("..Get Geodatabase Async..: " + p_sGdbPath);

            Geodatabase gdbResult = null;

            string sDbType = "file";
            // This check runs outside the try block. A null path, or one shorter than four
            // characters, throws to the caller instead of returning null.
            if (p_sGdbPath.Substring(p_sGdbPath.Length - 4) == ".sde") // value is .sde
            {
                sDbType = "sde";
            }
            try
            {
                if (sDbType == "file")
                {
                    // The constructor runs on the Pro worker thread with the progressor attached.
                    // A relative path fails when the absolute Uri is built and is logged as a
                    // failure.
                    await QueuedTask.Run(() =>
                    {
                        gdbResult = new Geodatabase(new FileGeodatabaseConnectionPath(
                        new Uri(p_sGdbPath, UriKind.Absolute)));
                    }, p_cp);
                }
                else
                {
                    await QueuedTask.Run(() =>
                    {
                        gdbResult = new Geodatabase(
                        new DatabaseConnectionFile(new Uri(p_sGdbPath, UriKind.Absolute)));
                    }, p_cp);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so callers must check for null.
                log.Error("Get Geodatabase failed: " + e);
            }
            log.Info("__Get Geodatabase Async Done__");

            return gdbResult;
        }
        }
}
