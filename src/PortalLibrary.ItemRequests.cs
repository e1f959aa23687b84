/*
 * Sends REST requests to an ArcGIS portal and to the feature service whose URL is stored in the
 * settings. The operations are: adding to a layer definition, updating the service extent,
 * uploading a file, applying uploaded edits, updating and delete-protecting items, reading item
 * data, and deleting folder content. The methods share MainModule.HttpClient (EsriHttpClient in
 * some), MainModule.Log and item IDs held on MainModule. Portal tokens and user names come from
 * the portal inside QueuedTask.Run, and each request sends them as a form field. Error handling
 * differs by method: some log and return null or an empty string, while others log and throw a
 * generic Exception whose message names the failed operation.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Portal;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Internal.Mapping;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace RiMAP
{
    internal partial class PortalLibrary
    {
        /// <summary>
        /// Posts updateLayerDefinitionParams to the admin addToDefinition endpoint of layer
        /// layerIndex. Returns the parsed reply, or null when the status is not 200 or when any
        /// exception occurs; exceptions are logged and never reach the caller.
        /// </summary>
        internal static async Task<UpdateDefinitionResponse> UpdateLayerDefinitionAsync(ArcGISPortal portal, int layerIndex, JObject updateLayerDefinitionParams, CancelableProgressor cp)
        {
            var log = MainModule.Log;
            MainModule.Log.Info("...Updating layer definition...");           
            UpdateDefinitionResponse response = null;

            // Advances the progressor one step before any request, so the step is counted even
            // when the call later fails.
            cp.Value += 1;
            cp.Message = "Updating layer definition...";
            try
            {
                string user = string.Empty;
                string destToken = string.Empty;
                // The progressor is passed to QueuedTask.Run, so the token lookup runs under its
                // cancellation; a cancel throws here and lands in the catch below.
                await QueuedTask.Run(() =>
                {
                    user = portal.GetSignOnUsername();
                    destToken = portal.GetToken();
                }, cp);

                // Example: a setting of ".../rest/services/X/FeatureServer" with layerIndex 3
                // gives ".../rest/admin/services/X/FeatureServer/3/addToDefinition/". Replace
                // changes every occurrence of the segment, not just the first.
                var requestUrl = $@"{Properties.Settings.Default.RiMAP_FeatureService_Url.Replace(@"/rest/services/", @"/rest/admin/services/")}/{layerIndex}/addToDefinition/";

                // The definition JObject is serialized to a single form field, and the token
                // travels in the body rather than in the query string.
                HttpContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("f","json"),
                    new KeyValuePair<string, string>("addToDefinition", JsonConvert.SerializeObject(updateLayerDefinitionParams)),
                    new KeyValuePair<string, string>("token", destToken)
                });
                log.Debug($"DEfinition params: {JsonConvert.SerializeObject(updateLayerDefinitionParams)} ");
                log.Debug($"REquest url: {requestUrl}");
  
                HttpResponseMessage httpResponse = await MainModule.HttpClient.PostAsync(requestUrl, content);
                // Any non-200 status, or a 200 with no content, skips parsing and leaves response
                // null.
                if (httpResponse.StatusCode == HttpStatusCode.OK && httpResponse.Content != null)
                {
                    MainModule.Log.Debug($"Status returned OK and httpResponse content != null");
                    var taskGetResponse = httpResponse.Content.ReadAsStringAsync();
                    // The read task is awaited first, so the later .Result only reads a completed
                    // task and does not block.
                    await taskGetResponse;
                    string resultResponse = taskGetResponse.Result;
                    MainModule.Log.Debug($"task response Content returned : {resultResponse}");
                    response = JsonConvert.DeserializeObject<UpdateDefinitionResponse>(resultResponse);
                }
            }
            catch (Exception e)
            {
                log.Error("Error caught on UpdateLayerDefinitionAsync: " + e?.ToString());
            }
            return response;
        }

        /// <summary>
        /// Requests delete protection for five fixed items, plus the status dashboard when its ID
        /// is set. Failure messages are joined into one string, one line per failed item. Returns
        /// (true, summary) only when every call succeeded; otherwise returns false with the
        /// messages gathered.
        /// </summary>
        private static Tuple<bool, string> ProtectItems(ArcGISPortal portal, string user, string token)
        {
            MainModule.Log.Debug("...Protect Items...");
            string response = string.Empty;
            try
            {
                // ProtectItem returns null on a non-200 reply or a thrown error. Reading .success
                // on null throws, and the catch then returns false with only the messages
                // collected before that item.
                UpdateItemResponse protectionResponse = ProtectItem(portal, user, MainModule.rimapFeatureServiceItemId, token);
                if (!protectionResponse.success)
                {
                    response = response + $"Could not protect RiMAP Feature Service item. Error message:{protectionResponse.error.message}\n";
                }

                UpdateItemResponse protectionResponse1 = ProtectItem(portal, user, MainModule.rimapProjectsWebMapItemId, token);
                if (!protectionResponse1.success)
                {
                    response = response + $"Could not protect Web Map item. Error message: {protectionResponse1.error.message}\n";
                }

                UpdateItemResponse protectionResponse3 = ProtectItem(portal, user, MainModule.rimapSearcherWebMapItemId, token);
                if (!protectionResponse3.success)
                {
                    response = response + $"Could not protect Web Map item. Error message: {protectionResponse3.error.message}\n";
                }

                UpdateItemResponse protectionResponse2 = ProtectItem(portal, user, MainModule.rimapDashboardItemID, token);
                if (!protectionResponse2.success)
                {
                    response = response + $"Could not protect Dashboard item. Error message: {protectionResponse2.error.message}\n";
                }

                UpdateItemResponse protectionResponse4 = ProtectItem(portal, user, MainModule.rimapSearcherAppItemID, token);
                if (!protectionResponse4.success)
                {
                    response = response + $"Could not protect Searcher App item. Error message: {protectionResponse4.error.message}\n";
                }

                // The status dashboard is optional: an empty ID skips its request, so it neither
                // adds a message nor counts as a failure.
                if(MainModule.rimapStatusDashboardItemID != string.Empty)
                {
                    UpdateItemResponse protectionResponse5 = ProtectItem(portal, user, MainModule.rimapStatusDashboardItemID, token);
                    if (!protectionResponse5.success)
                    {
                        response = response + $"Could not protect Searcher App item. Error message: {protectionResponse5.error.message}\n";
                    }
                }
                
                MainModule.Log.Debug($"___Protect Items___done");
            }
            catch(Exception e)
            {
                MainModule.Log.Error("Error caught while adding delete protection: " + e?.ToString());
                return new Tuple<bool, string>(false, response);
            }
            
            // An empty message string is the only sign that every protection call succeeded.
            if(string.IsNullOrEmpty(response))
            {
                return new Tuple<bool, string>(true, "Delecte protection added to all items.");
            }
            else
            {
                return new Tuple<bool, string>(false, response);
            }
        }

        /// <summary>
        /// Synchronously POSTs to the item's /protect endpoint under the user's content path,
        /// blocking on the body read. Returns the parsed reply, or null on a non-200 status or any
        /// exception; errors are logged at debug level only.
        /// </summary>
        private static UpdateItemResponse ProtectItem(ArcGISPortal portal, string user, string itemId, string token)
        {
            UpdateItemResponse response = null;            
            try
            {              
                EsriHttpClient myClient = new EsriHttpClient();
                string portalUrl = $@"{portal.PortalUri}/sharing/rest/content/users/{user}/items/" + itemId + "/protect";
                MainModule.Log.Debug($"Protect item requesturl: {portalUrl}");
                HttpContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("f","json"),                      
                    new KeyValuePair<string, string>("token", token)
                });
                EsriHttpResponseMessage httpResponse = myClient.Post(portalUrl, content);
                if (httpResponse.StatusCode == HttpStatusCode.OK && httpResponse.Content != null)
                {               
                    response = JsonConvert.DeserializeObject<UpdateItemResponse>(httpResponse.Content.ReadAsStringAsync().Result);
                }
            }
            catch (Exception e)
            {
                MainModule.Log.Debug("ERROR in Protect Item: " + e?.ToString());
            }
            return response;
        }
        /// <summary>
        /// Uploads a file as multipart form data to the feature service's uploads endpoint and
        /// returns the parsed upload reply. A non-success status returns null without the
        /// completion log. Any exception, including a missing file or a body that is not JSON, is
        /// logged and rethrown as "Upload failed.".
        /// </summary>
        internal static async Task<UploadResponse> UploadAsync(string filePath, string token, CancelableProgressor cp)
        {
            var log = MainModule.Log;
            log.Debug($"...Upload file Async filename..." + filePath);           
            UploadResponse response = null;
            string resultResponse = string.Empty;
            try
            {
                cp.Value += 1;
                var requestUrl = Properties.Settings.Default.RiMAP_FeatureService_Url + "/uploads/upload";
                var fileName = Path.GetFileName(filePath);
              
                using (var content = new MultipartFormDataContent())
                {
                    // The f, token and description fields go in as separate string parts ahead of
                    // the file part.
                    var formData = new[]
                                    {
                                        new KeyValuePair<string, string>("f","json"),
                                        new KeyValuePair<string, string>("token", token),
                                        new KeyValuePair<string, string>("description", "RiMAP content upload")
                                    };
                    foreach (var item in formData)
                    {
                        content.Add(new StringContent(item.Value), item.Key);
                    }

                    // File.OpenRead throws if the path does not exist; the generic catch turns
                    // that into "Upload failed.".
                    var fileContent = new StreamContent(File.OpenRead(filePath));
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    // Only the file name, without its directory, is sent as the part's file name.
                    content.Add(fileContent, "file", fileName);

                    var httpResponse = await MainModule.HttpClient.PostAsync(requestUrl, content);
                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        return null;
                    }
                    // Only 200 is parsed; another 2xx status passes the check above but leaves
                    // response null.
                    if (httpResponse.StatusCode == HttpStatusCode.OK && httpResponse.Content != null)
                    {
                        resultResponse = httpResponse.Content.ReadAsStringAsync().Result;                        
                        response = JsonConvert.DeserializeObject<UploadResponse>(resultResponse);                      
                    }
                }             
            }
            catch(Newtonsoft.Json.JsonReaderException e)
            {
                log.Error("Error on Upload Async. Https response Json cannot be read: " + e);
                // The raw body is logged next to the exception so the unreadable reply can be
                // inspected.
                log.Error(resultResponse);
                throw new Exception("Upload failed.");
            }
            catch (Exception e)
            {
                log.Error("Error on Upload Async. " + e?.ToString());
                throw new Exception("Upload failed.");
            }
            log.Info("___Upload file Async filename___done");
            return response;
        }

        /// <summary>
        /// Sets the feature service's initial extent to env through the admin updateDefinition
        /// endpoint and returns the parsed reply. A null env returns null with no request, but the
        /// progressor step is still counted. A non-200 status also returns null. Any exception is
        /// logged and rethrown as "Could not update service definition.".
        /// </summary>
        internal static async Task<UpdateDefinitionResponse> UpdateServiceDefinitionAsync(ArcGISPortal portal, Envelope env, string destToken, CancelableProgressor cp)
        {
            var log = MainModule.Log;
            MainModule.Log.Info("...Updating service definition...");
            
            UpdateDefinitionResponse response = null;

            var resultResponse = string.Empty;
            cp.Value += 1;

            try
            {
                if (env == null)
                {
                    return response;
                }

                var spatRef = new SpatRef();
                // The extent is labelled with this fixed spatial reference, and env's coordinates
                // are copied unchanged, so the server reads them in that reference.
                spatRef.wkid = 102100;
                spatRef.latestWkid = 3857;
                var serviceDefinitionParams = new UpdateServiceDefinitionParameters();
                serviceDefinitionParams.initialExtent.xmin = env.XMin;
                serviceDefinitionParams.initialExtent.ymin = env.YMin;
                serviceDefinitionParams.initialExtent.xmax = env.XMax;
                serviceDefinitionParams.initialExtent.ymax = env.YMax;                
                serviceDefinitionParams.initialExtent.spatialReference = spatRef;

                var jsonParams = JsonConvert.SerializeObject(serviceDefinitionParams);
                log.Debug($"update service def params: {jsonParams}");

                // Example: ".../rest/services/X/FeatureServer" becomes
                // ".../rest/admin/services/X/FeatureServer/updateDefinition/".
                var requestUrl = $@"{Properties.Settings.Default.RiMAP_FeatureService_Url.Replace(@"/rest/services/", @"/rest/admin/services/")}/updateDefinition/";

                HttpContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("f","json"),
                    new KeyValuePair<string, string>("updateDefinition", jsonParams),
                    new KeyValuePair<string, string>("token", destToken)
                });

                HttpResponseMessage httpResponse = await MainModule.HttpClient.PostAsync(requestUrl, content);
                if (httpResponse.StatusCode == HttpStatusCode.OK && httpResponse.Content != null)
                {
                    var taskGetResponse = httpResponse.Content.ReadAsStringAsync();
                    await taskGetResponse;
                    resultResponse = taskGetResponse.Result;
                    response = JsonConvert.DeserializeObject<UpdateDefinitionResponse>(resultResponse);                  
                }
            }
            catch(Newtonsoft.Json.JsonReaderException e)
            {
                // Logs the raw body rather than the exception, so the message shows what the
                // server actually returned.
                log.Error("Error on Update Service Defintion. Https response Json cannot be read: " + resultResponse);
                throw new Exception("Could not update service definition.");
            }
            catch (Exception e)
            {
                log.Error("Error caught on UpdateServiceDefinitionAsync: " + e?.ToString());
                throw new Exception("Could not update service definition.");
            }
            return response;
        }

        /// <summary>
        /// Applies previously uploaded edits, named by editsUploadId, to the service at url. It
        /// returns a response whose only field is success. A non-200 status, or an empty result
        /// array, returns null. Any exception, including a body that cannot be read as a JSON
        /// array, is logged and rethrown as "Could not apply edits to feature service.".
        /// </summary>
        private static async Task<ApplyEditsBasicResponse> ApplyEditsAsync(string url, string editsUploadId, string token, CancelableProgressor cp)
        {
            var log = MainModule.Log;
            log.Info(".Apply Edits Async.");
            
            ApplyEditsBasicResponse response = null;
            cp.Value += 1;
            var resultResponse = string.Empty;

            try
            {
                string requestUrl = url + "/applyEdits";
                log.Debug("request url: " + requestUrl);
                log.Debug("editsUploadId: " + editsUploadId);
                // rollbackOnFailure=true asks the server to apply all edits or none.
                // useGlobalIds=true makes features match by GlobalID instead of ObjectID.
                HttpContent httpContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("editsUploadId", editsUploadId),
                    new KeyValuePair<string, string>("returnEditMoment", "true"),
                    new KeyValuePair<string, string>("rollbackOnFailure", "true"),
                    new KeyValuePair<string, string>("useGlobalIds", "true"),
                    new KeyValuePair<string, string>("f","json"),
                    new KeyValuePair<string, string>("token", token)
                });
                HttpResponseMessage httpResponse = await MainModule.HttpClient.PostAsync(requestUrl, httpContent);

                bool success = true;
                if (httpResponse.StatusCode == HttpStatusCode.OK && httpResponse.Content != null)
                {
                    resultResponse = httpResponse.Content.ReadAsStringAsync().Result;                   
                    // The reply is read as an array of per-layer results, each of which may hold
                    // addResults, updateResults and deleteResults.
                    var editResult = JsonConvert.DeserializeObject<JArray>(resultResponse);
                    // An empty array sets success to false, but the response is only built in the
                    // else branch, so the caller gets null here rather than a false response.
                    if (editResult.IsNullOrEmpty())
                    {
                        success = false;
                    }
                    else
                    {
                        int errorCount = 0;
                        foreach (var editResultJToken in editResult)
                        {
                            if (editResultJToken["addResults"] != null)
                            {
                                // Casting a JSON boolean to string gives "False" or "True", so
                                // comparing against both "False" and "false" catches boolean and
                                // string values alike. Example: addResults
                                // [{success:true},{success:false}] adds 1 to errorCount.
                                var successList = ((JArray)editResultJToken["addResults"]).Select(m => (string)m.SelectToken("success")).ToList();
                                foreach (var successVal in successList)
                                {
                                    if (successVal.ToString() == "False" || successVal.ToString() == "false")
                                    {
                                        // Each failing entry logs its whole result array, so one
                                        // array with two failures is logged twice.
                                        log.Error(editResultJToken["addResults"]);
                                        errorCount++;
                                    }
                                }
                            }
                            if (editResultJToken["updateResults"] != null)
                            {
                                var successList = ((JArray)editResultJToken["updateResults"]).Select(m => (string)m.SelectToken("success")).ToList();
                                foreach (var successVal in successList)
                                {
                                    if (successVal.ToString() == "False" || successVal.ToString() == "false")
                                    {
                                        log.Error(editResultJToken["updateResults"]);
                                        errorCount++;
                                    }
                                }
                            }
                            if (editResultJToken["deleteResults"] != null)
                            {
                                var successList = ((JArray)editResultJToken["deleteResults"]).Select(m => (string)m.SelectToken("success")).ToList();
                                foreach (var successVal in successList)
                                {
                                    if (successVal.ToString() == "False" || successVal.ToString() == "false")
                                    {
                                        log.Error(editResultJToken["deleteResults"]);
                                        errorCount++;
                                    }
                                }
                            }
                        }

                        // A single failure in any layer or any result kind turns the whole call
                        // into a failure.
                        if (errorCount > 0)
                        {
                            success = false;
                        }

                        // all other result contain edit moment
                        if (success)
                        {
                            // The response is built from a literal JSON string, so per-edit
                            // results and the edit moment are not returned to the caller.
                            response = JsonConvert.DeserializeObject<ApplyEditsBasicResponse>(@"{ ""success"":""true"" }");
                        }
                        else
                        {
                            response = JsonConvert.DeserializeObject<ApplyEditsBasicResponse>(@"{ ""success"":""false"" }");
                            log.Error("sync Apply Edits Error caught. Check result above.");
                        }
                    }
                }
            }
            catch (Newtonsoft.Json.JsonSerializationException e)
            {
                log.Error("Error on Apply Edits. Https response Json cannot be read: " + resultResponse);
                throw new Exception("Could not apply edits to feature service.");
            }
            catch (Newtonsoft.Json.JsonReaderException e)
            {
                log.Error("Error on Apply Edits. Https response Json cannot be read: " + resultResponse);
                throw new Exception("Could not apply edits to feature service.");
            }
            catch (Exception e)
            {
                log.Error("ERROR in ApplyEdits: " + e?.ToString());
                throw new Exception("Could not apply edits to feature service.");
            }
            log.Info("_Apply Edits Async_ done");
            return response;
        }

        /// <summary>
        /// POSTs postData to the item's /update endpoint and returns the parsed reply, or null on a
        /// non-200 status. Errors are logged and rethrown as "Update failed.".
        /// </summary>
        internal static async Task<UpdateItemResponse> UpdateItem(ArcGISPortal portal, List<KeyValuePair<string, string>> postData, string user, string itemId, string token)
        {
            var log = MainModule.Log;
            log.Debug("..Update item..");
    
            UpdateItemResponse response = null;
            var resultResponse = string.Empty;

            try
            {
                string requestUrl = $@"{portal.PortalUri}/sharing/rest/content/users/{user}/items/" + itemId + "/update";

                // The f and token pairs are appended to the caller's own list. Passing the same
                // list again adds them a second time.
                postData.Add(new KeyValuePair<string, string>("f", "json"));
                postData.Add(new KeyValuePair<string, string>("token", token));

                HttpContent content = new FormUrlEncodedContent(postData);
                HttpResponseMessage httpResponse = await MainModule.HttpClient.PostAsync(requestUrl, content);

                if (httpResponse.StatusCode == HttpStatusCode.OK && httpResponse.Content != null)
                {
                    resultResponse = httpResponse.Content.ReadAsStringAsync().Result;
                    response = JsonConvert.DeserializeObject<UpdateItemResponse>(resultResponse);
                }
            }
            catch (Newtonsoft.Json.JsonReaderException e)
            {
                log.Error("Error on UpdateItem. Https error response cannot be read as json. " + resultResponse);
                throw new Exception("Update failed.");
            }
            catch(Exception e)
            {
                log.Error("Error on UpdateItem(): " + e?.ToString());
                throw new Exception("Update failed.");
            }
            return response;
        }

        /// <summary>
        /// Fetches an item's /data as pretty-printed JSON through EsriHttpClient, getting the token
        /// on the queued task without a progressor. Blocks on .Result for the reply. Returns the
        /// raw body on 200, or an empty string otherwise; errors are logged, not thrown.
        /// </summary>
        internal static async Task<string> GetItemData(ArcGISPortal portal, string itemId, ILog log)
        {
            string response = string.Empty;
            try
            {
                EsriHttpClient myClient = new EsriHttpClient();
                string requestUrl = $@"{portal.PortalUri}/sharing/content/items/" + itemId + "/data";
                
                string token = string.Empty;
                await QueuedTask.Run(() =>
                {
                    token = portal.GetToken();
                });

                HttpContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("f","pjson"),
                    new KeyValuePair<string, string>("token", token)
                });
                EsriHttpResponseMessage httpResponse = myClient.PostAsync(requestUrl, content).Result;
                var taskGetResponse = httpResponse.Content.ReadAsStringAsync();
                taskGetResponse.Wait();
                // The status is checked only after the body has been read; a non-200 reply still
                // returns an empty string.
                if (httpResponse.StatusCode == HttpStatusCode.OK && httpResponse.Content != null)
                {
                    var stringResponse = httpResponse.Content.ReadAsStringAsync();
                    response = stringResponse.Result;
                }
            }
            catch (Exception e)
            {
                log.Error("ERROR Get item data: " + e?.ToString());
            }
            return response;
        }

        /// <summary>
        /// Same request as the other GetItemData overload, but through the shared
        /// MainModule.HttpClient, with the token lookup run under the progressor so it can be
        /// cancelled.
        /// </summary>
        internal static async Task<string> GetItemData(ArcGISPortal portal, string itemId, CancelableProgressor cp, ILog log)
        {
            string response = string.Empty;
            try
            {
                string requestUrl = $@"{portal.PortalUri}/sharing/content/items/" + itemId + "/data";

                string desttoken = string.Empty;
                await QueuedTask.Run(() =>
                {
                    desttoken = portal.GetToken();
                }, cp);
                HttpContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("f","pjson"),
                    new KeyValuePair<string, string>("token", desttoken)
                });
                // Blocks on .Result inside an async method. A failure surfaces as an exception
                // here and is logged by the catch below.
                HttpResponseMessage httpResponse = MainModule.HttpClient.PostAsync(requestUrl, content).Result;
                var taskGetResponse = httpResponse.Content.ReadAsStringAsync();
                taskGetResponse.Wait();
                if (httpResponse.StatusCode == HttpStatusCode.OK && httpResponse.Content != null)
                {
                    var stringResponse = httpResponse.Content.ReadAsStringAsync();
                    response = stringResponse.Result;
                }
            }
            catch(Exception e)
            {
                log.Error("ERROR Get item data: " + e?.ToString());
            }
            return response;
        }       

        /// <summary>
        /// Deletes every item in the user's folder and, when newFolderCreated is true, the folder
        /// itself. Returns "no folder" when folderId is null and no request is sent; otherwise it
        /// returns an empty string whether or not the deletes worked, since failures are only
        /// logged.
        /// </summary>
        internal static async Task<string> DeleteAllFromFolder(ArcGISPortal portal, string folderId, bool newFolderCreated, ILog log)
        {
            string response = string.Empty;
            if(folderId  == null)
            {
                response = "no folder";
                return response;
            }
            try
            {
                string user = ""; string destToken = "";
                await QueuedTask.Run(() =>
                {
                    user = portal.GetSignOnUsername();
                    destToken = portal.GetToken();
                });

                //delete items in folder:
                var folderResult = await MainModule.SelectedPortal.GetUserContentAsync(user,  folderId);
                var portalItems = folderResult.PortalItems;

                EsriHttpClient myClient = new EsriHttpClient();
                // Items are deleted one at a time with blocking posts. A non-200 reply is not
                // logged and does not stop the loop.
                foreach (PortalItem pItem in portalItems)
                {
                    string portalUrl = $@"{portal.PortalUri}/sharing/rest/content/users/{user}/items/" + pItem.ID + "/delete";

                    HttpContent postContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("f","json"),
                        new KeyValuePair<string, string>("token", destToken)
                    });
                    EsriHttpResponseMessage deleteResponse = myClient.Post(portalUrl, postContent);
                    if (deleteResponse.StatusCode == HttpStatusCode.OK && deleteResponse.Content != null)
                    {
                        log.Debug("...folder content deleted.");
                    }
                }
                // The folder is removed only after its items, so a folder that already existed is
                // emptied but kept.
                if (newFolderCreated)
                {
                    //delete portal folder:
                    string portalUrl1 = $@"{portal.PortalUri}/sharing/rest/content/users/{user}/{folderId}/delete";
                    HttpContent postContent1 = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("f","json"),
                        new KeyValuePair<string, string>("token", destToken)
                    });
                    EsriHttpResponseMessage deleteResponse1 = myClient.Post(portalUrl1, postContent1);
                    if (deleteResponse1.StatusCode == HttpStatusCode.OK && deleteResponse1.Content != null)
                    {
                        log.Debug("...portal folder deleted.");
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("ERROR DeleteAllFromFolder: " + e?.ToString());
            }
            return response;
        }

        /// <summary>
        /// Deletes only the folder item whose ID equals uploadedZipItemId. If none match, no
        /// request is sent. The return convention is the same as DeleteAllFromFolder.
        /// </summary>
        internal static async Task<string> DeleteZipfileFromFolder(ArcGISPortal portal, string folderId, string uploadedZipItemId, ILog log)
        {
            string response = string.Empty;
            if (folderId == null)
            {
                response = "no folder";
                return response;
            }
            try
            {
                string user = ""; string destToken = "";
                await QueuedTask.Run(() =>
                {
                    user = portal.GetSignOnUsername();
                    destToken = portal.GetToken();
                });

                // The token and user name are fetched before the listing because the delete
                // request posts them in the form body.
                var folderResult = await MainModule.SelectedPortal.GetUserContentAsync(user, folderId);
                var portalItems = folderResult.PortalItems;
              
                foreach (PortalItem pItem in portalItems)
                {
                    // The ID is compared with ordinal, case-sensitive string equality.
                    if(pItem.ID == uploadedZipItemId)
                    {
                        string portalUrl = $@"{portal.PortalUri}/sharing/rest/content/users/{user}/items/" + pItem.ID + "/delete";

                        HttpContent postContent = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("f","json"),
                            new KeyValuePair<string, string>("token", destToken)
                        });
                        // Unlike DeleteAllFromFolder, this uses the shared HttpClient and awaits
                        // the post instead of blocking.
                        HttpResponseMessage deleteResponse = await MainModule.HttpClient.PostAsync(portalUrl, postContent);
                        if (deleteResponse.StatusCode == HttpStatusCode.OK && deleteResponse.Content != null)
                        {
                            log.Debug("...folder content deleted.");
                        }
                    }                   
                }
            }
            catch (Exception e)
            {
                // The log text names DeleteAllFromFolder, so search for both names when tracing
                // failures from this method.
                log.Error("ERROR DeleteAllFromFolder: " + e?.ToString());
            }
            return response;
        }              
    }
}
