/*
 * Writes a project's footprint into three feature classes of a geodatabase: an extent polygon, a
 * location point, and one trajectory polyline per scan record, each feature class opened by a name
 * read from application settings. Each method does its geodatabase work inside QueuedTask.Run.
 * There it builds an EditOperation whose callback creates rows through row buffers, runs that
 * operation with Execute, and on success starts a save of project edits. Every row gets the
 * project id as an uppercase braced GUID string and a project name taken from
 * MainModule.ListOfProjectInfo. Failures are written to the log and to MainModule's batch error
 * list. The trajectory method also returns the union of polygons buffered around each trajectory.
 */
#nullable disable
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;

namespace RiMAP
{
    partial class GeodataLibrary
    {
        /// <summary>
        /// Adds one polygon to the extent feature class: the envelope of p_pgExtent, enlarged
        /// around its centre. Returns true only when the edit operation executes successfully.
        /// Returns false when Execute reports failure or throws a GeodatabaseException. Other
        /// exceptions, including one from opening the dataset, reach the caller through the awaited
        /// task.
        /// </summary>
        internal static async Task<bool> CreateExtentFeatureAsync(Geodatabase p_gdb, Guid p_projectId, Polygon p_pgExtent, CancelableProgressor p_cp)
        {
            ILog log = MainModule.Log;
            log.Info(".Create Extent Feature Async.*");
            #region ExtentPolygon
            string errmsg = string.Empty;
            bool bSuccess = default;

            // Expand with asRatio true scales the envelope about its centre, so an envelope
            // spanning x 0..100 and y 0..40 (100 by 40) becomes x -25..125 and y -10..50 (150 by
            // 60).
            Envelope envCalc = p_pgExtent.Extent.Expand(1.5, 1.5, true);
            Polygon envPolygon = PolygonBuilder.CreatePolygon(envCalc);

            #endregion //ExtentPolygon

            // Geodatabase and edit calls must run on the ArcGIS Pro main CIM thread, so the
            // dataset is opened and the operation executed inside QueuedTask, with p_cp as the
            // progressor.
            await QueuedTask.Run(() =>
            {
                #region Populate Extent

                // The using block keeps the feature class open until Execute has run the callback
                // below, and disposes it after that.
                using (FeatureClass pFeatureClass = p_gdb.OpenDataset<FeatureClass>
                    (Properties.Settings.Default.RiMAP_FeatureClass_Name_Extent))
                {
                    var createOperationExt = new EditOperation();
                    // The callback does not run here. It runs when Execute is called further down.
                    // Passing pFeatureClass tells the operation which dataset the callback edits.
                    createOperationExt.Callback(context =>
                    {
                        #region Create a row buffer and a new feature using the row buffer and a geometry.

                        FeatureClassDefinition pFeatClassDef = pFeatureClass.GetDefinition();
                        int projIdIdx = pFeatClassDef.FindField("ProjectId");
                        int projNameIdx = pFeatClassDef.FindField("ProjectName");

                        using (RowBuffer rowBufferExt = pFeatureClass.CreateRowBuffer())
                        {
                            rowBufferExt[projIdIdx] = "{" + p_projectId.ToString().ToUpper() + "}";
                            // Relies on MainModule.ListOfProjectInfo having an entry at index 0;
                            // the extent row always takes the first project's name.
                            rowBufferExt[projNameIdx] = MainModule.ListOfProjectInfo[0].ProjectName;
                            rowBufferExt[pFeatClassDef.GetShapeField()] = envPolygon;

                            // CreateRow inserts the buffered values as a new feature; the returned
                            // feature is used only to invalidate the context and is then disposed.
                            using (Feature featureExt = pFeatureClass.CreateRow(rowBufferExt))
                            {
                                //To Indicate that the attribute table has to be updated
                                context.Invalidate(featureExt);
                            }
                        }


                        #endregion //Create row buffer

                    }, pFeatureClass);

                    //Execute the operation
                    try
                    {
                        // Execute runs the callback on this thread and reports whether the whole
                        // operation succeeded; ErrorMessage is read only when it did not.
                        bSuccess = createOperationExt.Execute();

                        if (!bSuccess)
                        {
                            errmsg = createOperationExt.ErrorMessage;
                            log.Error($"an error was caught while populating to Extent edit operation: {errmsg}");

                        }
                        else
                        {
                            // The save is started but not awaited, so the returned flag reflects
                            // the edit operation rather than the save.
                            Project.Current.SaveEditsAsync();
                        }
                    }
                    catch (GeodatabaseException gdbEx)
                    {
                        log.Error("Error caught in CreateExtentFeatureAsync: " + gdbEx.Message, gdbEx);
                        // Besides logging, the failure is recorded for the import batch and shown
                        // as the progressor message, and the result is forced to false.
                        MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Error with creating extent feature.", gdbEx.Message, "detail");
                        p_cp.Message = gdbEx.Message;
                        bSuccess = false;
                    }

                }

                #endregion //Populate Extent

            }, p_cp, TaskCreationOptions.None);

            log.Info("_Create Extent Feature Async _");

            // bSuccess starts as false and is set only by Execute or the catch block, so any path
            // that skips Execute returns false.
            return bSuccess;
        }

