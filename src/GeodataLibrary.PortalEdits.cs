/*
 * Builds applyEdits-style JSON payloads for a feature service from the local project geodatabase,
 * and registers a geodatabase path as an item of the current ArcGIS Pro project.
 * CreatePublishEditsObjectAsync reads the requested project rows and their related extent,
 * location, overview and trajectory features on the QueuedTask, and fills one "adds" array per
 * layer from JSON templates stored beside the assembly. CreateSyncEditsObjectAsync compares the
 * local and portal project lists. It calls the publish builder once for new projects and once for
 * changed ones, then merges updates and deletes into the same five layer entries by their
 * position. CheckDBPathAndAddAsync checks a path, adds it to the project, and returns the path or
 * null.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace RiMAP
{
    internal partial class GeodataLibrary
    {
        // ---------------------------------------------------------------------------------------------------------------------------------------------------------
        internal static async Task<string> CreatePublishEditsObjectAsync(ObservableCollection<WelnenexProject> localProjects, Dictionary<Guid, short> dctDashboardProjects, Dictionary<Guid, short> dctSearcherProjects, CancelableProgressor cp)
        {
            ILog log = MainModule.Log;
            log.Debug("...Create Publish Edits Object Async...");
            // The dataset handles are declared outside the try so the finally can dispose them.
            // They are only assigned inside the QueuedTask lambda, so any that were never opened
            // stay null.
            Table tbProject = null;
            RelationshipClass rcProjectExtent = null;
            RelationshipClass rcProjectOverview = null;
            RelationshipClass rcProjectLocation = null;
            RelationshipClass rcProjectTrajectory = null;
            TableDefinition tbProjectDef = null;
            string projectFeatureDefPath, extentFeatureDefPath, locationFeatureDefPath, overviewFeatureDefPath, trajectoryFeatureDefPath;
            string str = String.Empty;

            try
            {
                // With an empty localProjects this list stays empty and the cursor loop skips
                // every row, so the result still holds all five layer entries, each with an empty
                // adds array, e.g. [{"id":n,"adds":[]},…].
                List<long> addOIDs = new List<long>();
                foreach (WelnenexProject item in localProjects)
                {
                    addOIDs.Add(item.ObjectId);
                    log.Debug($"   ___object Id {item.Id} from project {item.ProjectId} was put on the 'add' list...");
                }

                // Paths of the JSON definitions
                string jsonDirStr = Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().Location).AbsolutePath);
                // Uri.AbsolutePath percent-encodes characters such as spaces, e.g.
                // "Program%20Files". Unescaping turns this back into "Program Files"; without it,
                // the template paths built below would not match the folder on disk.
                jsonDirStr = Uri.UnescapeDataString(jsonDirStr);
                // Template paths are only built here. Each template file is read again for every
                // feature built in the cursor loop.
                projectFeatureDefPath = Path.Combine(jsonDirStr, @"Templates\FeatureService\fl_project_definition.json");
                extentFeatureDefPath = Path.Combine(jsonDirStr, @"Templates\FeatureService\fl_extent_definition.json");
                locationFeatureDefPath = Path.Combine(jsonDirStr, @"Templates\FeatureService\fl_location_definition.json");
                overviewFeatureDefPath = Path.Combine(jsonDirStr, @"Templates\FeatureService\fl_overview_definition.json");
                trajectoryFeatureDefPath = Path.Combine(jsonDirStr, @"Templates\FeatureService\fl_trajectory_definition.json");

                // Define the edits object...
                JArray edits = new JArray();
                // Geodatabase, table and relationship class access all happen inside this
                // QueuedTask.Run. The cp progressor is passed to the run as well.
                await QueuedTask.Run(() =>
                {
                    int extentLayerID, trajectoryLayerID, overviewLayerID, locationLayerID, projectLayerID;
                    // Each entry's "id" is the layer ID that UtilitiesLibrary.getFSlayerID returns
                    // for the configured dataset name.
                    extentLayerID = UtilitiesLibrary.getFSlayerID(Properties.Settings.Default.RiMAP_FeatureClass_Name_Extent, "match");
                    trajectoryLayerID = UtilitiesLibrary.getFSlayerID(Properties.Settings.Default.RiMAP_FeatureClass_Name_Trajectory, "match");
                    overviewLayerID = UtilitiesLibrary.getFSlayerID(Properties.Settings.Default.RiMAP_FeatureClass_Name_Overview, "match");
                    locationLayerID = UtilitiesLibrary.getFSlayerID(Properties.Settings.Default.RiMAP_FeatureClass_Name_Location, "match");
                    projectLayerID = UtilitiesLibrary.getFSlayerID(Properties.Settings.Default.RiMAP_Table_Name_Project, "match");

                    // Project...
                    JObject project = new JObject();
                    project.Add(new JProperty("id", projectLayerID));
                    // Entries are appended to edits in a fixed order: project, location,
                    // trajectory, extent, overview. CreateSyncEditsObjectAsync reads them back by
                    // index and pairs them with its own update and delete lists, so the two orders
                    // must stay the same.
                    edits.Add(project);

                    JArray addsProject = new JArray();
                    // The adds array is attached to its entry while still empty. Rows appended to
                    // addsProject inside the cursor loop end up in this entry, so the payload can
                    // be serialized without a second pass.
                    project.Add(new JProperty("adds", addsProject));

                    // Location...
                    JObject location = new JObject();
                    location.Add(new JProperty("id", locationLayerID));
                    edits.Add(location);

                    JArray addsLocation = new JArray();
                    location.Add(new JProperty("adds", addsLocation));

                    // Trajectory...
                    JObject traj = new JObject();
                    traj.Add(new JProperty("id", trajectoryLayerID));
                    edits.Add(traj);

                    JArray addsTraj = new JArray();
                    traj.Add(new JProperty("adds", addsTraj));

                    // Extent...
                    JObject extent = new JObject();
                    extent.Add(new JProperty("id", extentLayerID));
                    edits.Add(extent);

                    JArray addsExtent = new JArray();
                    extent.Add(new JProperty("adds", addsExtent));

                    // Overview...
                    JObject overview = new JObject();
                    overview.Add(new JProperty("id", overviewLayerID));
                    edits.Add(overview);

                    JArray addsOverview = new JArray();
                    overview.Add(new JProperty("adds", addsOverview));

                    // Open the DB...

                    // Is the DB an .sde file?
                    string sdeTest = MainModule.GeodatabasePath;
                    // The suffix test compares the last four characters exactly and is
                    // case-sensitive, so "RiMAP.SDE" takes the file geodatabase branch. A path
                    // shorter than four characters gives a negative start index, and Substring
                    // throws.
                    int strlen = sdeTest.Length;
                    int startIndex = strlen - 4;
                    Geodatabase gdb;
                    if (sdeTest.Substring(startIndex, strlen - startIndex) == ".sde")
                    {
                        // Both connection types are built from an absolute Uri. A relative
                        // GeodatabasePath makes the Uri constructor throw, and the outer catch
                        // reports that as a failed publish.
                        gdb = new Geodatabase(new DatabaseConnectionFile(new Uri(MainModule.GeodatabasePath, UriKind.Absolute)));
                    }
                    else
                    {
                        gdb = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(MainModule.GeodatabasePath, UriKind.Absolute)));
                    }

                    // First get all table definitions...
                    using (gdb)
                    {
                        // Get all tables and relationship classes from the DB...
                        tbProject = gdb.OpenDataset<Table>(Properties.Settings.Default.RiMAP_Table_Name_Project);
                        // The table definition is used to turn field names into field indexes for
                        // every row read below. FindField does the lookup by name, so a renamed
                        // field breaks the read of every project.
                        tbProjectDef = tbProject.GetDefinition();
                        rcProjectExtent = gdb.OpenDataset<RelationshipClass>(Properties.Settings.Default.RiMAP_RelationshipClass_Name_ProjectExtent);
                        rcProjectOverview = gdb.OpenDataset<RelationshipClass>(Properties.Settings.Default.RiMAP_RelationshipClass_Name_ProjectOverview);
                        rcProjectTrajectory = gdb.OpenDataset<RelationshipClass>(Properties.Settings.Default.RiMAP_RelationshipClass_Name_ProjectTrajectory);
                        rcProjectLocation = gdb.OpenDataset<RelationshipClass>(Properties.Settings.Default.RiMAP_RelationshipClass_Name_ProjectLocation);

                        // Define projects...
                        using (RowCursor rc = tbProject.Search())
                        {
                            // The search has no filter and scans the whole table. The check
                            // against addOIDs does the selection, with a linear Contains on each
                            // row.
                            while (rc.MoveNext())
                            {
                                using (Row row = rc.Current)
                                {
                                    long oid = row.GetObjectID();
                                    // Only rows whose ObjectID came from localProjects are read,
                                    // converted and added to the adds arrays.
                                    if (!addOIDs.Contains(oid)) continue;
                                    Guid gid = row.GetGlobalID();
                                    string projectname = row[tbProjectDef.FindField("ProjectName")].ToString();
                                    string projectType = row[tbProjectDef.FindField("ProjectType")].ToString();
                                    // Visibility defaults to 1 when the project's GlobalID is not
                                    // a key of the dictionary; otherwise the stored short is used
                                    // unchanged.
                                    short projectIndash = 1;
                                    if (dctDashboardProjects.ContainsKey(gid))
                                    {
                                        projectIndash = dctDashboardProjects[gid];
                                    }

                                    short projectInsearcher = 1;
                                    if (dctSearcherProjects.ContainsKey(gid))
                                    {
                                        projectInsearcher = dctSearcherProjects[gid];
                                    }

                                    // Transform dates to epoch format
                                    DateTime origin = new DateTime(1970, 1, 1);
                                    // The (DateTime) cast unboxes the field value. A null
                                    // ProjectDate or RppLastModifiedDate therefore throws, and the
                                    // whole build fails through the outer catch.
                                    DateTime date1 = (DateTime)row[tbProjectDef.FindField("ProjectDate")];
                                    double projectDate = date1.Subtract(origin).TotalMilliseconds;

                                    DateTime date2 = (DateTime)row[tbProjectDef.FindField("RppLastModifiedDate")];
                                    double projectRppLastModifiedDate = date2.Subtract(origin).TotalMilliseconds;

                                    // Define the project feature
                                    JObject projectdef = JObject.Parse(File.ReadAllText(projectFeatureDefPath));
                                    JToken attr = projectdef.SelectToken("attributes");
                                    // GlobalIDs are written braced and upper-case. For example,
                                    // 1a2b…ef becomes "{1A2B…EF}", the same form used for
                                    // projectid on the related features and for the sync deletes.
                                    attr["globalid"] = "{" + gid.ToString().ToUpper() + "}";
                                    attr["projectname"] = projectname;
                                    attr["projectpath"] = row[tbProjectDef.FindField("ProjectPath")].ToString();
                                    attr["projecttype"] = row[tbProjectDef.FindField("ProjectType")].ToString();
                                    attr["projectdate"] = projectDate;
                                    // The (double) and (int) casts unbox the value, so the stored
                                    // field type must match exactly. A float or short column would
                                    // throw InvalidCastException.
                                    attr["numberofsensors"] = (double)row[tbProjectDef.FindField("NumberOfSensors")];
                                    attr["sensortype"] = row[tbProjectDef.FindField("SensorType")].ToString();
                                    attr["imutype"] = row[tbProjectDef.FindField("IMUType")].ToString();
                                    attr["numberofrecords"] = (int)row[tbProjectDef.FindField("NumberOfRecords")];
                                    attr["numprocessedscandata"] = (double)row[tbProjectDef.FindField("NumProcessedScanData")];
                                    attr["numrawscandata"] = (double)row[tbProjectDef.FindField("NumRawScanData")];
                                    attr["numcontrolobjects"] = (double)row[tbProjectDef.FindField("NumControlObjects")];
                                    attr["numtieobjects"] = (double)row[tbProjectDef.FindField("NumTieObjects")];
                                    attr["analyzedwaveforms"] = row[tbProjectDef.FindField("AnalyzedWaveforms")].ToString();
                                    attr["hascameradata"] = row[tbProjectDef.FindField("HasCameraData")].ToString();
                                    attr["numimagefiles"] = (double)row[tbProjectDef.FindField("NumImageFiles")];
                                    attr["numrawimagefiles"] = (double)row[tbProjectDef.FindField("NumRawImageFiles")];
                                    attr["capturedistance"] = (double)row[tbProjectDef.FindField("CaptureDistance")];
                                    attr["scanondistance"] = (double)row[tbProjectDef.FindField("ScanOnDistance")];
                                    attr["avgcapturespeed"] = (double)row[tbProjectDef.FindField("AvgCaptureSpeed")];
                                    attr["totalcapturetime"] = row[tbProjectDef.FindField("TotalCaptureTime")].ToString();
                                    attr["totalscannerontime"] = row[tbProjectDef.FindField("TotalScannerOnTime")].ToString();
                                    attr["acquiratio"] = (double)row[tbProjectDef.FindField("AcquiRatio")];
                                    attr["rpplastmodifieddate"] = projectRppLastModifiedDate;
                                    attr["comments"] = row[tbProjectDef.FindField("Comments")].ToString();
                                    // The same two visibility flags are written on the project and
                                    // on each of its extent, location, overview and trajectory
                                    // features.
                                    attr["visibleindashboard"] = projectIndash;
                                    attr["visibleinsearcher"] = projectInsearcher;

                                    // Find all related business data & add to template
                                    QueryFilter qf = new QueryFilter
                                    {
                                        WhereClause = "ProjectName = '" + projectname.Replace("'", "''") + "'"
                                    };
                                    // The where clause doubles single quotes, e.g. Bob's Run
                                    // becomes 'Bob''s Run'. The selection holds the ObjectIDs of
                                    // every project row with that name, and related rows are
                                    // fetched for all of them.
                                    Selection selResult = tbProject.Select(qf, SelectionType.ObjectID, SelectionOption.Normal);

                                    // Extents...
                                    Feature extentFeature = (Feature)rcProjectExtent.GetRowsRelatedToOriginRows(selResult.GetObjectIDs())[0];
                                    // Only the first related extent is used, through [0]. A
                                    // project with no related extent throws at that index, which
                                    // aborts the whole payload.
                                    JObject featureExtent = JObject.Parse(File.ReadAllText(extentFeatureDefPath));
                                    JToken extentAttr = featureExtent.SelectToken("attributes");
                                    extentAttr["visibleindashboard"] = projectIndash;
                                    extentAttr["visibleinsearcher"] = projectInsearcher;
                                    extentAttr["globalid"] = "{" + extentFeature.GetGlobalID().ToString().ToUpper() + "}";
                                    extentAttr["projectid"] = "{" + gid.ToString().ToUpper() + "}";
                                    extentAttr["projectname"] = projectname;
                                    // The shape is serialized to Esri JSON by ToJson, then parsed
                                    // and placed under "geometry", next to the template's
                                    // "attributes".
                                    JObject eG = JObject.Parse(extentFeature.GetShape().ToJson());
                                    featureExtent.Add("geometry", JObject.FromObject(eG));

                                    // Locations...
                                    Feature locationFeature = (Feature)rcProjectLocation.GetRowsRelatedToOriginRows(selResult.GetObjectIDs())[0];
                                    JObject locationFeatureDef = JObject.Parse(File.ReadAllText(locationFeatureDefPath));
                                    JToken locationAttr = locationFeatureDef.SelectToken("attributes");
                                    locationAttr["visibleindashboard"] = projectIndash;
                                    locationAttr["visibleinsearcher"] = projectInsearcher;
                                    locationAttr["globalid"] = "{" + locationFeature.GetGlobalID().ToString().ToUpper() + "}";
                                    locationAttr["projectid"] = "{" + gid.ToString().ToUpper() + "}";
                                    locationAttr["projectname"] = projectname;
                                    JObject lP = JObject.Parse(locationFeature.GetShape().ToJson());
                                    locationFeatureDef.Add("geometry", JObject.FromObject(lP));

                                    // Overviews...
                                    Feature overviewFeature = (Feature)rcProjectOverview.GetRowsRelatedToOriginRows(selResult.GetObjectIDs())[0];
                                    // Location and overview follow the same steps as the extent:
                                    // the first related row via [0], a fresh template, shared
                                    // visibility flags and project IDs.
                                    JObject overviewFeatureDef = JObject.Parse(File.ReadAllText(overviewFeatureDefPath));
                                    JToken overviewAttr = overviewFeatureDef.SelectToken("attributes");
                                    overviewAttr["visibleindashboard"] = projectIndash;
                                    overviewAttr["visibleinsearcher"] = projectInsearcher;
                                    overviewAttr["globalid"] = "{" + overviewFeature.GetGlobalID().ToString().ToUpper() + "}";
                                    overviewAttr["projectid"] = "{" + gid.ToString().ToUpper() + "}";
                                    overviewAttr["projectname"] = projectname;
                                    // Only the overview feature also carries the project type.
                                    overviewAttr["projecttype"] = projectType;
                                    // The overview shape is generalized before it is sent. Its
                                    // maximum deviation is the shape's own XY tolerance, with both
                                    // option flags false.
                                    JObject oP = JObject.Parse(GeometryEngine.Instance.Generalize(overviewFeature.GetShape(), overviewFeature.GetShape().SpatialReference.XYTolerance, false, false).ToJson());
                                    overviewFeatureDef.Add("geometry", JObject.FromObject(oP));
                                    
                                    // Trajectory...
                                    IReadOnlyList<Row> trajectoryFeatures = rcProjectTrajectory.GetRowsRelatedToOriginRows(selResult.GetObjectIDs());
                                    // Trajectory features are collected here first and only added
                                    // to addsTraj after every related feature has been read.
                                    List<JObject> trajectories = new List<JObject>();
                                    // Each related Row is cast to Feature by the foreach, so a row
                                    // that is not a Feature throws. A project with no trajectories
                                    // adds nothing to this layer.
                                    foreach (Feature trajectoryFeature in trajectoryFeatures)
                                    {
                                        JObject trajectoryFeatureDef = JObject.Parse(File.ReadAllText(trajectoryFeatureDefPath));
                                        JToken trajAttr = trajectoryFeatureDef.SelectToken("attributes");
                                        trajAttr["visibleindashboard"] = projectIndash;
                                        trajAttr["visibleinsearcher"] = projectInsearcher;
                                        trajAttr["globalid"] = "{" + trajectoryFeature.GetGlobalID().ToString().ToUpper() + "}";
                                        trajAttr["projectid"] = "{" + gid.ToString().ToUpper() + "}";
                                        trajAttr["projectname"] = projectname;
                                        // Trajectory fields are read by name through the row
                                        // indexer rather than by an index from a definition.
                                        trajAttr["recordname"] = trajectoryFeature["RecordName"].ToString();
                                        trajAttr["rdbname"] = trajectoryFeature["RDBName"].ToString();
                                        trajAttr["scannertype"] = trajectoryFeature["ScannerType"].ToString();
                                        trajAttr["serialnum"] = trajectoryFeature["SerialNum"].ToString();
                                        trajAttr["prr"] = (double)trajectoryFeature["PRR"];
                                        trajAttr["averagealt"] = (double)trajectoryFeature["AverageAlt"];
                                        trajAttr["startalt"] = (double)trajectoryFeature["StartAlt"];
                                        trajAttr["stopalt"] = (double)trajectoryFeature["StopAlt"];
                                        trajAttr["trajstart"] = trajectoryFeature["TrajStart"].ToString();
                                        trajAttr["trajstop"] = trajectoryFeature["TrajStop"].ToString();
                                        trajAttr["scanduration"] = trajectoryFeature["ScanDuration"].ToString();
                                        trajAttr["scandurationmins"] = (double)trajectoryFeature["ScanDurationMins"];
                                        trajAttr["avgspeed"] = (double)trajectoryFeature["AvgSpeed"];
                                        trajAttr["scancapturedistance"] = (double)trajectoryFeature["ScanCaptureDistance"];
                                        trajAttr["haswaveforms"] = trajectoryFeature["HasWaveforms"].ToString();
                                        trajAttr["tiepoints"] = (int)trajectoryFeature["TiePoints"];
                                        trajAttr["noiseremoval"] = trajectoryFeature["NoiseRemoval"].ToString();
                                        trajAttr["colorized"] = trajectoryFeature["Colorized"].ToString();
                                        trajAttr["classification"] = trajectoryFeature["Classification"].ToString();
                                        // Optional fields are written only when the value is not
                                        // null; otherwise the template's own value for that
                                        // attribute is sent.
                                        if (!(trajectoryFeature["ClassificationCodes"] == null)) { trajAttr["classificationcodes"] = trajectoryFeature["ClassificationCodes"].ToString().Trim(); }
                                        if (!(trajectoryFeature["DateCreated"] == null)) { trajAttr["datecreated"] = trajectoryFeature["DateCreated"].ToString(); }

                                        // Handle fieldnames that are different on sde versus gdb
                                        // For .sde -> DateModified; For .gdb -> datemodified
                                        if (!(trajectoryFeature["datemodified"] == null)) { trajAttr["datemodified"] = trajectoryFeature["DateModified"].ToString(); }

                                        // The trajectory geometry is added without generalizing,
                                        // unlike the overview.
                                        JObject traj_geom = JObject.Parse(trajectoryFeature.GetShape().ToJson());
                                        trajectoryFeatureDef.Add("geometry", JObject.FromObject(traj_geom));
                                        trajectories.Add(trajectoryFeatureDef);
                                    }

                                    // A project's extent, trajectories, overview and location go
                                    // in together or not at all.
                                    addsExtent.Add(featureExtent);
                                    foreach (JObject feat in trajectories)
                                    {
                                        addsTraj.Add(feat);
                                    }
                                    addsOverview.Add(overviewFeatureDef);
                                    // The project itself is appended after its related features,
                                    // in the same iteration, so every add on a related layer has
                                    // its project in the same payload.
                                    addsProject.Add(projectdef);
                                    addsLocation.Add(locationFeatureDef);
                                }
                            }
                            // The return ends the lambda once the cursor is exhausted. The using
                            // blocks then dispose the cursor and the geodatabase.
                            return;
                        }
                    }
                }, cp);

                // Serialization runs after the task has finished, so it sees every feature
                // appended inside the cursor loop.
                str = JsonConvert.SerializeObject(edits);
            }
            catch (Exception ex)
            {
                // The original exception is only logged. The new exception has a fixed message and
                // no inner exception, so callers cannot tell what failed.
                log.Error("Error was caught on GeodataLibrary.CreatePublishEditsObjectAsync(): " + ex.ToString());
                throw new Exception("Something went wrong while publishing the feature service.");
            }
            finally
            {
                // These disposals run after the geodatabase's using block has already closed. The
                // null-conditional calls cover a failure that happened before a dataset was
                // opened.
                tbProject?.Dispose();
                rcProjectExtent?.Dispose();
                rcProjectOverview?.Dispose();
                rcProjectLocation?.Dispose();
                rcProjectTrajectory?.Dispose();
            }
            return str;
        }

        // ---------------------------------------------------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Builds the applyEdits-style JSON array for a sync, with the same five layer entries as
        /// CreatePublishEditsObjectAsync (project, location, trajectory, extent, overview), each
        /// holding adds, updates and deletes. Projects are matched by GlobalID, because the edits
        /// are applied with useGlobalIds. With nothing to sync, the entries hold empty lists.
        /// </summary>
        internal static async Task<string> CreateSyncEditsObjectAsync(ObservableCollection<WelnenexProject> localProjects, ObservableCollection<WelnenexProject> portalProjects, Dictionary<Guid, short> dctDashboardProjects, Dictionary<Guid, short> dctSearcherProjects, CancelableProgressor cp)
        {
            ILog log = MainModule.Log;
            log.Debug("...Create Sync Edits Object Async...");
            string str = String.Empty;

            try
            {
                // Three outcomes per project: add when it exists only locally, update when both
                // sides differ, delete when it exists only in the portal.
                ObservableCollection<WelnenexProject> addProjects = new ObservableCollection<WelnenexProject>();
                ObservableCollection<WelnenexProject> updateProjects = new ObservableCollection<WelnenexProject>();
                List<string> deleteGlobalIds = new List<string>();

                foreach (WelnenexProject item in localProjects)
                {
                    // A re-import gives the project a new GlobalID, so a portal project of the
                    // same name with another GlobalID is deleted below and the local one added.
                    WelnenexProject portalItem = portalProjects.LastOrDefault(p => p.ProjectId == item.ProjectId);
                    if (portalItem == null)
                    {
                        addProjects.Add(item);
                        log.Debug($"   ___project {item.ProjectName} ({item.ProjectId}) is not in the portal and was put on the 'add' list...");
                        continue;
                    }

                    // Same defaults as the publish edits: 1 when the GlobalID is not a key.
                    short projectIndash = dctDashboardProjects.ContainsKey(item.ProjectId) ? dctDashboardProjects[item.ProjectId] : (short)1;
                    short projectInsearcher = dctSearcherProjects.ContainsKey(item.ProjectId) ? dctSearcherProjects[item.ProjectId] : (short)1;

                    // The local copy changed when its rpp last modified date or its trajectory
                    // count differs from the portal's, the checks the DM table makes. A changed
                    // dashboard or searcher choice is sent as an update as well.
                    if (item.RppLastModifiedDateTime != portalItem.RppLastModifiedDateTime
                        || item.TrajectoryCount != portalItem.TrajectoryCount
                        || projectIndash != portalItem.AvInProjectsDash
                        || projectInsearcher != portalItem.AvInSearcher)
                    {
                        // For example, equal modified dates but 3 local trajectories against 2 in
                        // the portal puts the project on the update list; unchanged projects are
                        // left out entirely.
                        updateProjects.Add(item);
                        log.Debug($"   ___project {item.ProjectName} ({item.ProjectId}) changed and was put on the 'update' list...");
                    }
                }

                foreach (WelnenexProject item in portalProjects)
                {
                    // A portal project with no local project of the same ProjectId is deleted.
                    if (!localProjects.Any(p => p.ProjectId == item.ProjectId))
                    {
                        // Same braced, upper-case form as the globalid attribute of the adds.
                        deleteGlobalIds.Add("{" + item.ProjectId.ToString().ToUpper() + "}");
                        log.Debug($"   ___project {item.ProjectName} ({item.ProjectId}) is no longer local and was put on the 'delete' list...");
                    }
                }

                // The trajectory, overview, extent and location rows of the removed projects, as the
                // feature service holds them, put in the order of the layer entries below.
                var relatedIds = (trajList: new List<Guid>(), overList: new List<Guid>(), exteList: new List<Guid>(), locaList: new List<Guid>());
                if (deleteGlobalIds.Count > 0)
                {
                    // Guid.Parse accepts the braced form stored in deleteGlobalIds, so the strings
                    // convert back into Guids for the portal lookup.
                    relatedIds = await PortalLibrary.GetDeleteIDs(deleteGlobalIds.Select(Guid.Parse).ToList(), cp);
                }
                // Index 0 holds an empty list because the project entry's deletes come from
                // deleteGlobalIds. Indexes 1–4 map locations, trajectories, extents and overviews
                // to entries 1–4.
                List<Guid>[] relatedDeletes = { new List<Guid>(), relatedIds.locaList, relatedIds.trajList, relatedIds.exteList, relatedIds.overList };

                // The publish edits give the layer entries with the adds, read from the local
                // geodatabase on the QueuedTask. Updates carry the same features, so the adds
                // built for the changed projects become the updates.
                JArray edits = JArray.Parse(await CreatePublishEditsObjectAsync(addProjects, dctDashboardProjects, dctSearcherProjects, cp));
                JArray updateEdits = null;
                if (updateProjects.Count > 0)
                {
                    // The second payload is built in the same layer order, so updateEdits[i] and
                    // edits[i] refer to the same layer.
                    updateEdits = JArray.Parse(await CreatePublishEditsObjectAsync(updateProjects, dctDashboardProjects, dctSearcherProjects, cp));
                }

                // The loop runs once per layer entry of the publish payload, five in the order
                // project, location, trajectory, extent, overview.
                for (int i = 0; i < edits.Count; i++)
                {
                    JObject layer = (JObject)edits[i];
                    JArray updates = new JArray();
                    if (updateEdits != null)
                    {
                        // The adds built for the changed projects are moved under "updates" of the
                        // matching entry, with their globalid attributes unchanged.
                        foreach (JToken feature in (JArray)updateEdits[i]["adds"])
                        {
                            updates.Add(feature);
                        }
                    }
                    // "updates" is always added, even when empty, so every entry ends up with
                    // adds, updates and deletes.
                    layer.Add(new JProperty("updates", updates));

                    // The project entry comes first and lists the project GlobalIDs; each related
                    // layer lists its rows of those projects, in the same braced, upper-case form.
                    JArray deletes = new JArray();
                    // Only the project entry lists the project GlobalIDs themselves.
                    if (i == 0)
                    {
                        foreach (string globalId in deleteGlobalIds)
                        {
                            deletes.Add(globalId);
                        }
                    }
                    // The related GlobalIDs from the portal lookup are formatted the same way as
                    // the project ones, braced and upper-case.
                    foreach (Guid globalId in relatedDeletes[i])
                    {
                        deletes.Add("{" + globalId.ToString().ToUpper() + "}");
                    }
                    layer.Add(new JProperty("deletes", deletes));
                }

                // The delete count covers projects only, not the related rows removed with them.
                log.Info($"_Create Sync Edits Object Async_ adds: {addProjects.Count}, updates: {updateProjects.Count}, deletes: {deleteGlobalIds.Count}");
                str = JsonConvert.SerializeObject(edits);
            }
            catch (Exception ex)
            {
                // As in the publish builder, the cause is only in the log, and callers get a
                // generic exception without an inner exception.
                log.Error("Error was caught on GeodataLibrary.CreateSyncEditsObjectAsync(): " + ex.ToString());
                throw new Exception("Something went wrong while synchronizing the feature service.");
            }
            return str;
        }

        // ---------------------------------------------------------------------------------------------------------------------------------------------------------
        internal static async Task<string> CheckDBPathAndAddAsync(string dbPath, string gdbType, CancelableProgressor p_cp)
        {
            ILog log = MainModule.Log;

            log.Info(".Check Database Path Async. " + dbPath);
            try
            {
                // Only the exact string "sde" takes this branch. Any other gdbType, including
                // null, goes through the file geodatabase existence check.
                if (gdbType == "sde")
                {
                    // IfGDBExistsAsync is awaited before the item is added. If it throws, the
                    // general catch returns null and nothing is added to the project.
                    await IfGDBExistsAsync(dbPath, gdbType, p_cp);

                    await QueuedTask.Run(() =>
                    {
                        // Item creation and adding it to Project.Current run on the QueuedTask.
                        IProjectItem newitem = ItemFactory.Instance.Create(dbPath, ItemFactory.ItemType.PathItem);
                        Project.Current.AddItem(newitem);
                        log.Info("RiMAP.gdb added to: " + dbPath.ToString());
                    });
                    // On success the same path that was passed in is returned, so the caller can
                    // test the result against null.
                    return dbPath;
                }
                else
                {
                    var gdbExistsTask = GDBExistsAsync(dbPath);
                    await gdbExistsTask;

                    // Reading Result after the await does not block, because the task has already
                    // completed.
                    if (gdbExistsTask.Result)
                    {
                        await IfGDBExistsAsync(dbPath, gdbType, p_cp);

                        await QueuedTask.Run(() =>
                        {
                            IProjectItem newitem = ItemFactory.Instance.Create(dbPath, ItemFactory.ItemType.PathItem);
                            Project.Current.AddItem(newitem);
                            log.Info("RiMAP.gdb added to: " + dbPath.ToString());
                        });
                        return dbPath;
                    }
                    else
                    {
                        // A missing file geodatabase is logged and signalled by null, without
                        // calling IfGDBExistsAsync.
                        log.Error("_Check DB Path_ failed as does not exist.");
                        return null;
                    }
                }
            }
            catch (NotImplementedException ex)
            {
                // NotImplementedException is caught before the general catch so it can be logged
                // with the relationship class hint; it still returns null.
                log.Error("CheckDBPathAndAddAsync :" + ex);
                log.Error("The Database is not set up correctly. Make sure that relationship classes are allowed in this database.");
                return null;
            }
            catch (Exception ex)
            {
                // Any other failure is logged in full and reported to the caller only as null.
                log.Error("CheckDBPathAndAddAsync Create RiMAP gdb failed: " + ex);
                return null;
            }
        }
    }
}
