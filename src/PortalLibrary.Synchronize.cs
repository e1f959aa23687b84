/*
 * Pushes locally edited project content to an ArcGIS portal and then keeps the related portal
 * items consistent with it. SynchronizeUpdateContentAsync runs a fixed chain of steps: build an
 * edits JSON, write it to the workspace, upload it, apply the edits to the feature service,
 * compute extents, update the service definition, and finally rewrite web map and web app extents
 * through UpdateSeparateExtentsAsync and UpdateAnExtentAsync. Each step either feeds the next or
 * stops the chain with a (false, message) tuple. The other methods read or rewrite item JSON on
 * the portal: they find or create a folder, check for a signed-in user, read project ids from a
 * dashboard's Arcade list expression, and rewrite dashboard chart colours and that project list.
 * Portal usernames and tokens are read inside QueuedTask.Run, and progress is reported by adding
 * to the shared CancelableProgressor's Value.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using RiMAP;
using Newtonsoft.Json;
using log4net;

using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Portal;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Attributes;
using ArcGIS.Desktop.Extensions;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Net.Http;
using ArcGIS.Desktop.Framework;
using Newtonsoft.Json.Linq;
using System.Net;
using Newtonsoft.Json.Serialization;

namespace RiMAP
{
    partial class PortalLibrary
	{
        #region Updating Portal Content
        /// <summary>
        /// Returns (success, message), where the message is a fixed text per failed step or the
        /// exception message. The step order matters: the uploaded item's id feeds the apply-edits
        /// call, and the envelopes from step 4 feed both the service definition update and the item
        /// extent updates. The progressor value is advanced once per major step.
        /// </summary>
        internal static async Task<Tuple<bool, string>> SynchronizeUpdateContentAsync(ArcGISPortal portalSelected, Dictionary<Guid, Int16> dctProjDashboardProjects, Dictionary<Guid, Int16> dctSearcherProjects,
            ObservableCollection<WelnenexProject> portalProjects, ObservableCollection<WelnenexProject> localProjects, CancelableProgressor cp)
        {
            MainModule.Log.Info("..~~SynchronizeContentAsync~~");

            // These are declared outside the try block so that the finally block can see
            // sExportFileName and delete the export file on every exit path, including the early
            // failure returns.
            string tokenDest = string.Empty;
            string sEditsObject = string.Empty;
            string zipPath = string.Empty;
            string sSdInfo = string.Empty;
            string sExportFileName = string.Empty;

            // The token is read once on the QueuedTask thread and reused for the upload, the
            // apply-edits call and the service definition update.
            await QueuedTask.Run(() => {
                    tokenDest = portalSelected.GetToken();
            });

            //Get a local folder to store the edits object in
            string localFolder = System.Uri.UnescapeDataString(Path.GetDirectoryName(new System.Uri(Assembly.GetExecutingAssembly().Location).AbsolutePath));
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            try
            {
                MainModule.Log.Info ("..Synchronize Features..");
                cp.Message = "Synchronizing RiMAP project content with the portal...";
                cp.Value += 1;

                //////1. Create Edits Object
                Task<string> taskCreateEditsObjectAsync = GeodataLibrary.CreateSyncEditsObjectAsync(localProjects, portalProjects,
                 dctProjDashboardProjects, dctSearcherProjects, cp);
                await taskCreateEditsObjectAsync;
                // Awaiting an already completed task again does not rerun the edits builder; it
                // only yields the same string.
                sEditsObject = await taskCreateEditsObjectAsync;
                // An empty edits string skips all later steps and falls through to the final false
                // return below.
                if (sEditsObject!=string.Empty)
                {
                    ////2. Upload the EditsObject
                    string sFilename = "rimap_export_" + System.DateTime.Now.Ticks.ToString();
                    // Using DateTime.Now.Ticks in the name gives each run its own export file in
                    // the workspace folder.
                    string path = MainModule.WorkspaceFolder + @"\" + sFilename+".json";
                    
                    File.WriteAllText(path, sEditsObject);

                    // This is set only after the write succeeds, so if WriteAllText throws, the
                    // finally block has no path and does not try to delete anything.
                    sExportFileName = path;
                    cp.Value += 1;
                    // The UploadResponse carries item.itemId, which the apply-edits step below
                    // needs in order to reference the uploaded file.
                    Task<UploadResponse> taskUploadFile = UploadAsync(sExportFileName, tokenDest, cp);
                    await taskUploadFile;

                    if (!taskUploadFile.Result.success)
                    {
                        MainModule.Log.Error("Upload failed.");
                        return new Tuple<bool, string>(false, "Upload failed");
                    }

                    //////3. Apply Edits on the feature service... ~*~*Asynchronous call 3*~*~
                    cp.Value += 1;
                    // The feature service URL comes from application settings. The edits are
                    // identified by the uploaded item's id together with the same token used for
                    // the upload.
                    Task<ApplyEditsBasicResponse> taskApplyEdits = ApplyEditsAsync(Properties.Settings.Default.RiMAP_FeatureService_Url, taskUploadFile.Result.item.itemId, tokenDest, cp);
                    await taskApplyEdits;

                    if (!taskApplyEdits.Result.success)
                    {
                        return new Tuple<bool, string>(false, "Could not synchronize features.");
                    }
                    MainModule.Log.Info("Synchronized features.");

                    //////4. Get all the new project layers extents, need them for the visibility object, ~*~*Asynchronous call 4*~*~
                    cp.Value += 1;
                    // Returns a status string and three envelopes; any status other than exactly
                    // "ok" stops the chain here.
                    Task<(string result, Envelope dash, Envelope searcher, Envelope extfull)> taskGetAllEnvelopes = GeodataLibrary.GetAllEnvelopesAsync(dctProjDashboardProjects, dctSearcherProjects, cp);
                    await taskGetAllEnvelopes;
                    if (taskGetAllEnvelopes.Result.result != "ok")
                    {
                        return new Tuple<bool, string>(false, "Could not create visibility update object.");
                    }
                    MainModule.Log.Info("Created visibility update object.");

                    Envelope envDashExtent = taskGetAllEnvelopes.Result.dash;
                    Envelope envSearcherExtent = taskGetAllEnvelopes.Result.searcher;
                    Envelope envFullExtent = taskGetAllEnvelopes.Result.extfull;
                    // Only the full extent is required at this point. The dashboard and searcher
                    // extents are checked later inside UpdateSeparateExtentsAsync.
                    if (envFullExtent == null)
                    {
                        return new Tuple<bool, string>(false, "Could not get the full extent.");
                    }
                    MainModule.Log.Info("Captured Full Extent.");

                    //////5. Update service definition with new full extent ~*~*Asynchronous call 5*~*~
                    Task<UpdateDefinitionResponse> taskUpdateServiceDef = UpdateServiceDefinitionAsync(portalSelected, envFullExtent, tokenDest, cp);
                    await taskUpdateServiceDef;

                    UpdateDefinitionResponse updateDefResponse = taskUpdateServiceDef.Result;
                    // A null response and a response carrying an error object are both treated as
                    // failure.
                    if (updateDefResponse == null || updateDefResponse.error != null)
                    {
                        return new Tuple<bool, string>(false, "Could not update the service definition.");
                    }
                    MainModule.Log.Info("Updated service definition.");

                    //////6. Update the applications with content-specific extents ~*~*Asynchronous call 6*~*~
                    Task<bool> taskUpdateSeparateExtents = UpdateSeparateExtentsAsync(portalSelected, MainModule.rimapProjectsWebMapItemId,
                        MainModule.rimapSearcherAppItemID, MainModule.rimapSearcherWebMapItemId, envDashExtent, envSearcherExtent, envFullExtent, cp);
                    await taskUpdateSeparateExtents;

                    // This result is true only when both the projects web map and the searcher web
                    // app extents were written; the searcher web map outcome is not counted.
                    if (!taskUpdateSeparateExtents.Result)
                    {
                        return new Tuple<bool, string>(false, "Could not update the content extents.");
                    }
                    MainModule.Log.Info("Updated Content Extents.");

                    return new Tuple<bool, string>(true, "Content synchronized.");
                }
                return new Tuple<bool, string>(false,"zip file error");
            }
            catch (Exception e)
            {
                // Any exception thrown by the steps becomes a false tuple carrying the exception
                // message; the finally block still runs afterwards.
                MainModule.Log.Error("An error caught on SynchronizeUpdateContentAsync(): " + e);
                return new Tuple<bool, string>(false, e.Message);
            }
            finally
            {
                // The export file is removed whether synchronization succeeded, failed or threw,
                // once a path has been recorded.
                if (!string.IsNullOrEmpty(sExportFileName))
                {
                    File.Delete(sExportFileName);
                    MainModule.Log.Debug("======Publish Export file deleted");
                }
            }
        }
        #endregion
        #region Dashboard and Portal Stuff

        ///// <summary>
        ///// Get the id and name of the RiMAP folder in the signed-in user's content.
        ///// </summary>
        ///// <param name="portal"></param>
        ///// <returns></returns>
        internal static async Task<Tuple<string, string>> GetFolderIdAsync(ArcGISPortal portal)
        {
            // Returns (folder id, folder name) for the first folder in the signed-in user's
            // content whose name equals "RiMAP" exactly, using a case-sensitive comparison. If no
            // folder matches or an error occurs, both values are empty strings.
            MainModule.Log.Info(".Get Folder Id Async. 'RiMAP' folder");
            string folderid = string.Empty;
            string foldername = string.Empty;
            try
            {
                await QueuedTask.Run(async () =>
                {
                    string username = portal.GetSignOnUsername();
                    Task<PortalUserContent> getUserContent = portal.GetUserContentAsync(username);
                    await getUserContent;
                    IEnumerable<PortalFolder> folders = getUserContent.Result.PortalFolders;

                    // Only the first matching folder is taken; any later duplicates with the same
                    // name are ignored.
                    foreach (PortalFolder f in folders)
                    {
                        if (f.Name == "RiMAP")
                        {
                            folderid = f.ID;
                            foldername = f.Name;
                            break;
                        }
                    }
                });

            }
            catch (Exception e)
            {
                MainModule.Log.Error("Error caught on Module1.GetFolderIdAsync(): " + e);
            }
            MainModule.Log.Info("_Get Folder Id Async_ done. Folder ID: "+ folderid);
            return new Tuple<string,string>(folderid, foldername);
        }

        /// <summary>
        /// Create a folder in the signed-in user's portal content
        /// </summary>
        /// <param name="portal"></param>
        /// <param name="name">The title of the new folder</param>
        /// <param name="token"></param>
        /// <returns></returns>
        internal static async Task<CreateFolderResponse> CreateFolder(ArcGISPortal portal, string name, string token, CancelableProgressor cp, ILog log)
        {
            // Posts to the portal's REST createFolder endpoint for the signed-in user. The result
            // is the deserialized CreateFolderResponse, or null when the status is not OK, the
            // body is missing, or an exception is caught.
            log.Info(".Create Folder.");
            CreateFolderResponse response = null;
            try
            {
                await QueuedTask.Run(() =>
                {
                    cp.Value += 1;
                    string user = portal.GetSignOnUsername();
                    EsriHttpClient client = new EsriHttpClient();

                    // The URL is built from the portal URI followed by the sharing/rest path, with
                    // the username taken from the portal sign-on.
                    string url = $"{portal.PortalUri.ToString()}/sharing/rest/content/users/{user}/createFolder";

                    // Sent as form fields: f=json asks for a JSON reply, title names the new
                    // folder, and token authorizes the call.
                    HttpContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("f", "json"),
                        new KeyValuePair<string, string>("title", name),
                        new KeyValuePair<string, string>("token", token)
                    });

                    EsriHttpResponseMessage result = client.Post(url, content);
                    if (result.StatusCode == System.Net.HttpStatusCode.OK && result.Content != null)
                    {
                        // The body is read synchronously with .Result because the code is already
                        // running inside the queued task.
                        string json = result.Content.ReadAsStringAsync().Result;
                        log.Debug("folder result: " + json);

                        response = JsonConvert.DeserializeObject<CreateFolderResponse>(json);
                    }
                    else
                    {
                        log.Error("HTTP response: " + response?.ToString());
                    }
                }, cp);
            }
            catch (Exception e)
            {
                log.Error("Error caught while Creating folder: " + e);
                return response;
            }
            log.Info("_Create Folder_done ");
            return response;
        }


        /// <summary>
        /// Query the full portal Url to see if the map user has publishing privileges.
        /// </summary>
        /// <param name="portal">Query this full portal Url.</param>
        /// <returns>Is the signed-in user allowed to publish on the back end?</returns>
        internal static async Task<bool> UserCanPublishAsync(ArcGISPortal portal)
        {
            // The result is true as soon as the portal info JSON contains user.username. No
            // privilege field is read, so this reports a signed-in user rather than checking
            // specific rights.
            bool bCanPublish = false;
            var log = MainModule.Log;
            try
            {
                await QueuedTask.Run(async () =>
                {
                    log.Info($".User Can Publish. {portal.PortalUri.ToString()}");
                    Task<JsonWrapper> getPortalInfo = portal.GetPortalInfoAsync();
                    await getPortalInfo;
                    // If the portal info has no "user" entry, json["user"] is null and indexing it
                    // throws a NullReferenceException. The first catch below turns that into
                    // false.
                    JObject json = JObject.Parse(getPortalInfo.Result.RawJson);

                    log.Debug("A user is signed in: "+ json["user"]["username"]);
                    bCanPublish = true;
                    
                });
            }
            catch (NullReferenceException e)
            {
                log.Error("No user data was found. Portal is most likely not signed in.");
                bCanPublish = false;
            }
            catch (HttpRequestException e)
            {
                log.Error("Error caught on User Can Publish: " + e);
                // Other errors are rethrown as new exceptions whose message is the full text of
                // the original exception, so callers must handle them.
                throw new HttpRequestException(e.ToString());
            }
            catch (Exception e)
            {
                log.Error("Error caught on User Can Publish: " + e);
                throw new Exception(e.ToString());
            }

            log.Info("_User Can Publish_done");
            return bCanPublish;
        }


        ///// <summary>
        ///// Read the project ids listed in the Project List expression of the project dashboard.
        ///// </summary>
        ///// <param name="portal">Portal being examined.</param>
        ///// <param name="itemId">The 32-character Portal ID of the dashboard.</param>
        ///// <returns></returns>
        internal static async Task<string[]> CheckStatusDashInProjectDash(ArcGISPortal portal, string itemId, ILog log)
        {
            // Reads the dashboard item's JSON and returns the ids listed in the Arcade expression
            // of its "Project List" list widget. On any failure it returns an empty array.
            log.Info("..~~Check Status Dash in Project Dash~~..");
            string[] projectIds = new string[0];
            string sDashboardItemId = itemId;
            

            string arcadeExp = string.Empty;

            try
            {
                
                // This overload of GetItemData takes no progressor. An empty string means the item
                // data could not be read.
                Task<string> getItemData = GetItemData(portal, sDashboardItemId, log);
                await getItemData;
                if (getItemData.Result == string.Empty)
                {
                    return projectIds;
                }

                JObject projDashboard = JObject.Parse(getItemData.Result);
                // If several widgets match, the last matching widget's expression is kept.
                foreach (JToken widget in projDashboard.SelectToken("widgets"))
                {
                    if (
                       widget["type"].ToString() == "listWidget" && widget["name"].ToString() == "Project List")
                    {
                        arcadeExp = widget["expression"].ToString();
                        
                    }
                }
                
                // Takes the text between the first '[' and the following ']', strips quotes and
                // braces, and splits on commas. For example, slist = ["{A}","{B}"] gives
                // {A}","{B}, then {A},{B}, then A,B, and finally ["A","B"]. An empty [] yields one
                // empty string. An expression with no '[' (including no matching widget) throws
                // here and is caught, so the empty array is returned.
                projectIds = arcadeExp.Split('[')[1].Split(']')[0].Replace("\"", "").Replace("{", "").Replace("}", "").Split(',');

                
            }
            catch (Exception e)
            {
                log.Error("Error caught while parsing Dashboard item: " + e);
            }
            log.Info("__~~Check Status Dash in Project Dash~~__done");
            return projectIds;
        }


        ///// <summary>
        ///// Update the project dashboard with project colours and arcade expression.
        ///// 
        ///// </summary>
        ///// <param name="portal">Portal to update.</param>
        ///// <param name="itemId">AGO item identifier for the Project Dashboard.</param>
        ///// <param name="cp">CancelableProgressor to use for this update operation.</param>
        ///// <param name="log">Logger.</param>
        ///// <returns></returns>
        internal static async Task<bool> UpdateDashboardWidgetsAsync(ArcGISPortal portal, string itemId, ObservableCollection<ProjectStatusVisDM> PSV,
            CancelableProgressor cp, ILog log)
        {
            // Rewrites the dashboard item: it recolours the charts and replaces the project list
            // in the Arcade expression, then posts the modified JSON back as the item's text. It
            // returns false when there is no signed-in user, the item data is unreadable, or the
            // update reports failure.
            log.Info("..~~Update Dashboard Widgets Async~~..");
            bool sResult = false;

            try
            {
                string user = string.Empty;
                string destToken = string.Empty;
                await QueuedTask.Run(() =>
                {
                    user = portal.GetSignOnUsername();
                    destToken = portal.GetToken();
                }, cp);
                // An empty username is taken to mean nobody is signed in, so nothing is read or
                // posted.
                if (user == string.Empty)
                {
                    return false;
                }
                log.Debug("get dashboard item data...");
                Task<string> getItemData = GetItemData(portal, itemId, cp, log);
                await getItemData;
                if (getItemData.Result == string.Empty)
                {
                    return false;
                }

                JObject dashboardItemData = JObject.Parse(getItemData.Result);

                // The template JObject is modified in place and returned by
                // UpdateDashboardItemDataAsync.
                Task<JObject> updateDashboard = UpdateDashboardItemDataAsync(dashboardItemData, PSV, cp);
                await updateDashboard;
                if (updateDashboard.Result != null)
                {
                    // The update call sends the whole dashboard JSON as the "text" form field,
                    // replacing the item's stored data.
                    var clientdata = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("text", JsonConvert.SerializeObject(updateDashboard.Result)) };

                    Task<UpdateItemResponse> updateItem = UpdateItem(portal, clientdata, user, itemId, destToken);
                    await updateItem;

                    UpdateItemResponse response = updateItem.Result;

                    if (!response.success)
                    {
                        // This reads response.error.message, so it assumes an unsuccessful
                        // response carries an error object.
                        log.Debug("Update item was not a success: Error message: " + response.error.message);
                        return false;
                    }
                }

                // True is also returned when the modified JSON is null and nothing was posted.
                sResult = true;
                return sResult;
            }
            catch (Exception ex)
            {
                log.Warn("Exception caught on Update Colour Scheme: " + ex);
            }

            log.Info("__~~Update Colour Scheme Async~~__done");
            return sResult;
        }

        
        ///// <summary>
        ///// The main extent synchronization method. Here we update the Webmap extent and the Searcher extent. Each can have smaller AOIs captured.
        ///// The Dashboard will keep an AOI based on the master full AOI.
        ///// </summary>
        ///// <param name="portal"></param>
        ///// <param name="projectsWebMapItemId"></param>
        ///// <param name="searcherWebAppItemId"></param>
        ///// <param name="searcherWebMapItemId"></param>
        ///// <param name="envDash"></param>
        ///// <param name="envSearcher"></param>
        ///// <param name="envFull"></param>
        ///// <param name="cp"></param>
        ///// <returns>Were all extents successfully updated? Return True if so.</returns>
        internal static async Task<bool> UpdateSeparateExtentsAsync(ArcGISPortal portal, string projectsWebMapItemId, string searcherWebAppItemId, string searcherWebMapItemId,
            Envelope envDash, Envelope envSearcher, Envelope envFull, CancelableProgressor cp)
        {
            // Writes the dashboard extent into the projects web map, and the searcher extent into
            // both the searcher web app and the searcher web map. The three updates run one after
            // another.
            MainModule.Log.Info("...Update Seperate Extents Async...");
            bool bResult = false;
            cp.Value += 1;
            try
            {
                // A null dashboard extent ends the method with false at this point, before the
                // fallback substitution below is reached.
                if (envDash == null)
                {
                    return false;
                }
                int updatedExtentCount = 0;
                string user = string.Empty;

                await QueuedTask.Run(()=> {
                    user = portal.GetSignOnUsername();
                });

                if (envDash == null) {envDash = envFull;}
                // A missing searcher extent falls back to the full extent, so the searcher items
                // are still given a valid area.
                if (envSearcher == null) { envSearcher = envFull; }

                ////the webmap for project data management
                Task<bool> taskUpdateWebmapExtent = UpdateAnExtentAsync(ItemType.Webmap, envDash, portal, user, projectsWebMapItemId, cp, MainModule.Log);
                await taskUpdateWebmapExtent;

                if (taskUpdateWebmapExtent.Result)
                {
                    updatedExtentCount += 1;
                    MainModule.Log.Info("Map extent updated.");
                }

                //the searcher web app
                Task<bool> taskUpdateWebAppExtent = UpdateAnExtentAsync(ItemType.WebApp, envSearcher, portal, user, searcherWebAppItemId, cp, MainModule.Log);
                await taskUpdateWebAppExtent;

                if (taskUpdateWebAppExtent.Result)
                {
                    updatedExtentCount += 1;
                    MainModule.Log.Info("Searcher App extent updated.");
                }

                // Success requires exactly the two counted updates: the projects web map and the
                // searcher web app.
                if (updatedExtentCount == 2)
                {
                    MainModule.Log.Debug("_flag = 2. All Extents up-to-date.");
                    bResult = true;
                }
                

                //the webmap in the Point Cloud Searcher
                Task<bool> taskUpdateSearcherWebmapExtent = UpdateAnExtentAsync(ItemType.Webmap, envSearcher, portal, user, searcherWebMapItemId, cp, MainModule.Log);
                await taskUpdateSearcherWebmapExtent;

                if (taskUpdateSearcherWebmapExtent.Result)
                {
                    MainModule.Log.Info("Searcher Map extent updated.");
                }
            }
            catch (Exception e)
            {

                // Any exception makes the whole method report false, even if some extents had
                // already been written to the portal.
                MainModule.Log.Error("Error caught on Update Extents Async2: " + e);
                return false;
            }

            MainModule.Log.Info("__Update Extents Async2__ done " + bResult.ToString());
            return bResult;
        }


        /// <summary>
        /// Builds the list of shown project GlobalIds, sets chart colour arrays on three named
        /// serial chart widgets, and swaps the ids inside the "Project List" Arcade expression. It
        /// returns the same template object it was given after modifying it, or an empty JObject if
        /// an error is caught.
        /// </summary>
        private static async Task<JObject> UpdateDashboardItemDataAsync(JObject dashboardItemDataTemplate, ObservableCollection<ProjectStatusVisDM> PSV, CancelableProgressor cp)
        {
            JObject result = new JObject();
            try
            {
                MainModule.Log.Info("..~~Update Dashboard Graph Colours~~..");
                cp.Message =  "Updating web applications...";
                cp.Value += 1;
                //Change the deep dive graphs (3) using serial numbers as the category field.

                List<string> slist = new List<string>();

                foreach (ProjectStatusVisDM project in PSV)
                {
                    MainModule.Log.Debug("for project in PSV...status? "+ project.Show_statusdash);
                    // Only projects flagged for the status dashboard are listed.
                    if (project.Show_statusdash)
                    {
                        // The id format depends on PortalType. On "AGOL", braces and spaces are
                        // removed; on "Enterprise", the id is wrapped in braces. Any other
                        // PortalType value adds nothing to the list.
                        if (MainModule.PortalType == "AGOL")
                        {
                            slist.Add(project.GlobalId.Replace("{", "").Replace("}", "").Replace(" ", ""));
                        }
                        if (MainModule.PortalType == "Enterprise")
                        {
                            slist.Add("{" + project.GlobalId + "}");
                        }
                    }
                }

                string statusProjListstring = string.Empty;
                if (slist.Count>0)
                {
                    // Joins with "," between ids, so ["a","b"] becomes a","b. The outer quotes are
                    // added when the string is inserted into the expression below, giving "a","b".
                    statusProjListstring =  string.Join("\",\"", slist);
                }

                MainModule.Log.Debug("status proj list string: "+ statusProjListstring);


                // The serial number colour list is used only on the operating hours chart; the
                // trajectory colour list is used on the other two charts.
                List<Dictionary<string, string>> colorSerialNumList = await UtilitiesLibrary.CreateSerialNumColorList(cp);
                List<Dictionary<string, string>> colorList = await UtilitiesLibrary.CreateProjectTrajColorList(cp);
                

                //Update chart serial number colours
                foreach (JToken widget in dashboardItemDataTemplate.SelectToken("widgets"))
                {
                    if (widget["type"].ToString() == "serialChartWidget")
                    {
                        if (widget["name"].ToString()== "Serial Number Operating Hours") 
                            {
                                // The whole colors array under the widget's category is replaced,
                                // not merged with existing entries.
                                widget["category"]["colors"] = JArray.FromObject(colorSerialNumList);
                            }

                        if (widget["name"].ToString() == "Scan Time Per Record")
                        {
                            widget["category"]["colors"] = JArray.FromObject(colorList);
                        }



                        if (widget["name"].ToString() == "Ave Altitude Per Record")
                        {
                            widget["category"]["colors"] = JArray.FromObject(colorList);
                        }
                    }

                    if (widget["type"].ToString() == "listWidget" && widget["name"].ToString() == "Project List")
                    {
                        string expstr = widget["expression"].ToString();

                        
                        // Splitting on "slist = [" and "]" with empty entries removed makes
                        // parsed[1] the text inside the list brackets. For example, var slist =
                        // ["x","y"]; return ... gives parsed[1] = "x","y". This relies on some
                        // text appearing before "slist = [".
                        string[] splits = { "slist = [", "]" };
                        string[] parsed = expstr.Split(splits, StringSplitOptions.RemoveEmptyEntries);

                        string sProjBlock = parsed[1];

                        // The old block is used as a regular expression pattern, so any characters
                        // in it that have regex meaning are interpreted as regex syntax. Every
                        // match is replaced by the quoted new list; an empty list becomes "".
                        string updatedExp = Regex.Replace(expstr,sProjBlock,"\""+statusProjListstring+"\"");
                        MainModule.Log.Debug("111       updated Arcade: " + updatedExp);
                        widget["expression"] = updatedExp;
                    }

                    // This is assigned on every iteration, so result ends up as the modified
                    // template. If there are no widgets at all, result stays the new empty
                    // JObject.
                    result = dashboardItemDataTemplate;
                    }
            }
            catch (Exception ex)
            {
                MainModule.Log.Warn("An error was caught while updating the Dashboard item data for colour templates: " + ex);
            }
            return result;
        }

        ///// <summary>
        ///// Updates the web map or web app extent to agree with AOI captured from the publishing tools.
        ///// </summary>
        ///// <param name="type">ItemType as either webmap or webapp</param>
        ///// <param name="extentWmas"></param>
        ///// <param name="portal"></param>
        ///// <param name="user"></param>
        ///// <param name="itemId"></param>
        ///// <returns></returns>
        internal static async Task<bool> UpdateAnExtentAsync(ItemType type, Envelope extentWmas, ArcGISPortal portal, string user, string itemId, CancelableProgressor cp, ILog log)
        {
            // Reads an item's JSON, overwrites the four bounds of its extent with the given
            // envelope, and posts the JSON back. It returns true only if that update succeeds, and
            // false on empty data, an unsuccessful update or any exception.
            string destToken;
            try
            {
                log.Info($"..~~UpdateExtent Async~~.. for item type: {type.ToString()} itemId {itemId} ");
                SpatialReference sref = SpatialReferenceBuilder.CreateSpatialReference(4326);

                destToken = string.Empty;
                
                await QueuedTask.Run(() => {
                    destToken = portal.GetToken();
                }, cp);
                
                // An empty string from GetItemData means the item could not be read, so no update
                // is attempted.
                Task<string> getItemData = GetItemData(portal,itemId, cp, log);
                await getItemData;
                if (getItemData.Result == string.Empty)
                {
                    return false;
                }

                JObject destWebmap = JObject.Parse(getItemData.Result);
                JToken targetExtent;

                // The extent's location depends on the item kind. A web map uses
                // initialState.viewpoint.targetGeometry, a web app uses map.mapOptions.extent, and
                // any other type uses initialExtent. If that path is missing, indexing into null
                // throws and the catch returns false.
                switch (type)
                {
                    case ItemType.Webmap:
                        targetExtent = destWebmap["initialState"]["viewpoint"]["targetGeometry"];
                        break;

                    case ItemType.WebApp:
                        targetExtent = destWebmap["map"]["mapOptions"]["extent"];
                        break;

                    default:
                        targetExtent = destWebmap["initialExtent"];
                        break;
                }


                // Only the four coordinates are written. The envelope values go in as they are,
                // and any spatial reference already stored with the target extent is left
                // untouched.
                targetExtent["xmin"] = extentWmas.XMin;
                targetExtent["ymin"] = extentWmas.YMin;
                targetExtent["xmax"] = extentWmas.XMax;
                targetExtent["ymax"] = extentWmas.YMax;

                // The complete modified item JSON is sent as the "text" field, replacing the
                // item's stored data.
                var clientdata = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("text", JsonConvert.SerializeObject(destWebmap)) };
                Task<UpdateItemResponse> updateItem = UpdateItem(portal, clientdata, user, itemId, destToken);
                await updateItem;

                UpdateItemResponse response = updateItem.Result;

                if (!response.success)
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                log.Error("UpdateAnExtentAsync(): " + e);
                return false;
            }
        }
        /// <summary>
        /// Sets the same three chart colour arrays as UpdateDashboardItemDataAsync but leaves the
        /// Arcade project list alone. It returns the modified template, or an empty JObject if an
        /// error is caught.
        /// </summary>
        private static async Task<JObject> UpdateDashboardGraphColoursAsync(JObject dashboardItemDataTemplate, CancelableProgressor cp)
        {
            JObject result = new JObject();
            try
            {
                MainModule.Log.Info("..~~Update Dashboard Graph Colours~~..");
                
                //Change the deep dive graphs (3) using serial numbers as the category field.


                List<Dictionary<string, string>> colorSerialNumList = await UtilitiesLibrary.CreateSerialNumColorList(cp);
                List<Dictionary<string, string>> colorList = await UtilitiesLibrary.CreateProjectTrajColorList(cp);


                //Update chart serial number colours
                foreach (JToken widget in dashboardItemDataTemplate.SelectToken("widgets"))
                {
                    // Only serial chart widgets whose names match exactly are recoloured; all
                    // other widgets are passed through unchanged.
                    if (widget["type"].ToString() == "serialChartWidget")
                    {
                        if (widget["name"].ToString() == "Serial Number Operating Hours")
                        {
                            widget["category"]["colors"] = JArray.FromObject(colorSerialNumList);
                        }

                        if (widget["name"].ToString() == "Scan Time Per Record")
                        {
                            widget["category"]["colors"] = JArray.FromObject(colorList);
                        }



                        if (widget["name"].ToString() == "Ave Altitude Per Record")
                        {
                            widget["category"]["colors"] = JArray.FromObject(colorList);
                        }
                    }
                }
                // The result is assigned once after the loop, so a template with no widgets is
                // still returned, unchanged.
                result = dashboardItemDataTemplate;
            }
            catch (Exception ex)
            {
                MainModule.Log.Warn("An error was caught while updating the Dashboard item data for colour templates: " + ex);
            }
            return result;
        }
        #endregion

    }
}
