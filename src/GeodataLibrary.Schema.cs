/*
 * Creates the project's geodatabase schema: one project table, four feature classes and four
 * relationship classes that link the table to each feature class. CreateGeodatabaseObjectsAsync is
 * the entry point. It runs each creator through QueuedTask.Run, skips any object that a MainModule
 * flag reports as already present, advances the shared progressor by one for each object created,
 * and stops at the first false result. The table and feature classes are built with SchemaBuilder
 * against either an enterprise connection file (a path ending in ".sde") or a file geodatabase,
 * while relationship classes go through the Create Relationship Class geoprocessing tool.
 * Exceptions that reach the entry point are logged, added to MainModule's batch error list and
 * rethrown.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using log4net;
using Microsoft.VisualBasic;
using Newtonsoft.Json.Bson;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using FileGeodatabaseConnectionPath = ArcGIS.Core.Data.FileGeodatabaseConnectionPath;
using MessageBox = System.Windows.MessageBox;
using Project = ArcGIS.Desktop.Core.Project;
using Settings = RiMAP.Properties.Settings;

namespace RiMAP
{
    internal partial class GeodataLibrary
    {
        /// <summary>
        /// Returns true only when every missing object was created. p_sr is passed to all four
        /// feature class creators, and p_env is passed as the environment settings to each
        /// relationship class tool run.
        /// </summary>
        internal static async Task<bool> CreateGeodatabaseObjectsAsync(string GdbPath, IReadOnlyList<KeyValuePair<string, string>> p_env, SpatialReference p_sr, CancelableProgressor p_cp)
        {
            var log = MainModule.Log;
            log.Info("..Create Geodatabase Objects Async.. : GdbPath: " + GdbPath + " ");
            // Stays false unless the whole sequence completes; each early return below reports
            // false directly.
            bool boolCreateGDbObjects = false;

            try
            {
                // The table and the feature classes are created before any relationship class,
                // because each relationship class uses the project table as origin and one feature
                // class as destination, and both must already exist when the tool runs.
                if (!MainModule.ProjectTblExists)
                {
                    p_cp.Message = $"Creating {Settings.Default.RiMAP_Table_Name_Project} Table...";

                    // The lambda returns the creator's Task<bool>, so QueuedTask.Run unwraps it
                    // and the await yields the bool itself; p_cp is handed on so the queued work
                    // reports to the same progressor.
                    if (!await QueuedTask.Run(() => CreateProjectTableAsync(GdbPath, p_cp), p_cp, TaskCreationOptions.None))
                    {
                        log.Error("Could not create project table.");
                        return false;
                    }

                    // Progress moves only for objects actually created: with all nine objects
                    // missing, Value rises by nine; with the table already present, it rises by
                    // eight.
                    p_cp.Value += 1;
                }

                if (!MainModule.ExtentFCExists)
                {
                    p_cp.Message = $"Creating {Settings.Default.RiMAP_FeatureClass_Name_Extent} Feature Class...";

                    if (!await QueuedTask.Run(() => CreateExtentFeatureClassAsync(GdbPath, p_sr, p_cp), p_cp, TaskCreationOptions.None))
                    {
                        log.Error($"Could not create {Settings.Default.RiMAP_FeatureClass_Name_Extent} feature class.");
                        return false;
                    }
                    
                    p_cp.Value += 1;
                }

                if (!MainModule.TrajectoryFCExists)
                {
                    p_cp.Message = $"Creating {Settings.Default.RiMAP_FeatureClass_Name_Trajectory} Feature Class...";

                    if (!await QueuedTask.Run(() => CreateTrajectoryFeatureClassAsync(GdbPath, p_sr, p_cp), p_cp, TaskCreationOptions.None))
                    {
                        log.Error($"Could not create {Settings.Default.RiMAP_FeatureClass_Name_Trajectory} feature class.");
                        return false;
                    }

                    p_cp.Value += 1;
                }

                if (!MainModule.LocationFCExists)
                {
                    p_cp.Message = $"Creating {Settings.Default.RiMAP_FeatureClass_Name_Location} Feature Class...";

                    if (!await QueuedTask.Run(() => CreateLocationFeatureClassAsync(GdbPath, p_sr, p_cp), p_cp, TaskCreationOptions.None))
                    {
                        log.Error($"Could not create {Settings.Default.RiMAP_FeatureClass_Name_Location} feature class.");
                        return false;
                    }

                    p_cp.Value += 1;
                }

                if (!MainModule.OverviewFCExists)
                {
                    p_cp.Message = $"Creating {Settings.Default.RiMAP_FeatureClass_Name_Overview} Feature Class...";

                    if (!await QueuedTask.Run(() => CreateOverviewFeatureClassAsync(GdbPath, p_sr, p_cp), p_cp, TaskCreationOptions.None))
                    {
                        log.Error($"Could not create {Settings.Default.RiMAP_FeatureClass_Name_Overview} feature class.");
                        return false;
                    }
                    
                    p_cp.Value += 1;
                }

                // Each relationship uses the same pattern: Composite, ONE_TO_MANY, with the
                // project table's GlobalID as the origin primary key and a ProjectId field in the
                // destination as the foreign key. Composite means the lifetime of the destination
                // features is tied to their project row.
                if (!MainModule.ProjectTrajectoryRCExists)
                {
                    p_cp.Message = $"Creating {Settings.Default.RiMAP_RelationshipClass_Name_ProjectTrajectory} Relationship Class...";
                    
                    // Message direction NONE means no messages pass between related objects, and
                    // attributed NONE means the relationship carries no attribute table; p_cp is
                    // the one argument passed by position.
                    if (!await QueuedTask.Run(() => CreateRelationshipClassAsync(envArray: p_env, p_sGdbPath: GdbPath, p_sOriginTbl: Settings.Default.RiMAP_Table_Name_Project, p_sDestTbl: Settings.Default.RiMAP_FeatureClass_Name_Trajectory, p_sRelClassName: Settings.Default.RiMAP_RelationshipClass_Name_ProjectTrajectory, p_sRelType: "Composite", p_sForwardPathLabel: "Trajectory", p_sBackwardPathLabel: "Project", p_sMessageDir: "NONE", p_sCardinality: "ONE_TO_MANY", p_sAttributed: "NONE", p_sOriginPK: "GlobalID", p_sOriginFK: "ProjectId", p_cp), p_cp, TaskCreationOptions.None))
                    {
                        log.Error($"Could not create {Settings.Default.RiMAP_RelationshipClass_Name_ProjectTrajectory} relationship class.");
                        return false;
                    }

                    p_cp.Value += 1;
                }

                if (!MainModule.ProjectExtentRCExists)
                {
                    p_cp.Message = $"Creating {Settings.Default.RiMAP_RelationshipClass_Name_ProjectExtent} Relationship Class...";

                    if (!await QueuedTask.Run(() => CreateRelationshipClassAsync(envArray: p_env, p_sGdbPath: GdbPath, p_sOriginTbl: Settings.Default.RiMAP_Table_Name_Project, p_sDestTbl: Settings.Default.RiMAP_FeatureClass_Name_Extent, p_sRelClassName: Settings.Default.RiMAP_RelationshipClass_Name_ProjectExtent, p_sRelType: "Composite", p_sForwardPathLabel: "Extent", p_sBackwardPathLabel: "Project", p_sMessageDir: "NONE", p_sCardinality: "ONE_TO_MANY", p_sAttributed: "NONE", p_sOriginPK: "GlobalID", p_sOriginFK: "ProjectId", p_cp), p_cp, TaskCreationOptions.None))
                    {
                        log.Error($"Could not create {Settings.Default.RiMAP_RelationshipClass_Name_ProjectExtent} relationship class.");
                        return false;
                    }
                    
                    p_cp.Value += 1;
                }

                if (!MainModule.ProjectLocationRCExists)
                {
                    p_cp.Message = $"Creating {Settings.Default.RiMAP_RelationshipClass_Name_ProjectLocation} Relationship Class...";

                    if (!await QueuedTask.Run(() => CreateRelationshipClassAsync(envArray: p_env, p_sGdbPath: GdbPath, p_sOriginTbl: Settings.Default.RiMAP_Table_Name_Project, p_sDestTbl: Settings.Default.RiMAP_FeatureClass_Name_Location, p_sRelClassName: Settings.Default.RiMAP_RelationshipClass_Name_ProjectLocation, p_sRelType: "Composite", p_sForwardPathLabel: "Location", p_sBackwardPathLabel: "Project", p_sMessageDir: "NONE", p_sCardinality: "ONE_TO_MANY", p_sAttributed: "NONE", p_sOriginPK: "GlobalID", p_sOriginFK: "ProjectId", p_cp), p_cp, TaskCreationOptions.None))
                    {
                        log.Error($"Could not create {Settings.Default.RiMAP_RelationshipClass_Name_ProjectLocation} relationship class.");
                        return false;
                    }
                    
                    p_cp.Value += 1;
                }

                if (!MainModule.ProjectOverviewRCExists)
                {
                    p_cp.Message = $"Creating {Settings.Default.RiMAP_RelationshipClass_Name_ProjectOverview} Relationship Class...";

                    if (!await QueuedTask.Run(() => CreateRelationshipClassAsync(envArray: p_env, p_sGdbPath: GdbPath, p_sOriginTbl: Settings.Default.RiMAP_Table_Name_Project, p_sDestTbl: Settings.Default.RiMAP_FeatureClass_Name_Overview, p_sRelClassName: Settings.Default.RiMAP_RelationshipClass_Name_ProjectOverview, p_sRelType: "Composite", p_sForwardPathLabel: "Overview", p_sBackwardPathLabel: "Project", p_sMessageDir: "NONE", p_sCardinality: "ONE_TO_MANY", p_sAttributed: "NONE", p_sOriginPK: "GlobalID", p_sOriginFK: "ProjectId", p_cp), p_cp, TaskCreationOptions.None))
                    {
                        log.Error($"Could not create {Settings.Default.RiMAP_RelationshipClass_Name_ProjectOverview} relationship class.");
                        return false;
                    }

                    p_cp.Value += 1;
                }

                // Reached only when none of the early returns fired, so true means every missing
                // object now exists.
                boolCreateGDbObjects = true;

                log.Info("____Create Geodatabase Objects Done____");
            }
            catch (Exception ex)
            {
                // Catches exceptions thrown inside any awaited creator, because the awaits rethrow
                // whatever the queued work raised.
                log.Error("Geodatabase Object Creation error: " + ex.ToString());
                p_cp.Message = "Error";

                // A dialog appears only when ImportMode is "Single"; in any other mode the error
                // reaches the user only through the log and the batch error list entry.
                if (MainModule.ImportMode == "Single")
                {
                    MessageBox.Show("Exception caught while building geodatabase objects. \n" + ex);
                }
                
                //Add the .rpp item to a list of items 
                MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Error with building geodatabase objects.", ex.ToString(), "detail");


                // A bare throw keeps the original stack trace, so the caller sees the exception
                // rather than a false result.
                throw;
            }

            log.Info("__Create Geodatabase Objects Async Done__");
            return boolCreateGDbObjects;
        }


        /// <summary>
        /// Creates the project table with 26 fields in one SchemaBuilder run. Any exception is
        /// logged and turned into a false result instead of being thrown, which the caller then
        /// logs as "Could not create project table."
        /// </summary>
        internal static async Task<bool> CreateProjectTableAsync(string p_sGdbPath, CancelableProgressor p_cp)
        {
            var log = MainModule.Log;

            log.Info(".Create Project Table Async.");
            p_sGdbPath.Replace(oldValue: "/", newValue: @"\");
            bool boolCreateProjectTable = false;

            try
            {
                await QueuedTask.Run(() =>
                {
                    //check gdb path: if it has "*.sde" extension, then instanstiate a database
                    //connection file; otherwise instatiate a fgdb connection path
                    Geodatabase gdb;
                    
                    // The last four characters pick the connection type. For example,
                    // "C:\conn\db.sde" opens an enterprise geodatabase and "C:\data\proj.gdb"
                    // opens a file geodatabase. The test is case-sensitive, so ".SDE" takes the
                    // file geodatabase branch. A path shorter than four characters makes Substring
                    // throw, which the catch below turns into false.
                    if (p_sGdbPath.Substring(p_sGdbPath.Length - 4) == ".sde")
                    {
                        // new Uri requires an absolute path; a relative one throws
                        // UriFormatException, which is also caught below.
                        gdb = new ArcGIS.Core.Data.Geodatabase(new DatabaseConnectionFile(new Uri(p_sGdbPath)));
                    }
                    else 
                    {
                        gdb = new ArcGIS.Core.Data.Geodatabase(new FileGeodatabaseConnectionPath(new Uri(p_sGdbPath)));
                    }

                    // The geodatabase handle is disposed once the schema build finishes, whether
                    // or not the build succeeded.
                    using (gdb)
                    {
                        // Create the field descriptions
                        FieldDescription oidFieldDesc = FieldDescription.CreateObjectIDField();
                        oidFieldDesc.AliasName = "Object Id";

                        FieldDescription nameFieldDesc = FieldDescription.CreateStringField("ProjectName", 100);
                        nameFieldDesc.AliasName = "Project Name";

                        FieldDescription pathFieldDesc = FieldDescription.CreateStringField("ProjectPath", 255);
                        pathFieldDesc.AliasName = "Project Path";

                        FieldDescription typeFieldDesc = FieldDescription.CreateStringField("ProjectType", 20);
                        typeFieldDesc.AliasName = "Project Type";

                        // ProjectDate and RppLastModifiedDate are true Date fields, unlike the
                        // capture-time totals further down, which are text.
                        FieldDescription dateFieldDesc = new FieldDescription("ProjectDate", ArcGIS.Core.Data.FieldType.Date);
                        dateFieldDesc.AliasName = "Project Date";

                        // Count-like fields such as sensors, scan data files, control and tie
                        // objects and image files are stored as Double; only NumberOfRecords at
                        // the line below uses Integer.
                        FieldDescription numSensorFieldDesc = new FieldDescription("NumberOfSensors", ArcGIS.Core.Data.FieldType.Double);
                        numSensorFieldDesc.AliasName = "Number of Sensors";

                        FieldDescription sensorTypeFieldDesc = FieldDescription.CreateStringField("SensorType", 100);
                        sensorTypeFieldDesc.AliasName = "Sensor Type";

                        FieldDescription imuFieldDesc = FieldDescription.CreateStringField("IMUType", 50);
                        imuFieldDesc.AliasName = "IMU Type";

                        
                        FieldDescription numRecFieldDesc = new FieldDescription("NumberOfRecords", ArcGIS.Core.Data.FieldType.Integer);
                        numRecFieldDesc.AliasName = "Number of Records";

                        FieldDescription numSDatFieldDesc = new FieldDescription("NumProcessedScanData", ArcGIS.Core.Data.FieldType.Double);
                        numSDatFieldDesc.AliasName = "Number of Processed Scan Data Files";
                        
                        FieldDescription numRSDatFieldDesc = new FieldDescription("NumRawScanData", ArcGIS.Core.Data.FieldType.Double);
                        numRSDatFieldDesc.AliasName = "Number of Raw Scan Data Files";

                        FieldDescription numCntlObjectFieldDesc = new FieldDescription("NumControlObjects", ArcGIS.Core.Data.FieldType.Double);
                        numCntlObjectFieldDesc.AliasName = "Number of Control Objects";

                        FieldDescription numTieObjectFieldDesc = new FieldDescription("NumTieObjects", ArcGIS.Core.Data.FieldType.Double);
                        numTieObjectFieldDesc.AliasName = "Total Number of Tie Objects";

                        FieldDescription analyzedWaveformsFieldDesc = FieldDescription.CreateStringField("AnalyzedWaveforms", 20);
                        analyzedWaveformsFieldDesc.AliasName = "Waveform Analysis";

                        FieldDescription hasCameraFieldDesc = FieldDescription.CreateStringField("HasCameraData", 20);
                        hasCameraFieldDesc.AliasName = "Has Camera Data";

                        FieldDescription numImgFileFieldDesc = new FieldDescription("NumImageFiles", ArcGIS.Core.Data.FieldType.Double);
                        numImgFileFieldDesc.AliasName = "Number of Image Files";

                        FieldDescription numRImgFileFieldDesc = new FieldDescription("NumRawImageFiles", ArcGIS.Core.Data.FieldType.Double);
                        numRImgFileFieldDesc.AliasName = "Number of Raw Image Files";

                        FieldDescription captureDistFieldDesc = new FieldDescription("CaptureDistance", ArcGIS.Core.Data.FieldType.Double);
                        captureDistFieldDesc.AliasName = "Total Capture Distance Covered (m)";

                        FieldDescription scanOnDistFieldDesc = new FieldDescription("ScanOnDistance", ArcGIS.Core.Data.FieldType.Double);
                        scanOnDistFieldDesc.AliasName = "Scanner On Distance (m)";

                        FieldDescription avgSpeedFieldDesc = new FieldDescription("AvgCaptureSpeed", ArcGIS.Core.Data.FieldType.Double);
                        avgSpeedFieldDesc.AliasName = "Avg. Capture Speed (km/h)";

                        // The capture and scanner-on durations are stored as strings of up to 255
                        // characters, so they cannot be summed or compared numerically in the
                        // table.
                        FieldDescription totTimeFieldDesc = FieldDescription.CreateStringField("TotalCaptureTime", 255);
                        totTimeFieldDesc.AliasName = "Total Capture Time";

                        FieldDescription totScanOnTimeFieldDesc = FieldDescription.CreateStringField("TotalScannerOnTime", 255);
                        totScanOnTimeFieldDesc.AliasName = "Total Scanner On Time";

                        FieldDescription acquiTimeRatioFieldDesc = new FieldDescription("AcquiRatio", ArcGIS.Core.Data.FieldType.Double);
                        acquiTimeRatioFieldDesc.AliasName = "Acquisition Time ratio in % (total vs capture)";

                        FieldDescription rppLastModFieldDesc = new FieldDescription("RppLastModifiedDate", ArcGIS.Core.Data.FieldType.Date);
                        rppLastModFieldDesc.AliasName = "Rpp Last Modified Date/Time";

                        FieldDescription comFieldDesc = FieldDescription.CreateStringField("Comments", 60);
                        comFieldDesc.AliasName = "Comments";

                        // This GlobalID is the origin primary key that every relationship class
                        // created in CreateGeodatabaseObjectsAsync joins on.
                        FieldDescription globalIDDesc = FieldDescription.CreateGlobalIDField();
                        globalIDDesc.AliasName = "Global Id";

                        // Create fields collection
                        List<FieldDescription> fieldList = new List<FieldDescription>() { oidFieldDesc, nameFieldDesc, pathFieldDesc, typeFieldDesc, dateFieldDesc, numSensorFieldDesc, sensorTypeFieldDesc, imuFieldDesc, numRecFieldDesc, numSDatFieldDesc, numRSDatFieldDesc, numCntlObjectFieldDesc, numTieObjectFieldDesc, analyzedWaveformsFieldDesc, hasCameraFieldDesc, numImgFileFieldDesc, numRImgFileFieldDesc, captureDistFieldDesc, scanOnDistFieldDesc, avgSpeedFieldDesc, totTimeFieldDesc, totScanOnTimeFieldDesc, acquiTimeRatioFieldDesc, rppLastModFieldDesc, comFieldDesc, globalIDDesc };

                        // Create the table description
                        TableDescription tableDescription = new TableDescription(Settings.Default.RiMAP_Table_Name_Project, fieldList)
                        { AliasName = Settings.Default.RiMAP_Table_AliasName_Project };

                        // Initialize a schema builder
                        SchemaBuilder schemaBuilder = new SchemaBuilder(gdb);

                        // Add the create operation
                        schemaBuilder.Create(tableDescription);

                        // Build runs the queued create operation and returns false on failure. The
                        // builder's error messages are not read here, so the caller only learns
                        // that creation failed.
                        boolCreateProjectTable = schemaBuilder.Build();
                    }

                    // The lambda returns nothing; the outcome leaves through the captured
                    // boolCreateProjectTable.
                    return;
                }, p_cp, TaskCreationOptions.None);
            }
            catch (Exception err)
            {
                // The exception is swallowed, so boolCreateProjectTable keeps its initial false.
                log.Error("Error while creating table: " + err);
            }

            return boolCreateProjectTable;
        }


        /// <summary>
        /// Resolves full paths for origin, destination and output, runs the
        /// management.createrelationshipclass tool, and returns true when the tool did not fail.
        /// The string arguments pass straight through to the tool's parameters.
        /// </summary>
        internal static async Task<bool> CreateRelationshipClassAsync(IReadOnlyList<KeyValuePair<string, string>> envArray, string p_sGdbPath, string p_sOriginTbl, string p_sDestTbl, string p_sRelClassName, string p_sRelType, string p_sForwardPathLabel, string p_sBackwardPathLabel, string p_sMessageDir, string p_sCardinality, string p_sAttributed, string p_sOriginPK, string p_sOriginFK, CancelableProgressor p_cp)
        {
            IGPResult gpResult = null;
            var log = MainModule.Log;

            log.Info(".Create Relationship Class.");
            p_sGdbPath.Replace(oldValue: "/", newValue: @"\");

            try
            {
                //setting the parameters
                IReadOnlyList<string> aRgs = await QueuedTask.Run(() =>
                {
                    string sInputOriginTbl;
                    string sInputDestTbl;
                    string sOutputRC;

                    // This is the same ".sde" suffix test as the creators use. Enterprise names
                    // are appended to the connection file path itself, for example
                    // "C:\conn\db.sde" plus "Project" gives "C:\conn\db.sde\Project".
                    if (p_sGdbPath.Substring(p_sGdbPath.Length - 4) == ".sde")
                    {
                        sInputOriginTbl = System.IO.Path.Combine(p_sGdbPath, p_sOriginTbl);
                        sInputDestTbl = System.IO.Path.Combine(p_sGdbPath, p_sDestTbl);
                        sOutputRC = System.IO.Path.Combine(p_sGdbPath, p_sRelClassName);
                    }
                    else
                    {
                        // The Uri round trip turns the input back into a local file system path
                        // through LocalPath before the names are appended.
                        FileGeodatabaseConnectionPath connectionPath = new(new Uri(p_sGdbPath));

                        sInputOriginTbl = Path.Combine(connectionPath.Path.LocalPath, p_sOriginTbl);
                        sInputDestTbl = Path.Combine(connectionPath.Path.LocalPath, p_sDestTbl);
                        sOutputRC = Path.Combine(connectionPath.Path.LocalPath, p_sRelClassName);
                    }

                    // MakeValueArray keeps positional order, which must match the tool's
                    // parameters: origin, destination, output, type, forward label, backward
                    // label, message direction, cardinality, attributed, origin primary key,
                    // origin foreign key.
                    IReadOnlyList<string> args = Geoprocessing.MakeValueArray(
                        sInputOriginTbl,
                        sInputDestTbl,
                        sOutputRC,
                        p_sRelType,
                        p_sForwardPathLabel,
                        p_sBackwardPathLabel,
                        p_sMessageDir,
                        p_sCardinality,
                        p_sAttributed,
                        p_sOriginPK,
                        p_sOriginFK);
                    
                    return args;
                }, p_cp, TaskCreationOptions.None );
                
                // The tool reports to this new progressor source, not to p_cp.
                CancelableProgressorSource cps = new CancelableProgressorSource();

                // The flags add the tool's output to the map and refresh project items in Catalog
                // once it completes.
                var gpTask = Geoprocessing.ExecuteToolAsync("management.createrelationshipclass", aRgs, envArray, cps.Progressor, GPExecuteToolFlags.AddOutputsToMap | GPExecuteToolFlags.RefreshProjectItems);

                await gpTask;
                // Reading Result after the await does not block, because the task has already
                // completed.
                gpResult = gpTask.Result;

                // A failed tool run does not throw; it is logged here and surfaces as a false
                // return at the end of the method.
                if (gpResult.IsFailed)
                {
                    log.Error("The geoprocessing tool 'Create Relationship Class' has failed. Error Message is:");
                    // The tool's error messages are written to the log only when ReturnValue is
                    // null or empty.
                    if (String.IsNullOrEmpty(gpResult.ReturnValue))
                    {
                        foreach (var message in gpResult.ErrorMessages)
                        {
                            if (message.Text != null)
                            {
                                log.Error(message.Text);
                            }
                        }
                    }
                }
                else
                {
                    log.Debug("gp tool Create relationship class result: " + !gpResult.IsFailed);
                }
            }
            catch (Exception ex)
            {
                log.Error("Relationship Class Creation error: " + ex.ToString());
                p_cp.Message = "Error";

                // As in CreateGeodatabaseObjectsAsync, the dialog is limited to single imports.
                if (MainModule.ImportMode == "Single")
                {
                    MessageBox.Show("Exception caught while creating relationship class. \n" + ex);
                }
                
                //Add the .rpp item to the list of items that could not be imported. 
                MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Error with creating relationship class.", ex.Message, "detail");

                // When called from CreateGeodatabaseObjectsAsync, the rethrown exception also
                // passes through that method's catch block.
                throw;
            }

            log.Info("_Create Relationship Class Done_");
            // gpResult is always assigned here, because any exception before its assignment leaves
            // the method through the rethrow above.
            return !gpResult.IsFailed;
        }


        /// <summary>
        /// Creates the polygon extent feature class with four fields in the spatial reference
        /// p_spatRef. There is no try/catch, so exceptions propagate to the caller's catch block,
        /// while a failed build returns false.
        /// </summary>
        internal static async Task<bool> CreateExtentFeatureClassAsync(string p_sGdbPath, SpatialReference p_spatRef, CancelableProgressor p_cp)
        {
            MainModule.Log.Info(".Create Extent Feature Class Async.");
            p_sGdbPath.Replace(oldValue: "/", newValue: @"\");
            bool boolCreateFeatClass = false;

            bool success = await QueuedTask.Run(() =>
            {
                // The connection type is chosen by the same case-sensitive ".sde" suffix test as
                // in CreateProjectTableAsync, with the same exception for paths shorter than four
                // characters.
                Geodatabase gdb;
                //check gdb path: if it has "*.sde" extension, then instantiate a database
                //connection file; otherwise instantiate a fgdb connection path
                if (p_sGdbPath.Substring(p_sGdbPath.Length - 4) == ".sde")
                {
                    gdb = new Geodatabase(new DatabaseConnectionFile(new Uri(p_sGdbPath)));
                }
                else
                {
                    gdb = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(p_sGdbPath)));
                }

                // The handle is disposed after the build; the shape description below fixes the
                // geometry type to Polygon in p_spatRef.
                using (gdb)
                {
                    // Create the fields for the table
                    // Create the field descriptions
                    FieldDescription oidFieldDesc = FieldDescription.CreateObjectIDField();
                    oidFieldDesc.AliasName = "Object Id";

                    FieldDescription projNameFieldDesc = FieldDescription.CreateStringField("ProjectName", 100);
                    projNameFieldDesc.AliasName = "Project Name";

                    // ProjectId is a GUID field so that it can hold the project's GlobalID; it is
                    // the foreign key named "ProjectId" in the Project–Extent relationship class.
                    FieldDescription projIdFieldDesc = new FieldDescription("ProjectId", ArcGIS.Core.Data.FieldType.GUID);
                    projIdFieldDesc.AliasName = "Project Id";

                    FieldDescription globalIDDesc = FieldDescription.CreateGlobalIDField();
                    globalIDDesc.AliasName = "Global Id";

                    // Create fields collection
                    List<FieldDescription> fieldList = new List<FieldDescription>() { oidFieldDesc, projNameFieldDesc, projIdFieldDesc, globalIDDesc };

                    //create the shape decription
                    ShapeDescription shapeDesc = new ShapeDescription(GeometryType.Polygon, p_spatRef);

                    // Create the feature class description
                    FeatureClassDescription featureClassDescription = new FeatureClassDescription(Settings.Default.RiMAP_FeatureClass_Name_Extent, fieldList, shapeDesc)
                    { AliasName = Settings.Default.RiMAP_FeatureClass_AliasName_Extent };

                    // Initialize a schema builder
                    SchemaBuilder schemaBuilder = new SchemaBuilder(gdb);

                    // Add the create operation
                    schemaBuilder.Create(featureClassDescription);


                    // Build returns false when the feature class could not be created, and that
                    // value becomes the task's result.
                    boolCreateFeatClass = schemaBuilder.Build();
                }

                return boolCreateFeatClass;
            }, p_cp, TaskCreationOptions.None);

            // Unlike CreateProjectTableAsync, a false here comes only from Build, because
            // exceptions are not caught in this method.
            return success;
        }





    }
}
