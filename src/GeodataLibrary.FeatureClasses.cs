/*
 * Creates three feature classes in a geodatabase (polygon overview, point location and Z-aware
 * polyline trajectory) and fills them from the trajectory files of scan records. Each create
 * method chooses an enterprise connection file or a file geodatabase from the path's last four
 * characters. It then builds field and shape descriptions and applies them through one
 * SchemaBuilder inside QueuedTask.Run. GenerateFeaturesPOFXAsync removes records named by the cut
 * list held in MainModule and reads each remaining record's trajectory file that is over 10000
 * bytes. It merges the read results into one dictionary keyed by string and passes that to
 * EditGeodatabaseObjectsAsync. Along the way it writes shared MainModule state: removal reasons,
 * the record count and the batch error list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System.Threading.Tasks;
using System.Linq;
using ArcGIS.Desktop.Mapping;
using System.Windows;
using Geometry = ArcGIS.Core.Geometry;
using System.IO;
using ArcGIS.Desktop.Core;

namespace RiMAP
{
    internal partial class GeodataLibrary
    {
        //  Create Overview Feature Class Async
        internal static async Task<bool> CreateOverviewFeatureClassAsync(string p_sGdbPath, SpatialReference p_spatRef, CancelableProgressor p_cp)
        {
            // Logs the start, then does all geodatabase work inside QueuedTask.Run, because ArcGIS
            // Pro requires data and DDL calls on its queued worker thread. The progressor p_cp is
            // passed along so the task can show progress and be cancelled. The method's result is
            // the success flag from SchemaBuilder.Build.
            MainModule.Log.Info(".Create Overview Feature Class Async.");
            p_sGdbPath.Replace("/", "\\");
            return await QueuedTask.Run(() =>
            {
                // A path ending exactly in lower-case ".sde" opens as an enterprise connection
                // file; anything else, including ".SDE", opens as a file geodatabase folder. The
                // Uri needs an absolute path, and a path shorter than four characters makes
                // Substring throw ArgumentOutOfRangeException. The using block disposes the
                // Geodatabase once Build has run.
                using (Geodatabase geodatabase = p_sGdbPath.Substring(p_sGdbPath.Length - 4) == ".sde" ? new Geodatabase(new DatabaseConnectionFile(new Uri(p_sGdbPath, UriKind.Absolute))) : new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(p_sGdbPath, UriKind.Absolute))))
                {
                    // CreateObjectIDField and CreateGlobalIDField give the system-managed ID
                    // fields; only their alias names are set here.
                    FieldDescription oidFieldDescription = FieldDescription.CreateObjectIDField();
                    oidFieldDescription.AliasName = "Object Id";
                    FieldDescription projectNameFieldDescription = FieldDescription.CreateStringField("ProjectName", 100);
                    projectNameFieldDescription.AliasName = "Project Name";
                    FieldDescription projectTypeFieldDescription = FieldDescription.CreateStringField("ProjectType", 20);
                    projectTypeFieldDescription.AliasName = "Project Type";
                    // ProjectId is a plain GUID-typed field, so unlike the Global Id it is not
                    // filled in by the geodatabase itself.
                    FieldDescription projectIdFieldDescription = new FieldDescription("ProjectId", FieldType.GUID) { AliasName = "Project Id" };
                    FieldDescription gIdFieldDescription = FieldDescription.CreateGlobalIDField();
                    gIdFieldDescription.AliasName = "Global Id";
                    // The order of this list is the order the fields take in the new feature
                    // class.
                    List<FieldDescription> tableFieldDescriptions = new List<FieldDescription>();
                    tableFieldDescriptions.Add(oidFieldDescription);
                    tableFieldDescriptions.Add(projectNameFieldDescription);
                    tableFieldDescriptions.Add(projectTypeFieldDescription);
                    tableFieldDescriptions.Add(projectIdFieldDescription);
                    tableFieldDescriptions.Add(gIdFieldDescription);
                    GeometryType geomType = GeometryType.Polygon;
                    // Polygon shape in the caller's spatial reference, with no Z requested, unlike
                    // the trajectory class.
                    ShapeDescription shpDescription = new ShapeDescription(geomType, p_spatRef);
                    // Name and alias come from application settings, so configuration, not the
                    // caller, fixes the class name.
                    FeatureClassDescription fcDescription = new FeatureClassDescription(Properties.Settings.Default.RiMAP_FeatureClass_Name_Overview, tableFieldDescriptions, shpDescription) { AliasName = Properties.Settings.Default.RiMAP_FeatureClass_AliasName_Overview };
                    // Create only queues the description and nothing is written until Build. Build
                    // returns false when the schema edit fails, and the reasons are then held in
                    // the builder's ErrorMessages.
                    SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);
                    schemaBuilder.Create(fcDescription);
                    bool success = schemaBuilder.Build();
                    return success;
                }
            }, p_cp);
        }

        //  Create Location Feature Class Async
        internal static async Task<bool> CreateLocationFeatureClassAsync(string p_sGdbPath, SpatialReference p_spatRef, CancelableProgressor p_cp)
        {
            // Same flow as the overview method: a schema build on the worker thread, with Build's
            // flag as the result.
            MainModule.Log.Info(".Create Location Feature Class Async.");
            p_sGdbPath.Replace("/", "\\");
            return await QueuedTask.Run(() =>
            {
                // Same connection choice and the same four-character precondition as in the
                // overview method.
                using (Geodatabase geodatabase = p_sGdbPath.Substring(p_sGdbPath.Length - 4) == ".sde" ? new Geodatabase(new DatabaseConnectionFile(new Uri(p_sGdbPath, UriKind.Absolute))) : new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(p_sGdbPath, UriKind.Absolute))))
                {
                    FieldDescription oidFieldDescription = FieldDescription.CreateObjectIDField();
                    oidFieldDescription.AliasName = "Object Id";
                    FieldDescription projectNameFieldDescription = FieldDescription.CreateStringField("ProjectName", 100);
                    projectNameFieldDescription.AliasName = "Project Name";
                    FieldDescription projectIdFieldDescription = new FieldDescription("ProjectId", FieldType.GUID) { AliasName = "Project Id" };
                    FieldDescription gIdFieldDescription = FieldDescription.CreateGlobalIDField();
                    gIdFieldDescription.AliasName = "Global Id";
                    // Four fields, without the ProjectType field that the overview class has.
                    List<FieldDescription> tableFieldDescriptions = new List<FieldDescription>();
                    tableFieldDescriptions.Add(oidFieldDescription);
                    tableFieldDescriptions.Add(projectNameFieldDescription);
                    tableFieldDescriptions.Add(projectIdFieldDescription);
                    tableFieldDescriptions.Add(gIdFieldDescription);
                    // Point geometry in p_spatRef, two-dimensional because HasZ is not set.
                    GeometryType geomType = GeometryType.Point;
                    ShapeDescription shpDescription = new ShapeDescription(geomType, p_spatRef);
                    // Name and alias again come from application settings.
                    FeatureClassDescription fcDescription = new FeatureClassDescription(Properties.Settings.Default.RiMAP_FeatureClass_Name_Location, tableFieldDescriptions, shpDescription) { AliasName = Properties.Settings.Default.RiMAP_FeatureClass_AliasName_Location };
                    SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);
                    schemaBuilder.Create(fcDescription);
                    bool success = schemaBuilder.Build();
                    return success;
                }
            }, p_cp);
        }


        //  Create Trajectory Feature Class Async
        internal static async Task<bool> CreateTrajectoryFeatureClassAsync(string p_sGdbPath, SpatialReference p_spatRef, CancelableProgressor p_cp)
        {
            // Unlike the two methods above, this one stores the task result so it can log a
            // completion line before returning. That line is skipped if the task throws.
            log4net.ILog log = MainModule.Log;
            log.Info(".Create Trajectory Feature Class Async.");
            p_sGdbPath.Replace("/", "\\");

            bool result = await QueuedTask.Run(() =>
            {
                // Same connection choice by path suffix as the other create methods.
                using (Geodatabase geodatabase = p_sGdbPath.Substring(p_sGdbPath.Length - 4) == ".sde" ? new Geodatabase(new DatabaseConnectionFile(new Uri(p_sGdbPath, UriKind.Absolute))) : new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(p_sGdbPath, UriKind.Absolute))))
                {
                    FieldDescription oidFieldDescription = FieldDescription.CreateObjectIDField();
                    oidFieldDescription.AliasName = "Object Id";

                    FieldDescription projectNameFieldDescription = FieldDescription.CreateStringField("ProjectName", 100);
                    projectNameFieldDescription.AliasName = "Project Name";

                    FieldDescription projectIdFieldDescription = new FieldDescription("ProjectId", FieldType.GUID) { AliasName = "Project Id" };

                    FieldDescription recordNameFieldDescription = FieldDescription.CreateStringField("RecordName", 100);
                    recordNameFieldDescription.AliasName = "Record Name";

                    FieldDescription rdbNameFieldDescription = FieldDescription.CreateStringField("RDBName", 100);
                    rdbNameFieldDescription.AliasName = "RDB Name";

                    FieldDescription scannerTypeFieldDescription = FieldDescription.CreateStringField("ScannerType", 100);
                    scannerTypeFieldDescription.AliasName = "Scanner Type";

                    FieldDescription serialNumFieldDescription = FieldDescription.CreateStringField("SerialNum", 100);
                    serialNumFieldDescription.AliasName = "Serial Number";

                    // PRR gets no alias, so its field name is shown as it is.
                    FieldDescription prrFieldDescription = new FieldDescription("PRR", FieldType.Double);

                    FieldDescription avgAltFieldDescription = new FieldDescription("AverageAlt", FieldType.Double) { AliasName = "Average Altitude" };

                    FieldDescription startAltFieldDescription = new FieldDescription("StartAlt", FieldType.Double) { AliasName = "Start Altitude" };

                    FieldDescription stopAltFieldDescription = new FieldDescription("StopAlt", FieldType.Double) { AliasName = "Stop Altitude" };

                    // Start, stop, duration and the two date fields are 100-character text rather
                    // than date fields, so sorting or filtering on them compares text. The numeric
                    // duration and other measures sit in the separate double fields.
                    FieldDescription trajStartFieldDescription = FieldDescription.CreateStringField("TrajStart", 100);
                    trajStartFieldDescription.AliasName = "Trajectory Start";

                    FieldDescription trajStopFieldDescription = FieldDescription.CreateStringField("TrajStop", 100);
                    trajStopFieldDescription.AliasName = "Trajectory Stop";

                    FieldDescription scanLengthFieldDescription = FieldDescription.CreateStringField("ScanDuration", 100);
                    scanLengthFieldDescription.AliasName = "Scan Duration";

                    FieldDescription scanLengthMinsFieldDescription = new FieldDescription("ScanDurationMins", FieldType.Double) { AliasName = "Scan Duration (minutes)" };

                    FieldDescription avgSpeedFieldDescription = new FieldDescription("AvgSpeed", FieldType.Double) { AliasName = "Average Speed" };

                    FieldDescription scanDistanceFieldDescription = new FieldDescription("ScanCaptureDistance", FieldType.Double) { AliasName = "Scan Capture Distance" };

                    // HasWaveforms, NoiseRemoval, Colorized and Classification are 20-character
                    // strings rather than boolean or coded fields.
                    FieldDescription hasWaveformsFieldDescription = FieldDescription.CreateStringField("HasWaveforms", 20);
                    hasWaveformsFieldDescription.AliasName = "Has waveforms";

                    // TiePoints is a 32-bit integer field; the altitude, speed and distance values
                    // are doubles.
                    FieldDescription tiePointsFieldDescription = new FieldDescription("TiePoints", FieldType.Integer) { AliasName = "Tie Points" };

                    FieldDescription noiseRemovalFieldDescription = FieldDescription.CreateStringField("NoiseRemoval", 20);
                    noiseRemovalFieldDescription.AliasName = "Noise Removal Run";

                    FieldDescription colorizedFieldDescription = FieldDescription.CreateStringField("Colorized", 20);
                    colorizedFieldDescription.AliasName = "Colorized";

                    FieldDescription classificationFieldDescription = FieldDescription.CreateStringField("Classification", 20);
                    classificationFieldDescription.AliasName = "Classification";

                    // ClassificationCodes allows 200 characters, twice the other long text fields.
                    FieldDescription classificationCodesFieldDescription = FieldDescription.CreateStringField("ClassificationCodes", 200);
                    classificationCodesFieldDescription.AliasName = "Classification Codes";

                    FieldDescription createdFieldDescription = FieldDescription.CreateStringField("DateCreated", 100);
                    createdFieldDescription.AliasName = "Date Created";

                    FieldDescription modifiedFieldDescription = FieldDescription.CreateStringField("DateModified", 100);
                    modifiedFieldDescription.AliasName = "Date Modified";

                    FieldDescription gIdFieldDescription = FieldDescription.CreateGlobalIDField();
                    gIdFieldDescription.AliasName = "Global Id";

                    
                    // Twenty-six fields in all, and their order here sets the column order of the
                    // class.
                    List<FieldDescription> tableFieldDescriptions = new List<FieldDescription>();
                    tableFieldDescriptions.Add(oidFieldDescription);
                    tableFieldDescriptions.Add(projectNameFieldDescription);
                    tableFieldDescriptions.Add(projectIdFieldDescription);
                    tableFieldDescriptions.Add(recordNameFieldDescription);
                    tableFieldDescriptions.Add(rdbNameFieldDescription);
                    tableFieldDescriptions.Add(scannerTypeFieldDescription);
                    tableFieldDescriptions.Add(serialNumFieldDescription);
                    tableFieldDescriptions.Add(prrFieldDescription);
                    tableFieldDescriptions.Add(avgAltFieldDescription);
                    tableFieldDescriptions.Add(startAltFieldDescription);
                    tableFieldDescriptions.Add(stopAltFieldDescription);
                    tableFieldDescriptions.Add(trajStartFieldDescription);
                    tableFieldDescriptions.Add(trajStopFieldDescription);
                    tableFieldDescriptions.Add(scanLengthFieldDescription);
                    tableFieldDescriptions.Add(scanLengthMinsFieldDescription);
                    tableFieldDescriptions.Add(avgSpeedFieldDescription);
                    tableFieldDescriptions.Add(scanDistanceFieldDescription);
                    tableFieldDescriptions.Add(hasWaveformsFieldDescription);
                    tableFieldDescriptions.Add(tiePointsFieldDescription);
                    tableFieldDescriptions.Add(noiseRemovalFieldDescription);
                    tableFieldDescriptions.Add(colorizedFieldDescription);
                    tableFieldDescriptions.Add(classificationFieldDescription);
                    tableFieldDescriptions.Add(classificationCodesFieldDescription);
                    tableFieldDescriptions.Add(createdFieldDescription);
                    tableFieldDescriptions.Add(modifiedFieldDescription);
                    tableFieldDescriptions.Add(gIdFieldDescription);
                    
                    GeometryType geomType = GeometryType.Polyline;
                    ShapeDescription shpDescription = new ShapeDescription(geomType, p_spatRef);
                    // HasZ = true makes the polyline class Z-aware, so each vertex carries a
                    // height value. The overview and location classes stay two-dimensional.
                    shpDescription.HasZ = true;
                    FeatureClassDescription fcDescription = new FeatureClassDescription(Properties.Settings.Default.RiMAP_FeatureClass_Name_Trajectory, tableFieldDescriptions, shpDescription) { AliasName = Properties.Settings.Default.RiMAP_FeatureClass_AliasName_Trajectory };
                    SchemaBuilder schemaBuilder = new SchemaBuilder(geodatabase);
                    schemaBuilder.Create(fcDescription);
                    bool success = schemaBuilder.Build();
                    return success;
                }
            }, p_cp);
            // Reached only when the task completed without throwing; result may still be false if
            // Build failed.
            log.Info("_Create Trajectory Feature Class Async_ done");
            return result;
        }

        //  Generate Features POFX Async
        internal static async Task<bool> GenerateFeaturesPOFXAsync(string rdbLibPath, Geodatabase mainGdb,
                                                                        IReadOnlyList<KeyValuePair<string, string>> p_env,
                                                                        ObservableCollection<rppScanRecord> ocScanRecords,
                                                                        ObservableCollection<rppSensorDescription> ocScannerDescription,
                                                                        ObservableCollection<rppProject> projectInfoItems,
                                                                        string gdbPath, SpatialReference sr,
                                                                        CancelableProgressor p_cp)
        {
            // Returns false only when EditGeodatabaseObjectsAsync reports failure. Any exception
            // in the steps is logged, added to the batch error list and rethrown, so callers see a
            // throw rather than false.
            log4net.ILog log = MainModule.Log;
            bool success = false;
            try
            {
                log.Info("..Generate Features POFX Async..");
                log.Debug($"Total number of Rdbx records: {ocScanRecords.Count()}");

                // readRecordNames holds each read record name once, and its count becomes
                // MainModule.RecordCount. dictScanRecords gathers the entries returned by every
                // pofx read and is what gets written to the geodatabase.
                var readRecordNames = new List<string>();
                Dictionary<string, rppScanRecord> dictScanRecords = new Dictionary<string, rppScanRecord>();
                // readPOFXcount counts only the files actually read. nonExcludedRecordIndex counts
                // every non-excluded record, including those skipped for size.
                int readPOFXcount = 0;
                int nonExcludedRecordIndex = 0;
                var recordsToExclude = new List<string>();
                // Maps each non-excluded record's zero-based position to its record name.
                Dictionary<int, string> RecordNameArray = new Dictionary<int, string>();

                // When the cut flag is positive, each index in refRxpOriginalintli is looked up in
                // Recordsdict to get a record name to exclude. An index missing from Recordsdict
                // throws KeyNotFoundException, which is not caught here and reaches the outer
                // handler.
                if (MainModule._cutflag > 0)
                {
                    // Only a NullReferenceException is swallowed, for example from a null index
                    // list or dictionary. The warning is logged and processing continues with
                    // whatever exclusions and removals were done before it.
                    try
                    {
                        foreach (int i in MainModule.refRxpOriginalintli)
                        {
                            log.Debug("record index in refRxpOriginal int list : " + i.ToString());
                            
                            log.Debug($"record dict count: " + MainModule.Recordsdict.Count());
                            recordsToExclude.Add(MainModule.Recordsdict[i]);
                        }
                        log.Debug($"             Size of OC before remove: " + ocScanRecords.Count());
                        var toRemove = new List<rppScanRecord>();

                        // For each excluded name every matching record is removed, not only the
                        // first, and its reason is stored in RecordsThatWereRemoved. The matches
                        // are copied with ToList first, so ocScanRecords is not changed while
                        // Where is enumerating it.
                        foreach (var item in recordsToExclude)
                        {
                            //Find entry in List<> to delete
                            toRemove = ocScanRecords.Where(p => p.RecordName == item).ToList();
                            //remove entry in List<>
                            foreach (var item2 in toRemove)
                            {
                                log.Debug("removing...." + item2.RecordName);
                                MainModule.RecordsThatWereRemoved[item2.RecordName] = "this record was cut with the RXP Cutter.";
                                ocScanRecords.Remove(item2);
                            }
                            toRemove.Clear();
                        }
                        log.Debug($"             Size of OC afer remove: " + ocScanRecords.Count());
                    }
                    catch (System.NullReferenceException)
                    {
                        log.Warn("A null reference was caught while checking for the CUT Record.");
                    }
                }

                log.Debug($"Total number of scan records: {ocScanRecords.Count()}");
                // counter and totalCount feed the progress text. totalCount is taken after the cut
                // removals, and counter advances for every non-excluded record, including those
                // skipped as too small. Example: with three records where the second file is 5000
                // bytes, the messages read 1/3 and 3/3, two reads run and RecordCount ends at 2.
                int counter = 1;
                string totalCount = ocScanRecords.Count().ToString();

                foreach (rppScanRecord lasDataRecord in ocScanRecords)
                {
                    try
                    {
                        // With the cut flag off, the exclusion list is empty and every record
                        // passes. Otherwise a name still listed here belongs to a record that the
                        // removal loop did not reach before a null reference ended it.
                        if (!recordsToExclude.Contains(lasDataRecord.RecordName))
                        {
                            log.Debug($"~~~~~~~~~~~~~~~~~~~~~BUILD RECORD LIST..... RECORD {lasDataRecord.RecordName}");
                            log.Debug($"pofx path: {lasDataRecord.RDBPofxIndiPath}");
                            log.Debug($"check.....{nonExcludedRecordIndex}, ");

                            log.Debug($"...record name: {lasDataRecord.RecordName}");
                            // The index only grows within a call, so this Add never meets a
                            // repeated key.
                            RecordNameArray.Add(nonExcludedRecordIndex, lasDataRecord.RecordName);
                            nonExcludedRecordIndex++;
                            // FileInfo.Length throws FileNotFoundException when the pofx file does
                            // not exist. The handler below turns that into a logged batch error
                            // and rethrows it.
                            FileInfo pofxfileinfo = new FileInfo(lasDataRecord.RDBPofxIndiPath);
                            log.Debug($"pofxfileinfo length of pof file: {pofxfileinfo.Length}");
                            // Files of 10000 bytes or less are treated as empty. They are not
                            // read, not counted in RecordCount and are noted in
                            // RecordsThatWereRemoved, yet they still advance the progress value
                            // and the counter.
                            if (pofxfileinfo.Length > 10000)
                            {
                                log.Info($">>>File number {counter}/{totalCount}");
                                p_cp.Message = "Reading pofx " + counter.ToString() + " of " + totalCount + "...";
                                // Each read is awaited before the next record starts, so files are
                                // read one at a time. After the await, Result returns at once
                                // without blocking.
                                var taskReadPofxAsync = RppLibrary.ReadRdbxPofxAsync(rdbLibPath, lasDataRecord, ocScanRecords, p_cp);

                                await taskReadPofxAsync;
                                readPOFXcount++;
                                log.Debug($"POFX read has run so far: {readPOFXcount}");
                                // Entries from every read are merged with Add, so a key returned
                                // by two reads throws ArgumentException, which the outer handler
                                // logs and rethrows.
                                foreach (var kvp in taskReadPofxAsync.Result)
                                {
                                    dictScanRecords.Add(kvp.Key, kvp.Value);
                                }

                                // The Contains check keeps the name list free of duplicates even
                                // if one record name appears twice in ocScanRecords.
                                if (!(readRecordNames.Contains(lasDataRecord.RecordName)))
                                {
                                    readRecordNames.Add(lasDataRecord.RecordName);
                                }
                            }
                            else
                            {
                                // record pof file is empty or too small
                                MainModule.RecordsThatWereRemoved[lasDataRecord.RecordName] = "this records pof file is empty or too small to count.";
                                log.Warn($"    This records pof file is empty or too small to count. The record is not added to the record count.");
                            }
                            p_cp.Value++;
                            counter++;
                        }
                        else
                        {
                            // if recordsToExclude contains lasDataRecord , equivalent for int i in MainModule.refRxpOriginalintli
                            log.Debug($">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> {lasDataRecord.RecordName} was excluded.");
                        }
                    }
                    catch (FileNotFoundException)
                    {
                        log.Error("ERROR caught in Generate Features POFX Async: FILE NOT FOUND " + lasDataRecord.RDBPofxIndiPath);
                        MainModule.LogToBatch("Normal", "    Error with generating POFX features, file not found: " + lasDataRecord.RDBPofxIndiPath);
                        MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath,
                            "    Error with generating POFX features, file not found: " + lasDataRecord.RDBPofxIndiPath,
                            "    Error with generating POFX features, file not found: " + lasDataRecord.RDBPofxIndiPath,
                            "detail");

                        // The message box appears only in Single import mode; in any other mode
                        // the error goes to the batch log and error list alone. The rethrow ends
                        // the loop and passes through the outer handler, which logs and records it
                        // a second time.
                        if (MainModule.ImportMode == "Single")
                        {
                            MessageBox.Show("The trajectory data is no longer accessible.");
                        }
                        throw;
                    }
                }
                // RecordCount counts only records whose pofx file was actually read, not every
                // scan record.
                MainModule.RecordCount = readRecordNames.Count();
                int i2 = 1;
                foreach (string item in readRecordNames)
                {
                    log.Debug($" {i2} RECORD: " + item);
                    i2++;
                }

                log.Info($"Total number of unique Records: {readRecordNames.Count()}");
                log.Info($"Total number of records in the RecordsDict: {MainModule.Recordsdict.Count()}");

                //! helper to calculate the capture time and distance of the different records based on the POFXEdges
                UtilitiesLibrary.CalculateCaptureTimeandDistance(ocScanRecords);

                // The merged dictionary, sensor and project descriptions and spatial reference go
                // to EditGeodatabaseObjectsAsync. A false result returns false at once, skipping
                // the final progress step.
                var taskEditGeodatabaseObjects = EditGeodatabaseObjectsAsync(mainGdb, dictScanRecords, ocScannerDescription, projectInfoItems, sr, p_cp);
                await taskEditGeodatabaseObjects;
                success = taskEditGeodatabaseObjects.Result;
                if (!success)
                {
                    return false;
                }
                // One extra progress step marks the geodatabase edit as finished.
                p_cp.Value++;
            }
            catch (Exception ex)
            {
                // Every exception, including rethrown file-not-found errors, is logged with its
                // full text and added to the batch error list with its message. It is then
                // rethrown, so success is never returned after a failure.
                log.Error($"An error was caught while reading the scan data records: {ex}");
                MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath,
                    "An error was caught while reading the scan data records.",
                    ex.Message, "detail");
                throw;
            }
            return success;
        }
    }
}