        /// <summary>
        /// Adds one point to the location feature class at the centre of the enlarged envelope of
        /// p_pgExtent. The edit, save, error and return behaviour match CreateExtentFeatureAsync.
        /// </summary>
        internal static async Task<bool> CreateLocationFeatureAsync(Geodatabase p_gdb, Guid p_projectId, Polygon p_pgExtent, CancelableProgressor p_cp)
        {

            ILog log = MainModule.Log;
            log.Info(".Create Location Feature Async.*");
            #region ExtentPolygon
            string errmsg = string.Empty;
            bool bSuccess = default;

            Polygon envPolygon = PolygonBuilder.CreatePolygon(p_pgExtent.Extent.Expand(1.5, 1.5, true));
            // The expansion keeps the centre fixed, so the centroid of this envelope polygon is
            // the centre of the original extent: for x 0..100 and y 0..40 the expanded box is x
            // -25..125 and y -10..50, and the point is (50, 20).
            MapPoint projCentroid = GeometryEngine.Instance.Centroid(envPolygon);

            #endregion //ExtentPolygon

            await QueuedTask.Run(() =>
            {
                #region Populate Location 

                // Only the feature class name differs from the extent method; opening happens on
                // the queued thread for the same reason.
                using (FeatureClass pFeatureClass = p_gdb.OpenDataset<FeatureClass>(Properties.Settings.Default.RiMAP_FeatureClass_Name_Location))
                {

                    var createOperationLoc = new EditOperation();

                    createOperationLoc.Callback(context =>
                    {
                        #region Create a row buffer and a new feature using the row buffer and a geometry.

                        FeatureClassDefinition pFeatClassDef = pFeatureClass.GetDefinition();
                        int projIdIdx = pFeatClassDef.FindField("ProjectId");
                        int projNameIdx = pFeatClassDef.FindField("ProjectName");
                        using (RowBuffer rowBufferLoc = pFeatureClass.CreateRowBuffer())
                        {

                            rowBufferLoc[projIdIdx] = "{" + p_projectId.ToString().ToUpper() + "}";
                            rowBufferLoc[projNameIdx] = MainModule.ListOfProjectInfo[0].ProjectName;

                            // The shape field receives the centroid point, so the location feature
                            // class needs a point geometry type.
                            rowBufferLoc[pFeatClassDef.GetShapeField()] = projCentroid;

                            using (Feature featureLoc = pFeatureClass.CreateRow(rowBufferLoc))
                            {
                                //To Indicate that the attribute table has to be updated
                                context.Invalidate(featureLoc);
                            }
                        }
                        #endregion //Create row buffer

                    }, pFeatureClass);

                    //Execute the operation
                    try
                    {
                        bSuccess = createOperationLoc.Execute();

                        if (!bSuccess)
                        {
                            errmsg = createOperationLoc.ErrorMessage;
                            log.Error($"an error was caught while populating to Location edit operation: {errmsg}");

                        }
                        else
                        {
                            Project.Current.SaveEditsAsync();
                        }
                    }
                    catch (GeodatabaseException gdbEx)
                    {
                        log.Error("Error caught in CreateLocationFeatureAsync: " + gdbEx.Message, gdbEx);
                        MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Error with creating location feature.", gdbEx.Message, "detail");
                        p_cp.Message = gdbEx.Message;
                        bSuccess = false;
                    }
                }

                #endregion //Populate Location
            }, p_cp, TaskCreationOptions.None);

            log.Info("_Create Location Feature Async _");
            return bSuccess;
        }

