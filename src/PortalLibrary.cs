/*
 * Publishes local project data to a selected ArcGIS portal and builds the items that display it: a
 * hosted feature service, two web maps, a status dashboard, a projects dashboard and a searcher
 * web app. The single method runs fixed steps in order, and each step needs ids created by an
 * earlier one. The feature service item id and URL feed the web maps, the web map ids feed the
 * dashboards and the searcher app, and one set of generated layer ids ties them together. Results
 * are kept in static MainModule fields and in the add-in settings. A Tuple<bool, string> reports
 * success and a message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Data;
using System.IO;
using ArcGIS.Desktop.Core;
using log4net;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Editing;
using System.Reflection;
using ArcGIS.Core.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ArcGIS.Core.Internal.Geometry;
using RiMAP.Classes;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Core.Events;
using System.Net.Http;

namespace RiMAP
{
    partial class PortalLibrary
    {
        #region Portal Content Publish/Update Methods

        /// <summary>
        /// Returns (true, message) only after all steps finish. Any failed portal call,
        /// cancellation or caught exception returns (false, reason) straight away. Items already
        /// created on the portal are left in place, and none of these early returns reach the zip
        /// removal in step 14. DMProjectStatusViewOC feeds only the projects dashboard. The two
        /// Guid dictionaries feed the apply-edits payload and the extent calculation. folderId is
        /// the portal folder that every new item goes into. On the full success path the progressor
        /// is advanced thirteen times, and steps 11 to 15 do not advance it.
        /// </summary>
        internal static async Task<Tuple<bool, string>> PublishContentAsync(
                                            ObservableCollection<ProjectStatusVisDM> DMProjectStatusViewOC,
                                            Dictionary<Guid, short> dctProjDashboardProjects,
                                            Dictionary<Guid, short> dctSearcherProjects,
                                            ArcGISPortal portalSelected,
                                            ObservableCollection<WelnenexProject> localProjects,
                                            string folderId,
                                            CancelableProgressor cp,
                                            ILog p_log)
        {
            // This process will take 
            // 1) the Content (Projects) geodatabase 
            // 2) publish it to portal as a Feature Service
            // 3) build a web map to display the projects
            // 4) build a searcher app to search and show some project details
            // 5) build a status dashboard app to display project status visualizations
            // 6) build a project dashboard app manage and view project info

            ILog log = MainModule.Log;

            // These locals are declared before the try and start as null so that the catch and
            // finally blocks can dispose of whatever was opened before a failure; the ?. operator
            // skips any dataset that was never reached.
            log.Info($"..~~PublishContent Async~~.. folder id: {folderId}");
            Geodatabase gdbLocal = null;
            Geodatabase gdbDestination = null;
            Table tbProject = null;
            FeatureClass fcExtent = null;
            FeatureClass fcTrajectory = null;
            FeatureClass fcOverview = null;
			FeatureClass fcLocation = null;
            RelationshipClass rcProjectTrajectory = null;
            RelationshipClass rcProjectOverview = null;
            RelationshipClass rcProjectExtent = null;
			RelationshipClass rcProjectLocation = null;
            string gdbPath = string.Empty;
            // sExportFileName stays empty until the edits JSON has been written to disk, and the
            // finally block deletes a file only when this name is set.
            string sPostResult = string.Empty;
            string sResultsFile = string.Empty;
            string sExportFileName = string.Empty;
            string uploadedZipItemId = string.Empty;
            string user = string.Empty;
            string tokenDest = string.Empty;

            // set the settings to correspond to any restarts and skip process
            RiMAP.Properties.Settings.Default.RiMAP_ProjectsDashboard_Link = "";
            RiMAP.Properties.Settings.Default.RiMAP_FeatureService_Link = "";
            RiMAP.Properties.Settings.Default.RiMAP_FeatureService_Url = "";
            RiMAP.Properties.Settings.Default.RiMAP_FeatureService_Name = "";
            // Only these four settings are cleared here; the searcher app and status dashboard
            // links keep their old values until the finish block overwrites them.
            Properties.Settings.Default.Save();

            // Start stopwatch
            Stopwatch stopWatchPublish = new Stopwatch();
            // Elapsed time is logged only on the success path; early returns and exceptions leave
            // the stopwatch unread.
            stopWatchPublish.Start();

            // Each step that follows depends on values from the steps before it, so they cannot be
            // reordered. For example, the dashboards need the projects web map id, and the extent
            // update needs the searcher app id.
            try
            {
                log.Info("__Set variables (Step 1)__");

                // The sign-on name and token come from the portal object inside QueuedTask.Run.
                // The same token is then passed to every portal request below, and the log records
                // only whether a token came back, not its value.
                await QueuedTask.Run(() =>
                {
                    user = portalSelected.GetSignOnUsername();
                    tokenDest = portalSelected.GetToken();
                    log.Info($"active user: {user}");
                    log.Info($"token: {(string.IsNullOrEmpty(tokenDest) ? "none" : "received")}");

                }, cp, TaskCreationOptions.None).ConfigureAwait(true);

                log.Info($"GDB set to in settings: " + Properties.Settings.Default.RiMAP_SelectedDatabase_Path);

                // The local geodatabase path comes from the saved add-in setting rather than from
                // a parameter, so a database must already be selected before this runs.
                Task<Geodatabase> taskGetLocalGeodatabase = GeodataLibrary.GetGeodatabaseAsync(Properties.Settings.Default.RiMAP_SelectedDatabase_Path, cp, p_log);
                await taskGetLocalGeodatabase;
                gdbLocal = taskGetLocalGeodatabase.Result;

                // Assembly.Location is turned into a Uri so that its AbsolutePath gives a
                // forward-slash path, but that path is percent-escaped. A folder such as "Add Ins"
                // would appear as "Add%20Ins", so UnescapeDataString restores the real characters
                // before the Templates and Resources paths are combined with it.
                string internalPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().Location).AbsolutePath);
                internalPath = Uri.UnescapeDataString(internalPath);
                Envelope envExtentAll = null;
                Envelope envTrajectoryAll = null;
                Envelope envOverviewAll = null;
                Envelope envLocationAll = null;
                // Opening datasets and reading geometry through ArcGIS.Core.Data must happen on
                // the Pro worker thread, so all of step 1 runs inside QueuedTask.Run. The
                // envelopes it fills are captured variables read in later steps.
                await QueuedTask.Run(() =>
                {

                    // Every table, feature class and relationship class name comes from settings.
                    // OpenDataset throws when a name is not found, and that exception reaches the
                    // outer catch, which ends the publish with the exception message.
                    rcProjectTrajectory = gdbLocal.OpenDataset<RelationshipClass>(Properties.Settings.Default.RiMAP_RelationshipClass_Name_ProjectTrajectory);
                    rcProjectOverview = gdbLocal.OpenDataset<RelationshipClass>(Properties.Settings.Default.RiMAP_RelationshipClass_Name_ProjectOverview);
                    rcProjectExtent = gdbLocal.OpenDataset<RelationshipClass>(Properties.Settings.Default.RiMAP_RelationshipClass_Name_ProjectExtent);
                    rcProjectLocation = gdbLocal.OpenDataset<RelationshipClass>(Properties.Settings.Default.RiMAP_RelationshipClass_Name_ProjectLocation);

                    tbProject = gdbLocal.OpenDataset<Table>(Properties.Settings.Default.RiMAP_Table_Name_Project);
                    fcExtent = gdbLocal.OpenDataset<FeatureClass>(Properties.Settings.Default.RiMAP_FeatureClass_Name_Extent);
                    fcTrajectory = gdbLocal.OpenDataset<FeatureClass>(Properties.Settings.Default.RiMAP_FeatureClass_Name_Trajectory);
                    fcOverview = gdbLocal.OpenDataset<FeatureClass>(Properties.Settings.Default.RiMAP_FeatureClass_Name_Overview);
                    fcLocation = gdbLocal.OpenDataset<FeatureClass>(Properties.Settings.Default.RiMAP_FeatureClass_Name_Location);

                    log.Debug($" RiMAP_Table_Name_Project = {Properties.Settings.Default.RiMAP_Table_Name_Project}");
                    log.Debug($" RiMAP_FeatureClass_Name_Trajectory = {Properties.Settings.Default.RiMAP_FeatureClass_Name_Trajectory}");
                    // The definitions are needed for GetShapeField, which gives the name of each
                    // class's shape column so geometry can be read from related rows by field
                    // name.
                    TableDefinition tDefProject = tbProject.GetDefinition();
                    FeatureClassDefinition fcDefExtent = fcExtent.GetDefinition();
                    FeatureClassDefinition fcDefTrajectory = fcTrajectory.GetDefinition();
                    FeatureClassDefinition fcDefOverview = fcOverview.GetDefinition();
                    FeatureClassDefinition fcDefLocation = fcLocation.GetDefinition();
                    log.Debug($" {fcDefTrajectory.DatasetType.ToString()}");

                    Row rowOverview = null;
                    Row rowExtent = null;
                    Row rowLocation = null;

                    // A null filter returns every row of the project table, and passing true asks
                    // for a recycling cursor, so the row object is reused on each MoveNext and
                    // should not be kept beyond one iteration.
                    using (RowCursor cursorProject = tbProject.Search(null, true))
                    {
                        // This is an if, not a loop, so the envelopes below come only from the
                        // first project row the cursor returns and its related features.
                        if (cursorProject.MoveNext())
                        {
                            Envelope envTrajectory = null;
                            Envelope envOverview = null;
                            Envelope envExtent = null;
                            Envelope envLocation = null;
                            // GetRowsRelatedToOriginRows takes a list of origin object ids, so the
                            // single project OID is wrapped in a one-item list.
                            IReadOnlyList<long> IROLproject = new List<long> { cursorProject.Current.GetObjectID() };
                            IReadOnlyList<Row> listTrajectories = rcProjectTrajectory.GetRowsRelatedToOriginRows(IROLproject);

                            // Trajectory extents are merged by union. For example, one line
                            // spanning x 0 to 10 and another spanning x 5 to 20 give a combined
                            // envelope spanning x 0 to 20, and the same applies on the y axis.
                            foreach (Row rowT in listTrajectories)
                            {
                                envTrajectory = ((Polyline)rowT[fcDefTrajectory.GetShapeField()]).Extent;
                                if (envTrajectoryAll is null)
                                {
                                    // The first envelope seeds the running union and is tagged
                                    // with Web Mercator, which matches the targetSR of 3857 set on
                                    // the publish parameters later.
                                    envTrajectoryAll = EnvelopeBuilder.CreateEnvelope(envTrajectory, SpatialReferences.WebMercator);
                                }
                                else
                                {
                                    envTrajectoryAll = envTrajectoryAll.Union(envTrajectory);
                                }
                            }

                            // Only the first related overview row is used. The extent of its
                            // polygon either starts envOverviewAll or widens it, and
                            // envOverviewAll is the one aggregate passed on to the web maps and
                            // the searcher app.
                            rowOverview = rcProjectOverview.GetRowsRelatedToOriginRows(IROLproject)[0];
                            if (rowOverview is not null)
                            {
                                envOverview = ((Polygon)rowOverview[fcDefOverview.GetShapeField()]).Extent;
                                if (envOverviewAll is null)
                                {
                                    envOverviewAll = EnvelopeBuilder.CreateEnvelope(envOverview, SpatialReferences.WebMercator);
                                }
                                else
                                {
                                    envOverviewAll = envOverviewAll.Union(envOverview);
                                }
                            }

                            // The related extent polygon follows the same rule: take the first
                            // related row, then seed or widen envExtentAll with its envelope.
                            rowExtent = rcProjectExtent.GetRowsRelatedToOriginRows(IROLproject)[0];
                            if (rowExtent is not null)
                            {
                                envExtent = ((Polygon)rowExtent[fcDefExtent.GetShapeField()]).Extent;
                                if (envExtentAll is null)
                                {
                                    envExtentAll = EnvelopeBuilder.CreateEnvelope(envExtent, SpatialReferences.WebMercator);
                                }
                                else
                                {
                                    envExtentAll = envExtentAll.Union(envExtent);
                                }
                            }

                            // A MapPoint's Extent is an envelope of zero width and height at the
                            // point itself, so a single location gives a degenerate envelope, and
                            // only a union with other points widens it.
                            rowLocation = rcProjectLocation.GetRowsRelatedToOriginRows(IROLproject)[0];
                            if (rowLocation is not null)
                            {
                                envLocation = ((MapPoint)rowLocation[fcDefLocation.GetShapeField()]).Extent;

                                if (envLocationAll is null)
                                {
                                    envLocationAll = EnvelopeBuilder.CreateEnvelope(envLocation, SpatialReferences.WebMercator);
                                }
                                else
                                {
                                    envLocationAll = envLocationAll.Union(envLocation);
                                }

                            }


                        } // move next through search results
                    } // close the cursor

                    // step 1
                    cp.Value += 1;
                    log.Info("Variables set.");

                }, cp, TaskCreationOptions.None);  // Run

                // Check for cancellation request
                if (cp.CancellationToken.IsCancellationRequested)
                {
                    // Cancellation is checked only between steps, never inside a portal call, so a
                    // request that has started always finishes before the user's cancel takes
                    // effect.
                    return new Tuple<bool, string>(false, "Process cancelled by user.");
                }


                // NEW Step 2 -- Create Feature Service on Portal
                #region step 2

                log.Info("__Create Feature Service (Step 2)__");

                // step 2
                cp.Value += 1;

                string sFeatSvcThumbnail = Path.Combine(internalPath, @"Resources\thumbnail.png");
                // The zip uploaded is the one shipped in the add-in's Resources folder, not the
                // geodatabase opened in step 1. Features reach the new service later through the
                // apply-edits upload in step 3.1.
                string sTempFGDBLoc = Path.Combine(internalPath, @"Resources\rm.gdb.zip");

                // step 2.5 === upload the zip file to portal, send back id.
                cp.Value += 1;

                // The upload returns the new portal item's id. When success is false, the portal's
                // error message is passed back to the caller unchanged.
                Task<UploadFileResponse> taskUploadGdbZip = UploadGdbZipAsync(portalSelected, user, sTempFGDBLoc, folderId, tokenDest, cp);
                await taskUploadGdbZip;
                if (taskUploadGdbZip.Result.success == false)
                {
                    string sErrMsg = taskUploadGdbZip.Result.error.message;
                    log.Error($"Upload geodatabase failed. Error: " + sErrMsg);
                    return new Tuple<bool, string>(false, sErrMsg);
                }

                // This id is needed twice: by PublishItem to create the service from the zip, and
                // by step 14 to delete the zip item afterwards.
                uploadedZipItemId = taskUploadGdbZip.Result.id;

                // step 3 === publish the Projects Feature Service
                Random rand = new Random();
                // Random.Next(1000, 9999) excludes its upper bound, so the suffix runs from 1000
                // to 9998. A base name of "Svc" could yield "Svc_4821". A clash with an existing
                // service is caught by the availability check below.
                string sFeatSvcName = Properties.Settings.Default.RiMAP_FeatureService_Base_Name + "_" + rand.Next(1000, 9999).ToString();
                string sFeatSvcParamsFile = Path.Combine(internalPath, @"Templates\FeatureService\fs_publish_parameters.json");
                // The template JSON supplies the remaining publish parameters, and only the four
                // fields set below are overwritten. The envelopes built in step 1 assume Web
                // Mercator, so they match the 3857 target.
                PublishParameters publishParameters = JsonConvert.DeserializeObject<PublishParameters>(File.ReadAllText(sFeatSvcParamsFile));
                publishParameters.copyrightText = "Copyright © 2024 Welnenex";
                publishParameters.description = "RiMAP feature service";
                publishParameters.name = sFeatSvcName;
                publishParameters.targetSR = 3857; // Just make sure if it is NOT 3857 that all extents are properly transformed 
                // to be unioned or whatever is comparable...

                // call the function to see if the featureservice name is available
                Task<bool> taskIsSvcNameAvailable = IsServiceNameAvailable(portalSelected.PortalUri.ToString(), tokenDest, sFeatSvcName, Properties.Settings.Default.ArcGIS_FeatureService_Type);
                // If the portal reports that the name is taken, publishing stops here with no
                // retry using a new random suffix.
                await taskIsSvcNameAvailable;
                if (taskIsSvcNameAvailable.Result == true)
                {
                    // step 3
                    cp.Value += 1;

                    // The publish parameters go to the portal as serialized JSON text, together
                    // with the uploaded zip's item id and the target folder.
                    Task<PublishItemResponse> taskPublishItem = PublishItem(portalSelected, user, folderId, uploadedZipItemId, JsonConvert.SerializeObject(publishParameters), tokenDest);
                    await taskPublishItem;
                    PublishItemResponse publishResult = taskPublishItem.Result;
                    // A null service URL in the first services entry is treated as failure, and
                    // that entry's error message is returned instead.
                    if (publishResult.services[0].serviceurl == null)
                    {
                        log.Error($"publish feature service item received an error.");
                        string sErrorMsg = publishResult.services[0].error.message;
                        return new Tuple<bool, string>(false, sErrorMsg);
                    }
                    // These static MainModule fields carry the new service's id, name and URL into
                    // every later step. The settings copy lets the URL be read back from saved
                    // settings, as the apply-edits call does.
                    MainModule.rimapFeatureServiceItemId = publishResult.services[0].serviceItemId;
                    MainModule.rimapFeatureServiceName = sFeatSvcName;
                    MainModule.rimapFeatureServiceUrl = publishResult.services[0].serviceurl;
                    // The item link is plain concatenation. A portal URI ending in "/portal/" and
                    // item id "abc" give "/portal/home/item.html?id=abc", so the URI must already
                    // end with a slash.
                    MainModule.FSLink = portalSelected.PortalUri + "home/item.html?id=" + MainModule.rimapFeatureServiceItemId;

                    Properties.Settings.Default.RiMAP_FeatureService_Url = MainModule.rimapFeatureServiceUrl;
                    Properties.Settings.Default.RiMAP_FeatureService_Link = MainModule.FSLink;
                    Properties.Settings.Default.RiMAP_FeatureService_Name = sFeatSvcName;
                    Properties.Settings.Default.Save();

                    log.Info($"Feature Service created.");

                    // step 4
                    cp.Value += 1;
                }
                else
                {
                    log.Error($"The feature service name {Properties.Settings.Default.RiMAP_FeatureService_Name} of type {Properties.Settings.Default.ArcGIS_FeatureService_Type} is unavailable.");
                    return new Tuple<bool, string>(false, "Feature service name is not available.");
                }

                #endregion step 2


                // Check for cancellation request
                if (cp.CancellationToken.IsCancellationRequested)
                {
                    return new Tuple<bool, string>(false, "Process cancelled by user.");
                }


                // Step 3 - Update Feature Service 
                #region step 3

                log.Info("__Update Feature Service (Step 3)__");

                // The same title, description, snippet and tags go to both the service item update
                // and the layer-name update below.
                string title = "RiMAP Feature Service";
                string description = "Feature service displaying project coverages and trajectories of projects captured with WELNENEX instruments. Built from the RiMAP AddIn.";
                string snippet = "Feature service for WELNENEX's RiMAP.";
                string fstags = "RiMAP, Overview, Trajectory, Location, RiMAPItem";

                // This updates the metadata of the service item created in step 2, identified by
                // the item id kept in MainModule.
                Task<UpdateItemResponse> taskUpdateItem = UpdateFeatureService(portalSelected, user, MainModule.rimapFeatureServiceItemId, title, description, snippet, fstags, tokenDest); ;
                await taskUpdateItem;
                UpdateItemResponse updateResult = taskUpdateItem.Result;
                if (!updateResult.success)
                {
                    string sErrorMsg = $"Could not finish creating the feature service. Error message: {updateResult.error.message}";
                }
                else
                {
                    log.Info($"Feature Service updated.");
                }

                // step 5
                cp.Value += 1;

                // Layer setup is awaited before the layer names are updated, and both finish
                // before any edits are applied to the service.
                await setupFSlayers();
                await UpdateFSLayerNames(portalSelected, user, MainModule.rimapFeatureServiceItemId, title, description, snippet, fstags, tokenDest);

                // Step 3.1 Publish the edits to ensure the rimapFS is populated.
                sPostResult = await GeodataLibrary.CreatePublishEditsObjectAsync(localProjects, dctProjDashboardProjects, dctSearcherProjects, cp);
                // An empty payload means there are no edits to post. In that case the file write,
                // the upload and applyEdits are all skipped, and the flow goes straight to the web
                // map.
                if (sPostResult != string.Empty)
                {
                    // DateTime.Now.Ticks makes the file name unique per run, for example
                    // "rimap_export_638000000000000000.json" inside the workspace folder.
                    string itemNametag = "rimap_export_" + DateTime.Now.Ticks.ToString();
                    sResultsFile = MainModule.WorkspaceFolder + "\\" + itemNametag + ".json";
                    // The edits are written to disk so they can be uploaded as a file. The finally
                    // block deletes this file again on every exit path.
                    File.WriteAllText(sResultsFile, sPostResult);
                    sExportFileName = sResultsFile;

                    // Upload the results file on server manager
                    Task<UploadResponse> taskUploadUpdateFile = UploadAsync(sExportFileName, tokenDest, cp);
                    await taskUploadUpdateFile;
                    if (taskUploadUpdateFile.Result.success == false)
                    {
                        log.Error($"Upload results success failed.");
                        return new Tuple<bool, string>(false, "Upload failed");
                    }

                    // applyEdits runs against the service URL saved in settings in step 2, and
                    // refers to the edits by the uploaded file's item id rather than sending them
                    // inline.
                    Task<ApplyEditsBasicResponse> taskApplyEditsPublish = ApplyEditsAsync(Properties.Settings.Default.RiMAP_FeatureService_Url, taskUploadUpdateFile.Result.item.itemId, tokenDest, cp);
                    await taskApplyEditsPublish;
                    if (taskApplyEditsPublish.Result.success == false)
                    {
                        return new Tuple<bool, string>(false, "Could not publish features.");
                    }

                    log.Info($"Published features.");

                }

                #endregion step 3


                // Step 4 Create the Web Map Item showing all the projects
                #region step 4
                log.Info("__Publish Projects Web Map (Step 4)__");

                // Each web map is built from two templates: an item definition for title,
                // description and snippet, and item data parsed as a JObject so its layer and
                // extent values can be changed.
                string sWebMapItemPath = Path.Combine(internalPath, @"Templates\WebMap\webmap_item.json");
                WebMapItemDefinition webMapItemDefTemplate = JsonConvert.DeserializeObject<WebMapItemDefinition>(File.ReadAllText(sWebMapItemPath));
                string sWebmapItemDataPath = Path.Combine(internalPath, @"Templates\WebMap\webmap_item_data.json");

                JObject webmapItemDataObj = JObject.Parse(File.ReadAllText(sWebmapItemDataPath));


                // These four layer ids are generated once and reused in both web maps, both
                // dashboards and the searcher app, so that widgets in those items point at the
                // same operational layers.
                string projectLayerId = Guid.NewGuid().ToString();
                string overviewLayerId = Guid.NewGuid().ToString();
                string trajectoryLayerId = Guid.NewGuid().ToString();
                string locationLayerId = Guid.NewGuid().ToString();

                log.Debug($"FYI:: projectlayerid: {projectLayerId}; overviewlayerid: {overviewLayerId}; trajectorylayerid: {trajectoryLayerId}; locationLayerId: {locationLayerId}");

                // The projects web map data is filled in with the service URL, the service item
                // id, the four layer ids and the aggregated overview envelope from step 1.
                JObject webmapProjectsItemData = CreateWebMapItemData(webmapItemDataObj, MainModule.rimapFeatureServiceUrl, MainModule.rimapFeatureServiceItemId, projectLayerId, overviewLayerId, trajectoryLayerId, locationLayerId, envOverviewAll);
                webMapItemDefTemplate.tags = "RiMAP, Web Map, RiMAPItem";

                // The web map is first added with only a title and type. Its description, tags,
                // snippet, protection and data are sent in a second request once the new item id
                // is known.
                List<KeyValuePair<string, string>> listWebmapItemProperties = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string,string>("title",webMapItemDefTemplate.title),
                    new KeyValuePair<string,string>("type","Web Map")
                };
                Task<AddItemResponse> taskAddItem = AddItemMap(portalSelected, listWebmapItemProperties, user, folderId, tokenDest);
                await taskAddItem;
                AddItemResponse addItemResult = taskAddItem.Result;
                if (!addItemResult.success)
                {
                    return new Tuple<bool, string>(false, "Projects web map could not be added.");
                }
                else
                {
                    // The projects web map id is the one both dashboards reference in steps 7 and
                    // 8, and the one whose extent is updated in step 13.
                    MainModule.rimapProjectsWebMapItemId = addItemResult.id;
                }


                // Update the web map properties to build it out with the statistics. Protect the map as well.
                List<KeyValuePair<string, string>> listWebmapitemInfoUpdateProperties = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string,string>("description", webMapItemDefTemplate.description),
                    new KeyValuePair<string,string>("tags", webMapItemDefTemplate.tags),
                    new KeyValuePair<string, string>("snippet", webMapItemDefTemplate.snippet),
                    new KeyValuePair<string, string>("protected", JsonConvert.SerializeObject(true)), // webmap is locked.
                    new KeyValuePair<string, string>("text", JsonConvert.SerializeObject(webmapProjectsItemData))
                };

                // JsonConvert.SerializeObject(true) yields the string "true", the same text the
                // searcher app sends as a literal. The "text" entry carries the whole web map data
                // as serialized JSON.
                Task<UpdateItemResponse> taskUpdateItem2 = UpdateItem(portalSelected, listWebmapitemInfoUpdateProperties, user, MainModule.rimapProjectsWebMapItemId, tokenDest);
                await taskUpdateItem2;
                UpdateItemResponse updatedItemResult = taskUpdateItem2.Result;
                if (!updatedItemResult.success)
                {
                    return new Tuple<bool, string>(false, "The RiMAP Web Map could not be updated. Error message: " + updatedItemResult.error.message);
                }

                log.Info($"Web Map published.");

                // The web map step advances the progressor by one; each later content step also
                // advances it once.
                cp.Value += 1;

                // Check for cancellation request
                if (cp.CancellationToken.IsCancellationRequested)
                {
                    return new Tuple<bool, string>(false, "Process cancelled by user.");
                }

                #endregion step 4


                // Step 5 - Create the Web Map Item showing the projects for the searcher
                #region step 5

                log.Info("__Publish Searcher Web Map (Step 5)__");

                string sWebmapSearcherItemPath = Path.Combine(internalPath, @"Templates\WebMap\searcher_webmap_item.json");
                WebMapItemDefinition webmapSearcherItemDefTemplate = JsonConvert.DeserializeObject<WebMapItemDefinition>(File.ReadAllText(sWebmapSearcherItemPath));

                string sWebmapSearcherItemDataPath = Path.Combine(internalPath, @"Templates\WebMap\searcher_webmap_item_data.json");
                // The searcher web map uses its own templates but is filled with the same service,
                // layer ids and overview envelope as the projects web map.
                JObject webmapSearcherItemDataObj = JObject.Parse(File.ReadAllText(sWebmapSearcherItemDataPath));

                JObject webmapSearcherItemData = CreateWebMapItemData(webmapSearcherItemDataObj, MainModule.rimapFeatureServiceUrl, MainModule.rimapFeatureServiceItemId,
                                                projectLayerId, overviewLayerId, trajectoryLayerId, locationLayerId, envOverviewAll);
                webmapSearcherItemDefTemplate.tags = "RiMAP, Web Map, Searcher, RiMAPItem";


                List<KeyValuePair<string, string>> listWebmapSearcherItemProperties = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string,string>("title",webmapSearcherItemDefTemplate.title),
                    new KeyValuePair<string,string>("type","Web Map")
                };


                // This item goes through the same add-then-update sequence as the projects web
                // map, reusing addItemResult and the update property list variable.
                Task<AddItemResponse> taskAddItem2 = AddItemMap(portalSelected, listWebmapSearcherItemProperties, user, folderId, tokenDest);
                await taskAddItem2;
                addItemResult = taskAddItem2.Result;
                if (!addItemResult.success)
                {
                    return new Tuple<bool, string>(false, "Searcher web map could not be added.");
                }
                else
                {
                    // The searcher web map id is kept for the searcher app data in step 9 and the
                    // extent update in step 13.
                    MainModule.rimapSearcherWebMapItemId = addItemResult.id;
                }



                // Update the web map properties to build it out with extent, and statistics.
                // also protect the item for delete
                listWebmapitemInfoUpdateProperties = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("description", webmapSearcherItemDefTemplate.description),
                    new KeyValuePair<string, string>("tags", webmapSearcherItemDefTemplate.tags),
                    new KeyValuePair<string, string>("snippet", webmapSearcherItemDefTemplate.snippet),
                    new KeyValuePair<string, string>("protected", JsonConvert.SerializeObject(true)), // webmap is locked.
                    new KeyValuePair<string, string>("text", JsonConvert.SerializeObject(webmapSearcherItemData))
                };

                // Protection and item data are set in this second request; until it succeeds, the
                // searcher web map exists on the portal with only its title and type.
                Task<UpdateItemResponse> taskUpdateItem3 = UpdateItem(portalSelected, listWebmapitemInfoUpdateProperties, user, MainModule.rimapSearcherWebMapItemId, tokenDest);
                await taskUpdateItem3;
                updatedItemResult = taskUpdateItem3.Result;
                if (!updatedItemResult.success)
                {
                    return new Tuple<bool, string>(false, "The RiMAP Searcher Web Map could not be updated. Error message: " + updatedItemResult.error.message);
                }

                log.Info($"Searcher Web Map published.");

                cp.Value += 1;

                // Check for cancellation request
                if (cp.CancellationToken.IsCancellationRequested)
                {
                    return new Tuple<bool, string>(false, "Process cancelled by user.");
                }

                #endregion step 5


                // Step 6 - From the Portal, retrieve the WebMapWebLayerID, FeatureService LayerUrl, and WebMap Extent. 
                #region step 6

                log.Info("__Retrieve Portal GDB Objects (Step 6)__");

                ArcGIS.Core.Data.ServiceConnectionProperties gdbprops;
                // The connection properties point at the new service URL. They are built once here
                // and again inside the queued task, where only log output follows.
                gdbprops = new ArcGIS.Core.Data.ServiceConnectionProperties(new Uri(MainModule.rimapFeatureServiceUrl));

                // determine Portal Type
                await GetPortalType(portalSelected);


                await QueuedTask.Run(() =>
                {
                    // check RiMAP working feature service url
                    log.Debug($"A check: MainModule.RimapFSurl " + MainModule.rimapFeatureServiceUrl);
                    log.Debug($"also check Property settings of RiMAP fs url: " + Properties.Settings.Default.RiMAP_FeatureService_Url);

                    // The logged URL replaces the token with asterisks, so the real token never
                    // appears in the log text.
                    string sFeatSvcUrlForLog = Properties.Settings.Default.RiMAP_FeatureService_Url + "?f=pjson&token=***";
                    log.Debug($"fswithToken: {sFeatSvcUrlForLog}");

                    // debug the web/featureservice has been published correctly and we can retrieve information appropriately 
                    gdbprops = new ArcGIS.Core.Data.ServiceConnectionProperties(new Uri(MainModule.rimapFeatureServiceUrl));
                    log.Debug($"and then for completeness, also the Properties link: " + Properties.Settings.Default.RiMAP_FeatureService_Link);

                }, cp, TaskCreationOptions.None);

                log.Debug("Portal gdb objects retrieved.");

                // step 6
                cp.Value += 1;

                // Check for cancellation request
                if (cp.CancellationToken.IsCancellationRequested)
                {
                    return new Tuple<bool, string>(false, "Process cancelled by user.");
                }

                #endregion step 6



                // Step 7 - Publish the Status Dashboard showing all the projects
                #region step 7
                log.Info("__Publish Status Dashboard (Step 7)__");

                string sFileDashboardTemplate = Path.Combine(internalPath, @"Templates\Dashboard\status_dashboard_item.json");

                string sFileDataPath = string.Empty; // path of item data template file
                // Steps 7, 8 and 9 each choose between two data templates by
                // MainModule.PortalType, which is read only after the GetPortalType call above has
                // been awaited.
                if (MainModule.PortalType == "AGOL") { sFileDataPath = Path.Combine(internalPath, @"Templates\Dashboard\status_dashboard_item_data.json"); }
                else if (MainModule.PortalType == "Enterprise") { sFileDataPath = Path.Combine(internalPath, @"Templates\Dashboard\status_dashboard_item_data_Ent.json"); }

                // The item definition template supplies the title, description, snippet and
                // spatial reference sent with the dashboard.
                DashboardItemDefinition dashboardItem = JsonConvert.DeserializeObject<DashboardItemDefinition>(File.ReadAllText(sFileDashboardTemplate));

                JObject dashboardItemData = JObject.Parse(File.ReadAllText(sFileDataPath));
                // The status dashboard data references the projects web map together with the
                // project, trajectory and overview layer ids; the location layer id is not passed
                // to it.
                JObject newDashboardItemData = CreateStatusDashboardItemData(dashboardItemData, MainModule.rimapProjectsWebMapItemId, projectLayerId, trajectoryLayerId, overviewLayerId);

                dashboardItem.tags = "RiMAP, Manager, Status Dashboard, RiMAPItem";

                // Unlike the web maps, each dashboard is added in a single request carrying all of
                // its properties, including protection and the serialized item data.
                List<KeyValuePair<string, string>> listDashboardItemProperties = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string,string>("title",dashboardItem.title),
                    new KeyValuePair<string,string>("type","Dashboard"),
                    new KeyValuePair<string,string>("description", dashboardItem.description),
                    new KeyValuePair<string,string>("tags", dashboardItem.tags),
                    new KeyValuePair<string, string>("snippet", dashboardItem.snippet),
                    new KeyValuePair<string, string>("spatialReference", dashboardItem.spatialReference),
                    new KeyValuePair<string, string>("protected", JsonConvert.SerializeObject(true)),
                    new KeyValuePair<string, string>("text", JsonConvert.SerializeObject(newDashboardItemData))
                };

                Task<AddItemResponse> taskAddItem3 = AddItemDash(portalSelected, listDashboardItemProperties, user, folderId, tokenDest);
                await taskAddItem3;
                addItemResult = taskAddItem3.Result;
                if (!addItemResult.success)
                {
                    return new Tuple<bool, string>(false, "The RiMAP Status Dashboard could not be added. ");
                }

                MainModule.rimapStatusDashboardItemID = addItemResult.id;
                // The dashboard link is the portal URI plus "apps/dashboards/" plus the new id, so
                // item id "abc" gives ".../apps/dashboards/abc".
                MainModule.StatusDashboardLink = portalSelected.PortalUri + @"apps/dashboards/" + addItemResult.id;

                log.Debug($"Status Dashboard published...Status Dash item ID: " + MainModule.rimapStatusDashboardItemID);

                // step 7
                cp.Value += 1;

                // Check for cancellation request
                if (cp.CancellationToken.IsCancellationRequested)
                {
                    return new Tuple<bool, string>(false, "Process cancelled by user.");
                }

                #endregion step 7


                // Step 8 - Publish the Projects Dashboard showing all the projects
                #region step 8
                log.Info("__Publish Projects Dashboard (Step 8)__");

                string sDashboardTemplate = Path.Combine(internalPath, @"Templates\Dashboard\dashboard_item.json");

                string sDataPath = string.Empty; // path of item data template file
                if (MainModule.PortalType == "AGOL") { sDataPath = Path.Combine(internalPath, @"Templates\Dashboard\dashboard_item_data.json"); }
                else if (MainModule.PortalType == "Enterprise") { sDataPath = Path.Combine(internalPath, @"Templates\Dashboard\dashboard_item_data_Ent.json"); }

                DashboardItemDefinition dashboardItemDef = JsonConvert.DeserializeObject<DashboardItemDefinition>(File.ReadAllText(sDashboardTemplate));
                JObject dashboardItemDataObj = JObject.Parse(File.ReadAllText(sDataPath));

                // The projects dashboard data is built asynchronously from the project status
                // collection and the portal, and it also references the projects web map rather
                // than the searcher web map.
                JObject newProjectsDashboardItemData = await CreateDashboardItemDataAsync(portalSelected, DMProjectStatusViewOC, dashboardItemDataObj, MainModule.rimapProjectsWebMapItemId,
                                                                                      projectLayerId, overviewLayerId, trajectoryLayerId, cp);

                dashboardItemDef.tags = "RiMAP, Manager, Projects Dashboard, RiMAPItem";

                List<KeyValuePair<string, string>> listDashboardItemProperties2 = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string,string>("title",dashboardItemDef.title),
                    new KeyValuePair<string,string>("type","Dashboard"),
                    new KeyValuePair<string,string>("description", dashboardItemDef.description),
                    new KeyValuePair<string,string>("tags", dashboardItemDef.tags),
                    new KeyValuePair<string, string>("snippet", dashboardItemDef.snippet),
                    new KeyValuePair<string, string>("spatialReference", dashboardItemDef.spatialReference),
                    new KeyValuePair<string, string>("protected", JsonConvert.SerializeObject(true)),
                    new KeyValuePair<string, string>("text", JsonConvert.SerializeObject(newProjectsDashboardItemData))
                };

                Task<AddItemResponse> taskAddItem4 = AddItemDash(portalSelected, listDashboardItemProperties2, user, folderId, tokenDest);
                await taskAddItem4;
                addItemResult = taskAddItem4.Result;
                if (!addItemResult.success)
                {
                    return new Tuple<bool, string>(false, "The RiMAP Dashboard could not be added. ");
                }


                MainModule.rimapDashboardItemID = addItemResult.id;
                // DashboardLink is saved to settings in the finish block as the projects dashboard
                // link.
                MainModule.DashboardLink = portalSelected.PortalUri + @"apps/dashboards/" + addItemResult.id;
                log.Debug($"Dashboard published.");

                // step 8
                cp.Value += 1;

                // Check for cancellation request
                if (cp.CancellationToken.IsCancellationRequested)
                {
                    return new Tuple<bool, string>(false, "Process cancelled by user.");
                }

                #endregion step 8


                // Step 9 - Publish the Searcher Web App for the users to search for projects
                #region step 9

                log.Info("__Publish Searcher App (Step 9)__");

                // create Searcher itemdata
                string sSearcherItemPath = Path.Combine(internalPath, @"Templates\SearcherApp\searcher_webapp_item.json");

                string sSearcherDataPath = string.Empty; // path of item data template file
                if (MainModule.PortalType == "AGOL") { sSearcherDataPath = Path.Combine(internalPath, @"Templates\SearcherApp\searcher_webapp_item_data.json"); }
                else if (MainModule.PortalType == "Enterprise") { sSearcherDataPath = Path.Combine(internalPath, @"Templates\SearcherApp\searcher_webapp_item_data_Ent.json"); }

                // The searcher item's type is taken from its template, whereas the web maps and
                // dashboards hard-code their type strings.
                WebAppItemDefinition searcherItemDef = JsonConvert.DeserializeObject<WebAppItemDefinition>(File.ReadAllText(sSearcherItemPath));
                JObject searcherItemDataObj = JObject.Parse(File.ReadAllText(sSearcherDataPath));
                // The searcher app data is built from the searcher web map id, the service URL and
                // item id, the layer ids, the overview envelope and the portal.
                JObject searcherItemData = CreateWebAppItemData(MainModule.rimapFeatureServiceUrl, searcherItemDataObj, MainModule.rimapFeatureServiceUrl, MainModule.rimapFeatureServiceItemId, MainModule.rimapSearcherWebMapItemId, overviewLayerId, projectLayerId,
                                                                trajectoryLayerId, envOverviewAll, portalSelected);
                searcherItemDef.tags = "RiMAP, Searcher, RiMAPItem";

                // Protection is sent here as the literal "true", the same value that
                // SerializeObject(true) produces for the other items.
                List<KeyValuePair<string, string>> listSearcherItemProperties = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string,string>("title",searcherItemDef.title),
                    new KeyValuePair<string,string>("type",searcherItemDef.type),
                    new KeyValuePair<string,string>("description", searcherItemDef.description),
                    new KeyValuePair<string,string>("tags", searcherItemDef.tags),
                    new KeyValuePair<string, string>("snippet", searcherItemDef.snippet),
                    new KeyValuePair<string, string>("protected", "true"),
                    new KeyValuePair<string, string>("text", JsonConvert.SerializeObject(searcherItemData))
                };

                // add the item, returning the item.id
                Task<AddItemResponse> taskAddItem5 = AddItemSearcher(portalSelected, listSearcherItemProperties, user, folderId, tokenDest);
                await taskAddItem5;
                addItemResult = taskAddItem5.Result;
                if (!addItemResult.success)
                {
                    return new Tuple<bool, string>(false, "The Web App could not be added.");
                }

                // The searcher app id is needed by the update in step 10 and by the extent update
                // in step 13.
                MainModule.rimapSearcherAppItemID = addItemResult.id;

                // step 9
                cp.Value += 1;

                log.Debug($"Searcher App published.");

                // Check for cancellation request
                if (cp.CancellationToken.IsCancellationRequested)
                {
                    return new Tuple<bool, string>(false, "Process cancelled by user.");
                }

                #endregion step 9

                // Step 10 - Update the Searcher Web App
                #region step 10

                log.Info("__Update Searcher App (Step 10)__");

                // The searcher update passes MainModule.WebAppLink, the same value the finish
                // block saves as the searcher web app link.
                Task<UpdateItemResponse> taskUpdateItem4 = UpdateSearcher(portalSelected, user, MainModule.rimapSearcherAppItemID, MainModule.WebAppLink, tokenDest);
                await taskUpdateItem4;
                updatedItemResult = taskUpdateItem4.Result;
                if (!updatedItemResult.success)
                {
                    return new Tuple<bool, string>(false, "Could not update Searcher App item. Error message: " + updatedItemResult.error.message);
                }

                log.Info($"Searcher App updated.");

                // step 10
                cp.Value += 1;

                // Check for cancellation request
                if (cp.CancellationToken.IsCancellationRequested)
                {
                    return new Tuple<bool, string>(false, "Process cancelled by user.");
                }

                #endregion step 10

                // Step 11 - Get the extents of the projects shown in the dashboard, the searcher and all together
                #region step 11
                log.Info("__Update the 'Visible' Field Values (Step 11)__");

                // GetAllEnvelopesAsync returns a status string, which must be "ok", plus three
                // envelopes: the dashboard projects, the searcher projects and their full combined
                // extent. It uses the same two dictionaries as the edits payload.
                Task<(string, Envelope, Envelope, Envelope)> taskGetAllEnvelopes = GeodataLibrary.GetAllEnvelopesAsync(dctProjDashboardProjects, dctSearcherProjects, cp);
                await taskGetAllEnvelopes;
                if (taskGetAllEnvelopes.Result.Item1 != "ok")
                {
                    return new Tuple<bool, string>(false, "Could not create visibility update object.");
                }
                log.Info($"Created visibility update object.");

                // These three envelopes replace the step 1 overview envelope as the extents that
                // the service and the content items are left with.
                Envelope envDashExtent = taskGetAllEnvelopes.Result.Item2;
                Envelope envSearcherExtent = taskGetAllEnvelopes.Result.Item3;
                Envelope envFullExtent = taskGetAllEnvelopes.Result.Item4;

                #endregion step 11


                // Step 12 - Finally update the service extent of the projects
                #region step 12
                log.Info("__Update the Service Definition (Step 12)__");

                // The service definition update sends the full extent, so the service's extent
                // covers both the dashboard projects and the searcher projects.
                Task<UpdateDefinitionResponse> taskUpdateServiceDef2 = UpdateServiceDefinitionAsync(portalSelected, envFullExtent, tokenDest, cp);
                await taskUpdateServiceDef2;
                UpdateDefinitionResponse updateServiceResponse = taskUpdateServiceDef2.Result;
                // Both a missing response and a response carrying an error object count as
                // failure.
                if (updateServiceResponse is null || updateServiceResponse.error is not null)
                {
                    return new Tuple<bool, string>(false, $"Could not update the service definition.");
                }

                log.Info($"Updated service definition.");

                // Check for cancellation request
                if (cp.CancellationToken.IsCancellationRequested)
                {
                    return new Tuple<bool, string>(false, "Process cancelled by user.");
                }

                #endregion step 12


                // Step 13 - Update the extents in the WebMap, Project Dashboard and Web App.
                #region step 13

                log.Info("__Update the Content Extents (Step 13)__");

                // The projects web map gets the dashboard extent, and the searcher app and
                // searcher web map get the searcher extent. The full extent is passed along as
                // well.
                Task<bool> taskUpdateSeparateExtents = UpdateSeparateExtentsAsync(portalSelected, MainModule.rimapProjectsWebMapItemId, MainModule.rimapSearcherAppItemID, MainModule.rimapSearcherWebMapItemId,
                                                                                                     envDashExtent, envSearcherExtent, envFullExtent, cp);
                await taskUpdateSeparateExtents;
                if (!taskUpdateSeparateExtents.Result)
                {
                    return new Tuple<bool, string>(false, $"Could not update the content extents.");
                }

                log.Info($"Updated Content Extents.");

                // Check for cancellation request
                if (cp.CancellationToken.IsCancellationRequested)
                {
                    return new Tuple<bool, string>(false, "Process cancelled by user.");
                }

                #endregion step 13


                // Step 14 - Remove the zip file from the portal
                #region step 14

                log.Info("__Remove zip file (step 14)__");

                // remove the temp zip file from the portal to conserve storage
                await DeleteZipfileFromFolder(portalSelected, folderId, uploadedZipItemId, log);

                #endregion step 14


                // Step 15 - Item Locks
                #region step 15

                log.Info("__Update Item Delete Protection (Step 15)__");

                // By this point the uploaded zip item has been deleted from the folder.
                // ProtectItems is called without await, and a false result is only logged as a
                // warning: publishing still counts as successful.
                Tuple<bool, string> tupleProtectResults = ProtectItems(portalSelected, user, tokenDest);
                if (tupleProtectResults.Item1 == false)
                {
                    log.Warn($"Not all items were protected: " + tupleProtectResults.Item2);
                }
                else
                {
                    log.Info(tupleProtectResults.Item2);
                }

                #endregion step 15


                // Check for cancellation request
                if (cp.CancellationToken.IsCancellationRequested)
                {
                    return new Tuple<bool, string>(false, "Process cancelled by user.");
                }

                #region finish

                // The links collected during the run are saved together here, so settings show a
                // full set of links only after a successful run.
                RiMAP.Properties.Settings.Default.RiMAP_ProjectsDashboard_Link = MainModule.DashboardLink;
                RiMAP.Properties.Settings.Default.RiMAP_SearcherWebApp_Link = MainModule.WebAppLink;
                RiMAP.Properties.Settings.Default.RiMAP_FeatureService_Link = MainModule.FSLink;
                RiMAP.Properties.Settings.Default.RiMAP_StatusDashboard_Link = MainModule.StatusDashboardLink;

                Properties.Settings.Default.Save();

                stopWatchPublish.Stop();
                TimeSpan ts2 = stopWatchPublish.Elapsed;
                // Elapsed time is logged in milliseconds, for example "Publish Content Work Time
                // (ms): 84213.5".
                log.Info($"Publish Content Work Time (ms): " + ts2.TotalMilliseconds.ToString());

                log.Info($"____Publish Content Done____");

                // This success return still runs the finally block below, which disposes datasets
                // and deletes the export file.
                return new Tuple<bool, string>(true, "Publish Content completed successfully.");

                #endregion finish
            }
            #region Catch, Finally, Done
            catch (Exception ex)
            {
                // Any exception from dataset access, template file reads, JSON parsing or portal
                // calls ends up here. The exception message becomes the returned reason, and the
                // full exception is logged.
                log.Error($"An error caught on Publish Content Async: {ex}");
                // Clean up
                fcExtent?.Dispose();
                fcOverview?.Dispose();
                fcTrajectory?.Dispose();
                tbProject?.Dispose();
                gdbLocal?.Dispose();
                gdbDestination?.Dispose();
                log.Debug("===== Publish/// Zip gdb file has been deleted...NOT");

                return new Tuple<bool, string>(false, ex.Message);

            }
            finally
            {
                // The finally block runs after every return, including successes, cancellations
                // and the catch block, so these disposals cover all exit paths.
                fcExtent?.Dispose();
                fcOverview?.Dispose();
                fcTrajectory?.Dispose();
                tbProject?.Dispose();
                gdbLocal?.Dispose();
                gdbDestination?.Dispose();

                // The edits file exists only when step 3.1 produced a payload. Deleting it here
                // removes it even when the upload or applyEdits step returned early.
                if (!string.IsNullOrEmpty(sExportFileName))
                {
                    File.Delete(sExportFileName);
                    log.Debug("======Publish Export file deleted");
                }

                // delete zip file from mycomputer directory
                if (!string.IsNullOrEmpty(gdbPath))
                {
                    File.Delete(gdbPath);
                    log.Debug($"===== Publish/// gdb file has been deleted :: " + gdbPath);
                }

            }

            #endregion
        }

        #endregion
    }
}
