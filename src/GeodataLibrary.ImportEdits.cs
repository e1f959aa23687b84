/*
 * Imports scan data into a geodatabase as project rows and map features. GenerateFeaturesPOFAsync
 * drops records cut by the RXP cutter and reads the pof trajectory data of each remaining record
 * whose pofx index file is large enough. It then calls EditGeodatabaseObjectsAsync, which
 * optionally deletes the project's existing rows, writes one project row and uses its GlobalID to
 * create the trajectory, overview, extent and location features. Counts, capture time, flags and
 * error lists are shared through static MainModule members. The geodatabase work runs inside
 * QueuedTask.Run through EditOperation callbacks. CreateTrajectoryPolyline turns a
 * semicolon-delimited coordinate file into a projected polyline and must be called on the
 * QueuedTask worker thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Attributes;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using log4net;
using Microsoft.VisualBasic.FileIO;
using RiMAP;

namespace RiMAP
{
    internal partial class GeodataLibrary
    {

        /// <summary>
        /// Returns the result of EditGeodatabaseObjectsAsync, or false when that step fails. Any
        /// exception is logged, added to the batch error list and rethrown, so the caller never
        /// gets false for a read error. The progressor advances once for each non-excluded record
        /// and once more at the end.
        /// </summary>
        internal static async Task<bool> GenerateFeaturesPOFAsync(ArcGIS.Core.Data.Geodatabase mainGdb, IReadOnlyList<KeyValuePair<string, string>> p_env, ObservableCollection<rppScanRecord> ocScanRecords, ObservableCollection<rppSensorDescription> ocScannerDescription, ObservableCollection<rppProject> projectInfoItems, string gdbPath, ArcGIS.Core.Geometry.SpatialReference sr, CancelableProgressor p_cp)
        {
            ILog log = MainModule.Log;
            log.Info("..Generate Features POF Async..");

            bool resultBool = false;

            try
            {

                // Holds the distinct names of records whose pof data was actually read. Its count
                // becomes MainModule.RecordCount.
                List<string> readRecordNames = new List<string>();
                // Merges the dictionaries returned by every ReadPofRdbAsync call. This map is what
                // EditGeodatabaseObjectsAsync receives to build the trajectory features.
                Dictionary<string, rppScanRecord> dictScanRecords = new Dictionary<string, rppScanRecord>();
                int readPofCount = 0;
                int nonExcludedRecordIndex = 0;
                // Filled only when a cut was detected. It is used both to remove records from
                // ocScanRecords and as a second guard in the main read loop.
                List<string> recordsToExclude = new List<string>() { };
                // Maps 0, 1, 2, ... to record names in the order the non-excluded records are
                // visited.
                Dictionary<int, string> RecordNameArray = new Dictionary<int, string>();


                //if true will remove the RXP CUT records from drawing in GEOdata Library.
                if (MainModule._cutflag > 0)   //only do this if we see a RXP cut
                {


                    // Only NullReferenceException is swallowed here, and processing continues with
                    // whatever was excluded before it happened. A cut index missing from
                    // Recordsdict raises KeyNotFoundException instead, which reaches the outer
                    // catch and is rethrown.
                    try //wrap this so we can do edits when 1 exists but just bypass if not
                    {

                        // Each cut index is translated through MainModule.Recordsdict into the
                        // record name that must be excluded.
                        foreach (int cutIndex in MainModule.refRxpOriginalintli)
                        {
                            log.Debug("record index: " + cutIndex);
                            log.Debug("record dict count: " + MainModule.Recordsdict.Count());
                            recordsToExclude.Add(MainModule.Recordsdict[cutIndex]);

                        }
                        log.Debug("             Size of OC before remove: " + ocScanRecords.Count());
                        List<rppScanRecord> list_ocScanRecord = new List<rppScanRecord>();


                        foreach (string item in recordsToExclude)
                        {
                            // Matches are copied into a separate list first. Removing items from
                            // ocScanRecords while enumerating a live Where query over it would
                            // throw InvalidOperationException.
                            list_ocScanRecord = ocScanRecords.Where(p => p.RecordName == item).ToList();

                            foreach (rppScanRecord scanRecord in list_ocScanRecord)
                            {
                                log.Debug("removing...." + scanRecord.RecordName);
                                // The reason is keyed by record name, so it is what later reports
                                // show for this record; a later write for the same name would
                                // replace it.
                                MainModule.RecordsThatWereRemoved[scanRecord.RecordName] = "this record was cut with the RXP Cutter.";
                                ocScanRecords.Remove(scanRecord);
                            }
                            list_ocScanRecord.Clear();
                        }
                        log.Debug("             Size of OC afer remove: " + ocScanRecords.Count());

                    }
                    catch (NullReferenceException) //we catch this but can continue processing.
                    {
                        log.Warn("A null refernce was caught while checking for the CUT Record.");

                    }


                }


                log.Debug("Total number of scan records: " + ocScanRecords.Count());

                // Read pof files in our scan record
                int counter = 1;
                // Taken after the cut records are removed, so the progress text "Reading pof n of
                // m" counts only the records left. The counter advances only for non-excluded
                // records.
                string totalCount = ocScanRecords.Count().ToString();

                foreach (rppScanRecord lasDataRecord in ocScanRecords)
                {
                    try
                    {
                        // Cut records were normally removed above already; this check still skips
                        // any record whose name is in the exclusion list.
                        if (!recordsToExclude.Contains(lasDataRecord.RecordName))
                        {
                            log.Debug("~~~~~~~~~~~~~~~~~~~~~BUILD RECORD LIST..... RECORD " + lasDataRecord.RecordName + "; " + lasDataRecord.RDBPofxIndiPath);

                            log.Debug($"check.....{nonExcludedRecordIndex}, ");
                            log.Debug("..." + lasDataRecord.RecordName);

                            // nonExcludedRecordIndex increases with every record not excluded,
                            // including those with too-small pof files, so keys stay unique and
                            // consecutive from 0.
                            RecordNameArray.Add(nonExcludedRecordIndex, lasDataRecord.RecordName);
                            nonExcludedRecordIndex++;

                            //make sure the pofx index file is greater than 10000 bytes so that we dont map empty records
                            FileInfo filePofIndiInfo = new FileInfo(lasDataRecord.RDBPofxIndiPath);
                            log.Debug("poffileinfo length of pof file: " + filePofIndiInfo.Length);
                            // Only pofx index files larger than 10000 bytes are read. For example,
                            // a 10000-byte file takes the else branch, is recorded as removed and
                            // does not count toward RecordCount. FileInfo.Length throws
                            // FileNotFoundException for a missing file, which the catch below
                            // handles.
                            if (filePofIndiInfo.Length > 10000)
                            {

                                log.Info($">>>File number {counter}/{totalCount}");
                                p_cp.Message = "Reading pof " + counter + " of " + totalCount + "...";

                                //ReadPofRdbAsync(...) will create an entry in dictScanRecords with key=p_strScanRecordName 
                                //for every record in the pof file. 
                                readPofCount++;
                                // Each read is awaited before the next record starts, so pof files
                                // are read one at a time. The full record collection and the
                                // sensor descriptions are passed along with the single record.
                                Task<Dictionary<string, rppScanRecord>> taskReadPofAsync = RppLibrary.ReadPofRdbAsync(lasDataRecord, ocScanRecords, ocScannerDescription, p_cp);
                                await taskReadPofAsync;
                                log.Debug("POF read has run so far: " + readPofCount);

                                // Add items from taskReadPofAsync.Result to dictScanRecords
                                foreach (KeyValuePair<string, rppScanRecord> kvp in taskReadPofAsync.Result)
                                {
                                    // Dictionary.Add throws ArgumentException if two pof reads
                                    // return the same key. That exception is not a
                                    // FileNotFoundException, so it goes to the outer catch and is
                                    // rethrown.
                                    dictScanRecords.Add(kvp.Key, kvp.Value);

                                }


                                // Guards against counting the same record name twice if it appears
                                // more than once in ocScanRecords.
                                if (!readRecordNames.Contains(lasDataRecord.RecordName))
                                {
                                    readRecordNames.Add(lasDataRecord.RecordName);
                                }
                            }
                            else
                            {
                                MainModule.RecordsThatWereRemoved[lasDataRecord.RecordName] = "this records pof file is empty or too small to count.";
                                log.Info("    This records pof file is empty or too small to count. The record is not added to the record count.");
                            }


                            // Runs for every non-excluded record, whether its pof was read or
                            // skipped as too small, so the progressor moves at the same rate
                            // either way.
                            p_cp.Value += 1;
                            counter += 1;
                        }
                        else
                        {
                            log.Debug(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> " + lasDataRecord.RecordName + " was excluded.");
                        }
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        // A missing pofx file stops the whole import. The error is logged and
                        // listed, a message box is shown only in "Single" import mode, and the
                        // exception is rethrown; the outer catch logs it again and rethrows, so
                        // EditGeodatabaseObjectsAsync is never reached.
                        log.Error("ERROR caught in Generate Features POF Async: FILE NOT FOUND " + lasDataRecord.RDBPofxIndiPath);
                        MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Error with generating POF features, file not found.", "File not found: " + lasDataRecord.RDBPofxIndiPath, "detail");
                        if (MainModule.ImportMode == "Single")
                        {
                            System.Windows.MessageBox.Show("The trajectory data is no longer accessible.");
                            
                            
                        }
                        
                        throw;
                    }
                }

                // Counts only records whose pof was read. CreateProjectRecordAsync later writes
                // this value into the NumberOfRecords field.
                MainModule.RecordCount = readRecordNames.Count();

                int t = 1;

                foreach (string s in readRecordNames)
                {
                    log.Debug(" " + t + " RECORD: " + s);
                    t++;
                }


                log.Info($"Total number of unique Records: {readRecordNames.Count()}");
                log.Info($"Total number of records in the RecordsDict: {MainModule.Recordsdict.Count()}");

                //! capture time of the records, divided by the scanning system divisor
                MainModule.TotalCaptureTime = UtilitiesLibrary.TotalCaptureDuration(UtilitiesLibrary.CalculateDivisor(ocScannerDescription));

                //Create feature classes
                var taskEditGeodatabaseObjects = EditGeodatabaseObjectsAsync(mainGdb, dictScanRecords, ocScannerDescription, projectInfoItems, sr, p_cp);
                // MainModule.TotalCaptureTime must already be set at this point, because
                // CreateProjectRecordAsync reads it when filling the project row.
                await taskEditGeodatabaseObjects;
                resultBool = taskEditGeodatabaseObjects.Result;
                if (!resultBool)
                {
                    return false;
                }

                // Final progress step, reached only when the geodatabase edits report success.
                p_cp.Value += 1;
            }
            catch (Exception ex)
            {
                // Logs and records the failure, then rethrows so the caller decides how to stop
                // the import.
                log.Error("Error Caught on GenerateFeaturesPOFAsync: " + ex.StackTrace);
                MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Error with generating POF features.", "File not found: " + ex.StackTrace, "detail");
                throw;
            }
            log.Info("__Generate Features POF Async__done");
            return resultBool;
        }

        /// <summary>
        /// Runs the geodatabase steps in a fixed order: the optional overwrite delete, then the
        /// project row, then trajectory features, then the overview, extent and location features.
        /// The three last steps all use the polygon returned by the trajectory step. Every
        /// exception is caught here and turned into a false result, unlike
        /// GenerateFeaturesPOFAsync. Each step's result replaces resultBool, so the value returned
        /// is the one reported by CreateLocationFeatureAsync.
        /// </summary>
        internal static async Task<bool> EditGeodatabaseObjectsAsync(ArcGIS.Core.Data.Geodatabase p_gdb, Dictionary<string, rppScanRecord> p_dctRppScanRecords, ObservableCollection<rppSensorDescription> sensorDescriptions, ObservableCollection<rppProject> projectInfoItems, SpatialReference p_sr, CancelableProgressor p_cp)
        {
            ILog log = MainModule.Log;
            log.Info("..Edit Geodatabase Objects Async..");

            string sID = "EditGeodatabaseObjectsAsync()";

            //I added this as a fail safe for the asynctask invocation below
            bool resultBool = false;

            try
            {


                //If in overwrite mode, delete existing rows based on projectId
                if (MainModule.OverwriteFlag == true)
                {

                    log.Info("option to overwrite the existing project was selected");

                    MainModule.LogToBatch("Normal", "    This project already exists and is being overwritten.");

                    var taskOverwriteClear = ClearTableForOverwriteAsync(p_gdb, RiMAP.Properties.Settings.Default.RiMAP_Table_Name_Project, p_cp);
                    await taskOverwriteClear;

                }



                p_cp.Message = "Creating map features...";



                //Create a record in the project table and get its GlobalId as the ProjectId
                var taskCreateProjectRecord = CreateProjectRecordAsync(p_gdb, sensorDescriptions, projectInfoItems, p_cp);
                await taskCreateProjectRecord;
                Guid projectId = taskCreateProjectRecord.Result;
                // Guid.Empty is the failure signal from CreateProjectRecordAsync. It stays empty
                // when the project row edit hits a GeodatabaseException, and in that case no
                // features are created.
                if (projectId == Guid.Empty)
                {
                    p_cp.Message = "Project record creation failed";
                    return false;
                }
                //convert guid to str and split
                string pIdStr = projectId.ToString();

                //This alteration mimics the behaviour of the Pro table field
                pIdStr = pIdStr.ToUpper();

                // The upper-cased text is parsed back into a Guid. This value is the one handed to
                // every feature-creation step below.
                var projectIdToUpper = Guid.Parse(pIdStr);

                //Create trajectory features
                var taskCreateTrajectoryFeatures = CreateTrajectoryFeaturesAsync(p_gdb, projectIdToUpper, p_dctRppScanRecords, sensorDescriptions, projectInfoItems, p_sr, p_cp);

                await taskCreateTrajectoryFeatures;
                // This polygon is shared as the geometry input for the overview, extent and
                // location features.
                Polygon pgBuffer = taskCreateTrajectoryFeatures.Result;

                //Create overview feature
                var taskCreateOverviewFeature = CreateOverviewFeatureAsync(p_gdb, projectIdToUpper, pgBuffer, p_cp);
                await taskCreateOverviewFeature;

                resultBool = taskCreateOverviewFeature.Result;

                //Create extent feature
                var taskCreateExtentFeature = CreateExtentFeatureAsync(p_gdb, projectIdToUpper, pgBuffer, p_cp);
                await taskCreateExtentFeature;

                resultBool = taskCreateExtentFeature.Result;

                //Create location feature
                var taskCreateLocationFeature = CreateLocationFeatureAsync(p_gdb, projectIdToUpper, pgBuffer, p_cp);
                await taskCreateLocationFeature;
                resultBool = taskCreateLocationFeature.Result;

            }
            catch (Exception ex)
            {
                log.Error(sID + ": " + ex.Message, ex);
                MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Problem with editing feature classes.", ex.Message, "detail");
                resultBool = false;
                p_cp.Message = "Error";
            }
            log.Info("__Edit Geodatabase Objects Async Done__");
            return resultBool;
        }

        /// <summary>
        /// Deletes every row whose ProjectName equals the name of the project referenced by the
        /// first scan record. Errors, including an empty scan record list or a missing table, are
        /// only logged and never rethrown. The delete runs as one EditOperation on the QueuedTask
        /// worker thread.
        /// </summary>
        internal static async Task ClearTableForOverwriteAsync(ArcGIS.Core.Data.Geodatabase gdb, string tblName, CancelableProgressor p_cp)
        {
            ILog log = MainModule.Log;
            try
            {
                log.Info("Deleting current rows of project...");

                // The project is found through the ProjectReference of the first entry in
                // ListOfScanRecords, so that list must not be empty.
                string projectName = MainModule.ListOfProjectInfo[MainModule.ListOfScanRecords[0].ProjectReference].ProjectName;

                await QueuedTask.Run(() =>
                {

                    using (Table table = gdb.OpenDataset<Table>(tblName))
                    {
                        // Single quotes in the name are doubled to keep the SQL literal intact;
                        // for example, A'B becomes 'A''B'. A null name yields ProjectName = ''
                        // through the null-conditional operator.
                        QueryFilter qf = new QueryFilter()
                        {
                            WhereClause = $"ProjectName = '{projectName?.Replace("'", "''")}'"
                        };

                        // Only ObjectIDs are selected, because they are all the Delete call needs.
                        Selection selection = table.Select(qf, SelectionType.ObjectID, SelectionOption.Normal);

                        var deleteOp = new ArcGIS.Desktop.Editing.EditOperation();
                        deleteOp.Name = "Delete features";
                        deleteOp.SelectNewFeatures = false;
                        deleteOp.Delete(table, selection.GetObjectIDs());
                        // A failed Execute is turned into an exception so that the catch below
                        // logs it together with the edit operation's error message.
                        if (!deleteOp.Execute())
                        {
                            throw new Exception("Delete operation failed: " + deleteOp.ErrorMessage);
                        }
                    }

                });

                log.Info("...Rows deleted.");

            }
            catch (Exception ex)
            {
                log.Error("Error caught while clearing fc: " + ex.ToString());
            }

        }

        /// <summary>
        /// Builds one project row from MainModule totals, the first project info entry and the
        /// sensor descriptions, and returns the new row's GlobalID. It returns Guid.Empty when the
        /// edit fails with a GeodatabaseException. Any other exception, including a failed Execute,
        /// propagates to the caller.
        /// </summary>
        internal static async Task<Guid> CreateProjectRecordAsync(ArcGIS.Core.Data.Geodatabase p_gdb, ObservableCollection<rppSensorDescription> sensorDescriptions, ObservableCollection<rppProject> projectInfoItems, CancelableProgressor p_cp)
        {
            ILog log = MainModule.Log;
            log.Info(".Create project record async.*");

            //initialize vars
            double projectCaptureDistance = 0;
            string captureTime = string.Empty;
            string totalTime = string.Empty;
            log.Debug($"Total Capture Distance = {MainModule.TotalCaptureDistance}, number of scanners by count = {sensorDescriptions.Count()}");
            log.Debug($"CALCULATED total capture distance = {MainModule.TotalCaptureDistance / sensorDescriptions.Count()}");
            log.Debug($"Total scanner on distance: {MainModule.TotalScannerOnDistance}");
            string message = string.Empty;
            Guid projectId = Guid.Empty;

            // Capture distance and capture time come from MainModule statics set during the pof
            // read phase. The scanner-on duration is derived here from the trajectory list.
            projectCaptureDistance = MainModule.TotalCaptureDistance;
            captureTime = MainModule.TotalCaptureTime;
            totalTime = UtilitiesLibrary.TotalScannerOnDuration(MainModule.ListOfTrajectories);
                

            //Because QueuedTask.Run() operation is part of a ProgressorSource
            //  ASSIGN the progressSource to ProgressSource parameter
            await QueuedTask.Run(() =>
            {
                using (Table pTable = p_gdb.OpenDataset<Table>(Properties.Settings.Default.RiMAP_Table_Name_Project))
                {
                    //********** ProjectName, ProjectId, ProjectType are _essential_ for Expander utility to work

                    var createOp = new ArcGIS.Desktop.Editing.EditOperation();
                    // The callback runs only when createOp.Execute is called, so the row is
                    // created inside the edit operation. context.Invalidate tells the edit session
                    // that the row changed.
                    createOp.Callback(context =>
                    {
                        TableDefinition tDef = pTable.GetDefinition();
                        // Field positions are looked up by name, so the table's physical column
                        // order does not matter. The trailing numbers are only notes.
                        int iProjectName = tDef.FindField("ProjectName");   //0
                        int iPath = tDef.FindField("ProjectPath");      //1
                        int iProjectType = tDef.FindField("ProjectType");   //2
                        int iProjectDate = tDef.FindField("ProjectDate");//3
                        int iNumberOfScanners = tDef.FindField("NumberOfSensors"); //4
                        int iSensorType = tDef.FindField("SensorType");// 5
                        int iIMUType = tDef.FindField("IMUType");      // 6
                        int iNumberOfRecords = tDef.FindField("NumberOfRecords");   // 7
                        int iNumProcessedScanData = tDef.FindField("NumProcessedScanData"); // 8
                        int iNumRawScanData = tDef.FindField("NumRawScanData"); // 9
                        int iNumImageFiles = tDef.FindField("NumImageFiles"); // 10
                        int iNumRawImageFiles = tDef.FindField("NumRawImageFiles"); // 11
                        int iNumControlObjects = tDef.FindField("NumControlObjects"); // 12
                        int iNumTieObjects = tDef.FindField("NumTieObjects"); // 13
                        int iAnalyzedWaveforms = tDef.FindField("AnalyzedWaveforms"); // 14
                        int iHasCameraData = tDef.FindField("HasCameraData"); // 15
                        int iCaptureDistance = tDef.FindField("CaptureDistance"); // 16
                        int iAvgCaptureSpeed = tDef.FindField("AvgCaptureSpeed"); // 17
                        int iTotalCaptureTime = tDef.FindField("TotalCaptureTime"); // 18
                        int iScanOnDistance = tDef.FindField("ScanOnDistance");
                        int iTotalScannerOnTime = tDef.FindField("TotalScannerOnTime");
                        int iAcquiRatio = tDef.FindField("AcquiRatio");
                        int iRppLastModifiedDate = tDef.FindField("RppLastModifiedDate");
                        int iComments = tDef.FindField("Comments");



                        using (RowBuffer rBuff = pTable.CreateRowBuffer())
                        {
                            rBuff[iProjectName] = MainModule.ListOfProjectInfo[0].ProjectName;
                            rBuff[iPath] = MainModule.MainRppItemPath;
                            rBuff[iProjectType] = MainModule.ProjectType;
                            // Keeps the first 19 characters of the acquisition date-time text.
                            // Text shorter than 19 characters makes Substring throw
                            // ArgumentOutOfRangeException.
                            rBuff[iProjectDate] = MainModule.ListOfProjectInfo[0].AcquisitionDateTime.Substring(0, 19);
                            // The sensor count is stored as a double.
                            rBuff[iNumberOfScanners] = (double)sensorDescriptions.Count();
                            rBuff[iSensorType] = UtilitiesLibrary.AllScannerTypes(sensorDescriptions);
                            rBuff[iIMUType] = UtilitiesLibrary.AllIMUTypes(MainModule.ListOfIMUDescriptions);
                            rBuff[iNumberOfRecords] = MainModule.RecordCount;

                            rBuff[iNumProcessedScanData] = projectInfoItems[0].RDBCount;
                            rBuff[iNumRawScanData] = projectInfoItems[0].RawRXPCount;

                            rBuff[iNumControlObjects] = projectInfoItems[0].ControlObjects;
                            rBuff[iNumTieObjects] = projectInfoItems[0].TieObjects;

                            // The boolean flags are stored as text: "yes"/"not found" for
                            // waveforms and "yes"/"no" for camera data.
                            rBuff[iAnalyzedWaveforms] = MainModule.WaveformAnalyzed == true ? "yes" : "not found";
                            rBuff[iHasCameraData] = MainModule.HasCameraData == true ? "yes" : "no";
                            // ImageryAvailable must contain the keys "imageFiles" and "raw"; a
                            // missing key throws KeyNotFoundException inside the callback.
                            rBuff[iNumImageFiles] = MainModule.ImageryAvailable["imageFiles"];
                            rBuff[iNumRawImageFiles] = MainModule.ImageryAvailable["raw"];

                            rBuff[iCaptureDistance] = projectCaptureDistance;
                            // The average speed is derived from the total capture distance and the
                            // capture-time string computed before the edit.
                            rBuff[iAvgCaptureSpeed] = UtilitiesLibrary.CalcAvgCaptureSpeedkmh(projectCaptureDistance, captureTime);
                            // Keeps only the first 8 characters of the capture time text, so
                            // captureTime must be at least 8 characters long.
                            rBuff[iTotalCaptureTime] = captureTime.Substring(0, 8);
                            rBuff[iScanOnDistance] = Math.Round(MainModule.TotalScannerOnDistance, 2);
                            rBuff[iTotalScannerOnTime] = totalTime;
                            //Calculate and return ratio for further use
                            rBuff[iAcquiRatio] = UtilitiesLibrary.CalcTimeRatio(captureTime, totalTime);

                            rBuff[iRppLastModifiedDate] = MainModule.ListOfProjectInfo[0].LastModifiedDate.Substring(0, 19);

                            rBuff[iComments] = MainModule.CommentsInput;

                            //Now create the record row with the loaded row buffer
                            using (Row row = pTable.CreateRow(rBuff))
                            {
                                // The GlobalID is read from the row just created and becomes the
                                // method's return value through the captured projectId.
                                projectId = row.GetGlobalID();
                                context.Invalidate(row);
                            }
                        }
                    }, pTable);

                    try
                    {
                        //  execute the operation
                        if (!createOp.Execute())
                        {
                            message = createOp.ErrorMessage;
                            log.Error("an error was caught while populating to Project Table edit operation: " + message);
                            throw new Exception("Edit operation to populate Project Table has failed.");
                        }
                        else
                        {
                            log.Debug("     Edit op completed and successfully for " + Properties.Settings.Default.RiMAP_Table_Name_Project);

                            Project.Current.SaveEditsAsync();

                            // Returns only from the QueuedTask lambda; the method continues after
                            // the await and returns projectId.
                            return;

                        }
                    }
                    //These exceptions are 'expected' upon error in the operation..
                    catch (GeodatabaseException exObj)
                    {
                        // Only GeodatabaseException is handled here. projectId stays Guid.Empty,
                        // which EditGeodatabaseObjectsAsync treats as failure.
                        log.Error("Error caught in CreateProjectRecordAsync: " + exObj.Message, exObj);
                        MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Error with creating project record.", exObj.Message, "detail");
                        p_cp.Message = exObj.Message;

                    }
                }  //using dataset
            }
            ,p_cp
            );

            log.Info("_Create Project Record Async_done");

            return projectId;
        }  //end func


        /// <summary>
        /// Reads a semicolon-delimited file whose first line is skipped as a header; columns 1 to 3
        /// of each later line are X, Y and Z in WGS84 (EPSG 4326). The points become a polyline
        /// that is projected to MainModule.defaultProjection. Called off the QueuedTask worker
        /// thread it throws CalledOnWrongThreadException before the try, so that error reaches the
        /// caller. Other errors are logged and recorded, and plResult stays null when fewer than
        /// two points are read.
        /// </summary>
        internal static Polyline CreateTrajectoryPolyline(string p_sPath, CancelableProgressor p_cp)
        {
            ILog log = MainModule.Log;
            log.Info(".Create Trajectory Polyline. " + p_sPath);

            Polyline plResult = null;
            ArcGIS.Core.Geometry.SpatialReference srWGS84 = ArcGIS.Core.Geometry.SpatialReferenceBuilder.CreateSpatialReference(4326);
            ArcGIS.Core.Geometry.SpatialReference srWMAS = ArcGIS.Core.Geometry.SpatialReferenceBuilder.CreateSpatialReference(MainModule.defaultProjection);


            if (!QueuedTask.OnWorker)

            {
                log.Error("THROW!! called on worker thread exception caught in Create Trajectory Polyline.");
                throw new ArcGIS.Core.CalledOnWrongThreadException();
            }
            try
            {


                TextFieldParser parser = new TextFieldParser(p_sPath) { TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited };
                parser.SetDelimiters(";");
                parser.HasFieldsEnclosedInQuotes = false;

                //read until reach headders
                parser.ReadFields();

                List<ArcGIS.Core.Geometry.Coordinate3D> lstCoords3D = new List<ArcGIS.Core.Geometry.Coordinate3D>();
                while (!parser.EndOfData)
                {
                    string[] columnValueArray = parser.ReadFields();

                    int iRec;
                    // A value that fails to parse leaves the variable at 0. For example, an empty
                    // X column gives X = 0, and the point is still added.
                    int.TryParse(columnValueArray[0], out iRec);
                    double dbX;
                    // InvariantCulture makes '.' the decimal separator, so "12.5" parses as 12.5
                    // whatever the machine's locale. A row with fewer than four fields throws
                    // IndexOutOfRangeException, which the outer catch logs.
                    double.TryParse(columnValueArray[1], System.Globalization.CultureInfo.InvariantCulture, out dbX);
                    double dbY;
                    double.TryParse(columnValueArray[2], System.Globalization.CultureInfo.InvariantCulture, out dbY);
                    double dbZ;
                    double.TryParse(columnValueArray[3], System.Globalization.CultureInfo.InvariantCulture, out dbZ);


                    //add to coordinate3d
                    Coordinate3D coords3D = new Coordinate3D(dbX, dbY, dbZ);
                    lstCoords3D.Add(coords3D);

                }

                //Creates a geometry among a spatial reference and pass it as our variable
                //to be used in geometry engine later (receives pgBuffer)
                if (lstCoords3D.Count > 1)
                {
                    log.Debug("more than  1 item in 3D coords list. Heading into polyline builder...");
                    try
                    {
                        QueuedTask.Run(() =>
                        {
                            Polyline ptCollLine = PolylineBuilder.CreatePolyline(lstCoords3D, srWGS84);


                            // The WGS84 polyline is reprojected into the default projection before
                            // it is returned.
                            Geometry projectedGeom = GeometryEngine.Instance.Project(ptCollLine, srWMAS);

                            plResult = (Polyline)projectedGeom;
                        });
                    }
                    catch (Exception fatE)
                    {
                        log.Error(fatE);
                        throw;
                    }
                }
                else
                {
                    log.Error($"!! 3D list < 1. No polyline created. {lstCoords3D.Count()}");

                }

            }
            catch (Exception ex)
            {
                // Errors are logged and added to the batch error list, and the method returns null
                // instead of throwing.
                log.Error("Error caught on Create Trajectory Polyline: " + ex.Message, ex);
                MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Error with creating trajectory.", ex.Message, "detail");
            }

            log.Info("_Create Trajectory Polyline_done");
            return plResult;
        }

        /// <summary>
        /// Populates Overview Fc
        /// </summary>
        internal static async Task<bool> CreateOverviewFeatureAsync(ArcGIS.Core.Data.Geodatabase p_gdb, Guid p_projectId, Polygon p_pgOverview, CancelableProgressor p_cp)
        {
            // Writes one overview feature holding the project id, name, type and the buffer
            // polygon from the trajectory step. It returns whether the edit operation succeeded. A
            // GeodatabaseException is logged, recorded and reported as false, while other
            // exceptions propagate.
            ILog log = MainModule.Log;
            log.Info(".Edit Overview Feature Async.*");

            string message = string.Empty;
            bool bSuccess = false;
            
            await QueuedTask.Run(() =>
            {
                using (FeatureClass pFeatureClass = p_gdb.OpenDataset<FeatureClass>(Properties.Settings.Default.RiMAP_FeatureClass_Name_Overview))
                {
                    var operation = new ArcGIS.Desktop.Editing.EditOperation();
                    operation.Callback(context =>
                    {
                        FeatureClassDefinition pFCDefinition = pFeatureClass.GetDefinition();
                        int iProjectId = pFCDefinition.FindField("ProjectId");
                        int iProjectName = pFCDefinition.FindField("ProjectName");
                        int iProjectType = pFCDefinition.FindField("ProjectType");
                        
                        //Create row
                        using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                        {
                            // ProjectId is stored as an upper-case Guid string wrapped in braces;
                            // for example, a Guid printing as ab12... is stored as {AB12...}.
                            rowBuffer[iProjectId] = "{" + p_projectId.ToString().ToUpper() + "}";
                            // The name comes from the first project info entry, the same source
                            // CreateProjectRecordAsync uses for the project row.
                            rowBuffer[iProjectName] = MainModule.ListOfProjectInfo[0].ProjectName;
                            rowBuffer[iProjectType] = MainModule.ProjectType;
                            // The shape is the polygon produced by CreateTrajectoryFeaturesAsync;
                            // its geometry is not checked here.
                            rowBuffer[pFCDefinition.GetShapeField()] = p_pgOverview;

                            using (var feature = pFeatureClass.CreateRow(rowBuffer))
                            {
                                context.Invalidate(feature);
                            }

                        }
                    }, pFeatureClass);
                    try
                    {
                        //execute the operation
                        bSuccess = operation.Execute();

                        if (!bSuccess)
                        {
                            message = operation.ErrorMessage;
                            log.Error("an error was caught while populating to Overview FC edit operation: " + message);
                        }
                        else
                        {
                            // Edits are saved only after a successful Execute.
                            Project.Current.SaveEditsAsync();
                        }
                    }
                    //These exceptions are 'expected' upon error in the operation..
                    catch (GeodatabaseException exObj)
                    {
                        // A GeodatabaseException raised during Execute is logged, added to the
                        // batch error list and shown on the progressor. The result is then forced
                        // to false.
                        log.Error("Error caught in EditOverviewFeatureAsync: " + exObj.Message, exObj);
                        MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Error with editing overview feature.", exObj.Message, "detail");
                        p_cp.Message = exObj.Message;
                        bSuccess = false;
                    }
                }  //using dataset
            }
            , p_cp
            );

            log.Info("_Edit Overview Feature Async _");

            return bSuccess;

        }

    }

}