        /// <summary>
        /// Creates one trajectory feature per scan record and returns the union of the buffers
        /// drawn around those trajectories. Each dictionary key is a trajectory file path and each
        /// value is that file's scan record. The buffer list is filled inside the edit callback,
        /// which runs only during Execute, so the union has to come after Execute. The method
        /// returns null when an exception escapes before the union is assigned.
        /// </summary>
        internal static async Task<Polygon> CreateTrajectoryFeaturesAsync(Geodatabase p_gdb, Guid p_projectId, Dictionary<string, rppScanRecord> p_dctRppScanRecords, 
                                                                ObservableCollection<rppSensorDescription> sensorDescriptions, ObservableCollection<rppProject> projectInfoItems, SpatialReference p_sr,
                                                                CancelableProgressor p_cp)
        {

            ILog log = MainModule.Log;
            bool bSuccess;
            string message;
            // Stays null unless the union on the queued thread completes.
            Polygon pgUnion = null;

            log.Info($".Build Trajectory Features Async. Inputs: spatial refernce {p_sr.Name}, {p_sr.LatestWkid}");
            try
            {
                message = string.Empty;
                bSuccess = false;
                // Everything that touches the geodatabase, including the geometry union, runs
                // inside this single queued task.
                await QueuedTask.Run(() =>
                {
                    #region Populate Trajectory 
                    // Collects one two-sided buffer polygon per processed record for the final
                    // union. It is shared between the callback and the code that runs after
                    // Execute.
                    var listTrajectoryBuffers = new List<Polygon>();

                    using (FeatureClass pFeatureClass = p_gdb.OpenDataset<FeatureClass>(Properties.Settings.Default.RiMAP_FeatureClass_Name_Trajectory))
                    {

                        var createOperationTraj = new EditOperation();
                        createOperationTraj.Callback(context =>
                        {
                            #region Create a row buffer and a new feature using the row buffer and a geometry.
                            FeatureClassDefinition pFeatClassDef = pFeatureClass.GetDefinition();
                            int projNameIdx = pFeatClassDef.FindField("ProjectName");
                            int projIdIdx = pFeatClassDef.FindField("ProjectId");
                            int recordIdx = pFeatClassDef.FindField("RecordName");
                            int rdbNameIdx = pFeatClassDef.FindField("RDBName");
                            int scannerTypeIdx = pFeatClassDef.FindField("ScannerType");
                            int serialIdx = pFeatClassDef.FindField("SerialNum");
                            int prrIdx = pFeatClassDef.FindField("PRR");
                            int trajStartIdx = pFeatClassDef.FindField("TrajStart");
                            int trajStopIdx = pFeatClassDef.FindField("TrajStop");
                            int aveAltIdx = pFeatClassDef.FindField("AverageAlt");
                            int startAltIdx = pFeatClassDef.FindField("StartAlt");
                            int stopAltIdx = pFeatClassDef.FindField("StopAlt");
                            int scanDurIdx = pFeatClassDef.FindField("ScanDuration");
                            int scanDurMinIdx = pFeatClassDef.FindField("ScanDurationMins");
                            int speedIdx = pFeatClassDef.FindField("AvgSpeed");
                            int distIdx = pFeatClassDef.FindField("ScanCaptureDistance");
                            int tiePointsIdx = pFeatClassDef.FindField("TiePoints");
                            int waveIdx = pFeatClassDef.FindField("HasWaveforms");
                            int noiseRemIdx = pFeatClassDef.FindField("NoiseRemoval");
                            int colorIdx = pFeatClassDef.FindField("Colorized");
                            int classIdx = pFeatClassDef.FindField("Classification");
                            int classCodesIdx = pFeatClassDef.FindField("ClassificationCodes");
                            int creationIdx = pFeatClassDef.FindField("DateCreated");
                            int modifiedIdx = pFeatClassDef.FindField("DateModified");

                            // Used only for debug logging. The count is logged before it is
                            // incremented, so the first record is reported as 0 of N, and skipped
                            // records are counted too.
                            int count = 0;

                            #region Create polylines/rowbuffer for each scanrecord in database

                            foreach (KeyValuePair<string, rppScanRecord> kvp in p_dctRppScanRecords)
                            {
                                log.Debug($"NUMBER COUNT IN rpp scan records: {count} of {p_dctRppScanRecords.Count()}" +
                                        $" which is rdbx: {kvp.Value.RDBName} at pof file: {kvp.Key}");

                                count++;
                                // The dictionary key is the path of the trajectory file that
                                // CreateTrajectoryPolyline reads.
                                bool fileExists = System.IO.File.Exists(kvp.Key);

                                // A missing trajectory file skips only this record, which gets no
                                // row and no buffer; the remaining records are still processed.
                                if(fileExists == false )
                                {
                                    log.Error("TEMP FILE IS EMPTY!");
                                    continue;
                                }
                                rppScanRecord thisRecord = kvp.Value;
                                // The buffer half-width comes from the record's scanner
                                // description, looked up by ScannerReference, together with the
                                // value of CalcAverageAlt. The same dist is used on both sides.
                                double dist = UtilitiesLibrary.CalculateBufferDist(sensorDescriptions[thisRecord.ScannerReference], UtilitiesLibrary.CalcAverageAlt());
                                // The polyline is built from the file's contents, with p_cp passed
                                // along.
                                Polyline polyline = CreateTrajectoryPolyline(kvp.Key, p_cp);

                                #region Buffers


                                // A round-capped side buffer on each side, united, gives a polygon
                                // that reaches dist on both sides of the line. If any step throws,
                                // continue skips the record, so it gets neither a buffer nor a
                                // row.
                                try
                                {
                                    log.Debug($"dist: {dist}");
                                    //left buffer
                                    Geometry leftBuffer = GeometryEngine.Instance.SideBuffer(polyline, dist, LeftOrRightSide.LeftSide, LineCapType.Round);
                                    //right buffer
                                    Geometry rightBuffer = GeometryEngine.Instance.SideBuffer(polyline, dist, LeftOrRightSide.RightSide, LineCapType.Round);

                                    Polygon polygonRaw = (Polygon)GeometryEngine.Instance.Union(leftBuffer, rightBuffer);
                                    // The buffer is stored before the row is written, so a record
                                    // whose row fails below still contributes to the returned
                                    // union.
                                    listTrajectoryBuffers.Add(polygonRaw);

                                }
                                catch (Exception ex)
                                {
                                    log.Warn("Geometry exception caught: " + ex.ToString() + " For Record: " + kvp.Value.RecordName + " rdb name: " + kvp.Value.RDBName);
                                    log.Error("DEFAULT DECIMAL POINT could be responsible for this! Ensure it is set to '.' and not ',' in the computer settings");
                                    continue;
                                }

                                #endregion //Buffers

                                #region row buffer
                                try
                                {
                                    // A null polyline yields no row. Buffering has already been
                                    // attempted on it in the block above.
                                    if (polyline != null)
                                    {
                                        //Gather some quick calcs for the row buffer creation
                                        double durationHrs = Math.Round(UtilitiesLibrary.DurationHrs(thisRecord), 5);
                                        double durationMins = Math.Round(UtilitiesLibrary.DurationMins(thisRecord), 5);

                                        using (RowBuffer rowBufferTraj = pFeatureClass.CreateRowBuffer())
                                        {
                                            // Unlike the extent and location rows, the project
                                            // name is looked up by the record's ProjectReference
                                            // index rather than index 0.
                                            rowBufferTraj[projNameIdx] = MainModule.ListOfProjectInfo[thisRecord.ProjectReference].ProjectName;
                                            rowBufferTraj[projIdIdx] = "{" + p_projectId.ToString().ToUpper() + "}";
                                            rowBufferTraj[recordIdx] = thisRecord.RecordName;
                                            rowBufferTraj[rdbNameIdx] = thisRecord.RDBName;
                                            // ScannerReference indexes sensorDescriptions here as
                                            // it did for the buffer distance, so it must be a
                                            // valid index into that collection.
                                            rowBufferTraj[scannerTypeIdx] = sensorDescriptions[thisRecord.ScannerReference].ScannerType;
                                            rowBufferTraj[serialIdx] = sensorDescriptions[thisRecord.ScannerReference].ScannerSerialNumber;
                                            rowBufferTraj[prrIdx] = thisRecord.PRR;
                                            rowBufferTraj[trajStartIdx] = thisRecord.TrajStartTime;
                                            rowBufferTraj[trajStopIdx] = thisRecord.TrajStopTime;
                                            // The altitudes and the capture distance are rounded
                                            // to two decimals before storing.
                                            rowBufferTraj[aveAltIdx] = Math.Round(thisRecord.AltAve, 2);
                                            rowBufferTraj[startAltIdx] = Math.Round(thisRecord.AltStart, 2);
                                            rowBufferTraj[stopAltIdx] = Math.Round(thisRecord.AltStop, 2);
                                            rowBufferTraj[scanDurIdx] = thisRecord.ScanDuration;
                                            rowBufferTraj[scanDurMinIdx] = durationMins;
                                            rowBufferTraj[speedIdx] = UtilitiesLibrary.AveSpeed(durationHrs, thisRecord.ScanLength);
                                            rowBufferTraj[distIdx] = Math.Round(thisRecord.ScanLength, 2);
                                            rowBufferTraj[tiePointsIdx] = thisRecord.NumTiePoints;
                                            // The boolean flags are stored as the text values
                                            // "yes" and "no".
                                            rowBufferTraj[waveIdx] = (thisRecord.HasWaveform) ? "yes" : "no";
                                            rowBufferTraj[noiseRemIdx] = (thisRecord.NoiseRemoval) ? "yes" : "no"; 
                                            rowBufferTraj[colorIdx] = (thisRecord.IsColorized) ? "yes" : "no"; 
                                            rowBufferTraj[classIdx] = (thisRecord.Classified) ? "yes" : "no"; 
                                            rowBufferTraj[classCodesIdx] = thisRecord.ClassCodes;
                                            rowBufferTraj[creationIdx] = thisRecord.RDBCreated;
                                            rowBufferTraj[modifiedIdx] = thisRecord.RDBModified;
                                            rowBufferTraj[pFeatClassDef.GetShapeField()] = polyline;

                                            using (Feature featureTraj = pFeatureClass.CreateRow(rowBufferTraj))
                                            {
                                                //To Indicate that the attribute table has to be updated
                                                context.Invalidate(featureTraj);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure while filling one row is logged, and the loop goes
                                    // on with the next record.
                                    log.Error("Issue while populating the trajectory fields: " + ex);
                                }
                            }
                            #endregion //row buffer
                            #endregion //Create polylines/rowbuffer for each scanrecord in database
                            #endregion //Create a row buffer and a new feature using the row buffer and a geometry

                        }, pFeatureClass);

                        #region Execute the operation and run union on buffers

                        try
                        {
                            // This is where the callback actually runs, looping over all the
                            // records and creating their rows.
                            bSuccess = createOperationTraj.Execute();

                            if (!bSuccess)
                            {
                                message = createOperationTraj.ErrorMessage;
                                log.Error("an error was caught while populating to Trajectory FC edit operation: " + message);
                            }
                            else
                            {
                                Project.Current.SaveEditsAsync();
                            }

                        }
                        catch (GeodatabaseException gdbEx)
                        {
                            // A GeodatabaseException leaves bSuccess false and is recorded for the
                            // batch. Execution still falls through to the union below.
                            message = gdbEx.Message;
                            MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Error with building trajectories.", gdbEx.Message, "detail");
                        }

                        //Initiate union of all buffer geoms
                        log.Debug("Run UNION on buffers...");
                        // The union runs whatever the Execute result, over whichever buffers the
                        // callback added. Its result is cast to Polygon and becomes the method's
                        // return value.
                        pgUnion = (Polygon)GeometryEngine.Instance.Union(listTrajectoryBuffers);

                        #endregion //Execute and union
                    }

                    #endregion //Populate Trajectory 

                }, p_cp, TaskCreationOptions.None);

                //Reset message after it is done
                p_cp.Message = "";
                log.Info("_Create Trajectory Features Async Done_");
            }
            catch (Exception ex)
            {
                // Any exception from the queued work, apart from the handled GeodatabaseException,
                // lands here. It is logged, added to the batch error list, and pgUnion is
                // returned, which is still null if the union had not been assigned.
                log.Error("Error caught on Build trajectory Async... " + ex.ToString());
                MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, "Error with building trajectories.", ex.ToString(), "detail");
                return pgUnion;
            }

            log.Info("_Build Trajectory Features Async_done");
            // On the normal path this returns the unioned buffer polygon.
            return pgUnion;
            
        }
    }
}
