/*
 * Talks to the portal and the project feature service over the shared MainModule.HttpClient. It
 * uploads a zipped geodatabase as a portal item, records whether the portal is ArcGIS Online or
 * Enterprise, loads the service's layer and table IDs into a cache, collects the global IDs of
 * features to delete for given projects, and checks whether a service name is free. GetPortalType
 * must run before GetDeleteIDs, because the shared MainModule.PortalType string decides the field
 * names and GUID casing used in the query. IsServiceNameAvailable depends on GetOrganizationId for
 * the organization ID in its URL.
 */
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Portal;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RiMAP.SharingDataContracts;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace RiMAP
{
    partial class PortalLibrary
    {
        /// <summary>
        /// Adds the file as a new item in the user's portal folder with a single multipart addItem
        /// POST. It returns the deserialized reply, or null when the request fails. The progressor
        /// is advanced by one before any network work starts.
        /// </summary>
        internal static async Task<UploadFileResponse> UploadGdbZipAsync(ArcGISPortal portal, string user, string filePath, string folderId, string token, CancelableProgressor cp)
        {
            var log = MainModule.Log;
            log.Debug($"...UploadGdbZipAsync()");

            cp.Value += 1;
            UploadFileResponse response = null;

            var uploadFileUrl = $"{portal.PortalUri}/sharing/rest/content/users/{user}/{folderId}/addItem/";
            var fileName = Path.GetFileName(filePath);

            using (var formContent = new MultipartFormDataContent())
            {
                // Each pair becomes its own string part named by its key, so the portal receives
                // these as separate form fields.
                var formFields = new KeyValuePair<string, string>[]
                {
                    new KeyValuePair<string, string>("f", "json"),
                    new KeyValuePair<string, string>("token",token),
                    new KeyValuePair<string, string>("title", fileName),
                    new KeyValuePair<string, string>("description", "RiMAP geodatabase"),
                    new KeyValuePair<string, string>("type", "File Geodatabase"),
                    new KeyValuePair<string, string>("itemType", "file")
                };

                foreach (var keyValuePair in formFields)
                {
                    formContent.Add(new StringContent(keyValuePair.Value), keyValuePair.Key);
                }

                // Reads the whole file into memory and sends it as the part named "file", using
                // the bare file name as the upload name.
                formContent.Add(new ByteArrayContent(File.ReadAllBytes(filePath)), "file", fileName);

                var httpResponseGDBupload = await MainModule.HttpClient.PostAsync(uploadFileUrl, formContent);

                // A non-success status returns null at once, and the reply body is never read.
                if (!httpResponseGDBupload.IsSuccessStatusCode)
                {
                    log.Error($"https response not successful: " + $"{httpResponseGDBupload}");
                    return null;
                }
                // Only a 200 reply with content is deserialized. Any other success status leaves
                // response null, so the caller gets null in that case as well.
                if (httpResponseGDBupload.StatusCode == System.Net.HttpStatusCode.OK && httpResponseGDBupload.Content != null)
                {
                    var result = httpResponseGDBupload.Content.ReadAsStringAsync().Result;
                    log.Debug($"UploadGdbZipAsync() response: " + result);
                    response = JsonConvert.DeserializeObject<UploadFileResponse>(result);
                }
            }

            log.Info("___UploadGdbZipAsync() ___done");

            return response;
        }

        /// <summary>
        /// A thin wrapper over MainModule.HttpClient.PostAsync. setupFSlayers uses it on each
        /// attempt of its retry loop.
        /// </summary>
        internal static async Task<HttpResponseMessage> PostData(string requestUrl, HttpContent content)
        {
            return await MainModule.HttpClient.PostAsync(requestUrl, content);
        }

        /// <summary>
        /// Find out if the active portal is an AGOL Portal or an Enterprise Portal
        /// </summary>
        /// <param name="ActivePortal">the selected user portal</param>
        /// <remarks></remarks>
        public static async Task GetPortalType(ArcGISPortal ActivePortal)
        {
            var log = MainModule.Log;
            log.Info(".Get Portal Type.");

            // The portal info is taken from MainModule.SelectedPortal. The outcome lands in
            // MainModule.PortalType, and GetDeleteIDs compares that value against the exact string
            // "AGOL". Any other value, including "Enterprise", makes it use the lowercase field
            // names and uppercase GUIDs.
            PortalInfo info = await MainModule.SelectedPortal.GetPortalInfoAsync();

            // assume AGOL
            MainModule.PortalType = "AGOL";

            // but set type to enterprise if independent, or agol member
            if (info.IsPortal)
            {
                MainModule.PortalType = "Enterprise";
            }
            log.Info($"_Get Portal Type_ is {MainModule.PortalType}");
        }

        /// <summary>
        /// Sends one query to the feature service's /query endpoint, filtering four layers by the
        /// given project IDs, and sorts the returned global IDs into one list per layer. Only
        /// attributes are requested, and the layers are told apart by the numeric "id" of each
        /// layer block in the reply.
        /// </summary>
        internal static async Task<(List<Guid> trajList, List<Guid> overList, List<Guid> exteList, List<Guid> locaList)> GetDeleteIDs(List<Guid> projectGUIDlist, CancelableProgressor cp)
        {
            var trajList = new List<Guid>();
            var overList = new List<Guid>();
            var exteList = new List<Guid>();
            var locaList = new List<Guid>();

            try
            {
                MainModule.Log.Info("  GetDeleteIDs: getting list of items to be deleted");
                // Returning here also protects the Substring calls below. With an empty filter
                // string, Length - 1 is -1, and Substring would throw.
                if (projectGUIDlist.Count == 0)
                {
                    return (trajList: trajList, overList: overList, exteList: exteList, locaList: locaList);
                }

                var ActivePortal = MainModule.SelectedPortal;
                var destToken = string.Empty;
                var user = string.Empty;
                // The token and user name are read inside QueuedTask.Run, and the progressor is
                // passed along with the call.
                await QueuedTask.Run(() =>
                {
                    destToken = ActivePortal.GetToken();
                    user = ActivePortal.GetSignOnUsername();
                }, cp);

                var queryUrl = Properties.Settings.Default.RiMAP_FeatureService_Url + "/query";
                // The four IDs looked up here are the same values compared against each reply
                // layer's "id" further down, so each list is filled only by its own layer.
                var trajLayerID = UtilitiesLibrary.getFSlayerID(Properties.Settings.Default.RiMAP_FeatureClass_Name_Trajectory, "match");
                var overLayerID = UtilitiesLibrary.getFSlayerID(Properties.Settings.Default.RiMAP_FeatureClass_Name_Overview, "match");
                var exteLayerID = UtilitiesLibrary.getFSlayerID(Properties.Settings.Default.RiMAP_FeatureClass_Name_Extent, "match");
                var locaLayerID = UtilitiesLibrary.getFSlayerID(Properties.Settings.Default.RiMAP_FeatureClass_Name_Location, "match");

                var projectFilter = "";
                // Each GUID is wrapped as '{guid}', followed by a comma. On AGOL it keeps
                // Guid.ToString's lowercase hex. Otherwise it is uppercased, so 'a1b2…' becomes
                // '{A1B2…}'.
                foreach (Guid projGuid in projectGUIDlist)
                {
                    if (MainModule.PortalType == "AGOL")
                    {
                        projectFilter = projectFilter + "'{" + projGuid.ToString() + "}',";
                    }
                    else
                    {
                        projectFilter = projectFilter + "'{" + projGuid.ToString().ToUpper() + "}',";
                    }
                }

                if (MainModule.PortalType == "AGOL")
                {
                    // Drops the trailing comma before wrapping the list. For two projects on AGOL
                    // this gives "ProjectId"IN('{a1…}','{b2…}'). If projectGUIDlist is empty,
                    // the method has already returned four empty lists before this point.
                    projectFilter = "\"ProjectId\"" + "IN(" + projectFilter.Substring(0, projectFilter.Length - 1) + ")";
                }
                else
                {
                    // The Enterprise branch builds the same IN list but names the column
                    // "projectid" in lowercase.
                    projectFilter = "\"projectid\"" + "IN(" + projectFilter.Substring(0, projectFilter.Length - 1) + ")";
                }

                // layerDefs is a set of layerId:where entries joined by semicolons, with none
                // after the last entry. With IDs 0, 1, 2 and 3 it reads 0:F;1:F;2:F;3:F, where F
                // is the filter built above.
                var layerDefStringList = trajLayerID + ":" + projectFilter + ";";
                layerDefStringList = layerDefStringList + overLayerID + ":" + projectFilter + ";";
                layerDefStringList = layerDefStringList + exteLayerID + ":" + projectFilter + ";";
                layerDefStringList = layerDefStringList + locaLayerID + ":" + projectFilter;

                // Sent as a form-encoded POST. returnGeometry=false limits the reply to
                // attributes, which is all this method reads.
                var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("f", "json"),
                    new KeyValuePair<string, string>("returnGeometry", "false"),
                    new KeyValuePair<string, string>("layerDefs", layerDefStringList),
                    new KeyValuePair<string, string>("token",destToken)
                });

                var response = await MainModule.HttpClient.PostAsync(queryUrl, content);
                var ResultResponseBody = response.Content.ReadAsStringAsync();
                await ResultResponseBody;

                var jsonResult = JObject.Parse(ResultResponseBody.Result);
                // If the reply has no "layers" array, the cast yields null and the foreach throws.
                // The exception is passed on to the caller.
                foreach (var layer in (JArray)jsonResult.SelectToken("layers"))
                {
                    var layerFeatures = (JArray)layer.SelectToken("features");
                    // A layer block that has no "features" array is skipped, and its list stays
                    // empty.
                    if (layerFeatures != null)
                    {
                        var currLayerid = (int)layer.SelectToken("id");

                        var globalIdColName = "";
                        // The GlobalID column name follows the same casing split as the project
                        // filter.
                        if (MainModule.PortalType == "AGOL")
                        {
                            globalIdColName = "GlobalID";
                        }
                        else
                        {
                            globalIdColName = "globalid";
                        }

                        foreach (var feature in layerFeatures)
                        {
                            // The cast throws if "attributes" or the GlobalID field is missing or
                            // is not a GUID. That ends the whole scan, and the exception is
                            // passed on to the caller.
                            var guid = (Guid)((JObject)((JObject)feature).SelectToken("attributes")).SelectToken(globalIdColName);
                            // The checks are independent ifs rather than else-ifs. If two
                            // configured names resolved to the same layer ID, each GUID from that
                            // layer would be added to both lists.
                            if (currLayerid == trajLayerID) {
                                trajList.Add(guid);
                            }
                            if (currLayerid == overLayerID)
                            {
                                overList.Add(guid);
                            }
                            if (currLayerid == exteLayerID)
                            {
                                exteList.Add(guid);
                            }
                            if (currLayerid == locaLayerID)
                            {
                                locaList.Add(guid);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged with its full detail and then rethrown unchanged, so callers
                // never receive partial lists.
                MainModule.Log.Error("There was an error while GetDeleteIDs: " + ex);
                throw;
            }

            // The lists are never null. Any failure is rethrown to the caller.
            return (trajList: trajList, overList: overList, exteList: exteList, locaList: locaList);
        }

        /// <summary>
        /// Fills the shared MainModule.FSlayers cache with the name and ID of every layer and table
        /// from the feature service's root JSON. A non-empty cache returns at once, so the network
        /// work happens only while the cache is still empty.
        /// </summary>
        public static async Task setupFSlayers()
        {
            var log = MainModule.Log;
            log.Info("  setupFSlayers: getting layerIDs from the portal");
            var resultResponse = string.Empty;
            try
            {
                // see if there is anything to do.
                if (MainModule.FSlayers.Count > 0)
                {
                    return;
                }

                var ActivePortal = MainModule.SelectedPortal;
                var destToken = string.Empty;
                await QueuedTask.Run(() =>
                {
                    destToken = ActivePortal.GetToken();
                });

                var content = new FormUrlEncodedContent(new List< KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("f", "json"),
                    new KeyValuePair<string, string>("token",destToken)
                });

                // The request goes to the service root URL itself, with no /query suffix, because
                // the root JSON is where the "layers" and "tables" arrays appear.
                var requestUrl = RiMAP.Properties.Settings.Default.RiMAP_FeatureService_Url;

                var httpResponse = new HttpResponseMessage();
                System.Text.Json.Nodes.JsonNode jsonNode = null;

                var successResult = false;
                var trynum = 0;
                // Each pass posts the request and parses the body twice, once with Newtonsoft for
                // the error check and once with System.Text.Json for the arrays. The loop ends
                // once "layers" has been read.
                while (!successResult)
                {
                    trynum += 1;

                    httpResponse = await PostData(requestUrl, content);

                    var taskGetResponse = httpResponse.Content.ReadAsStringAsync();
                    await taskGetResponse;
                    resultResponse = taskGetResponse.Result;
                    // If the body is not JSON at all, this throws JsonReaderException outside the
                    // inner try. The outer handler then logs the raw body and returns without
                    // retrying, so FSlayers stays empty.
                    JObject replyObject = JsonConvert.DeserializeObject<JObject>(taskGetResponse.Result);

                    jsonNode = JsonNode.Parse(taskGetResponse.Result);

                    // An error reply is only logged here. A "404" code adds a 1.5-second pause,
                    // and other codes go straight on to the parse, which then fails and starts the
                    // next try.
                    if (replyObject["error"] != null)
                    {
                        log.Debug($"error: {replyObject["error"]["code"]}");

                        if (replyObject["error"]["code"].ToString() == "404")
                        {
                            System.Threading.Thread.Sleep(1500);
                        }
                    }

                    try
                    {
                        // A missing "layers" member throws here, and the inner catch counts that
                        // as one failed try.
                        var layerArray = jsonNode["layers"].AsArray();
                        log.Info("setupFSlayers: good result");
                        // successResult is set before the arrays are read. A reply with layers but
                        // no "tables" therefore still ends the loop after the catch below, leaving
                        // only the layers in the cache.
                        successResult = true;
                        foreach (var layer in layerArray)
                        {
                            MainModule.FSlayers.Add(new PortalFeatureServiceLayer { name = (string)layer["name"], id = (int)layer["id"] });
                            log.Info("  setupFSlayers:   adding to FSlayers: " + (string)layer["name"] + " : " + (int)layer["id"]);
                        }
                        var tableArray = jsonNode["tables"].AsArray();
                        foreach (var table in tableArray)
                        {
                            MainModule.FSlayers.Add(new PortalFeatureServiceLayer { name = (string)table["name"], id = (int)table["id"] });
                            log.Info("  setupFSlayers:   adding to FSlayers: " + (string)table["name"] + " : " + (int)table["id"]);
                        }

                    }
                    catch (Exception ex)
                    {
                        log.Warn($"In setupFSlayers we caught an exception: {ex.Message}");
                        log.Info("setupFSlayers: try" + trynum.ToString() + " did not work.");
                        // After the tenth failed try the exception is rethrown. The outer general
                        // handler logs it and rethrows it to the caller.
                        if (trynum >= 10)
                        {
                            log.Debug("tried over 10 attempts at getting fs layer. Should break.");
                            log.Warn("Over 10 tries. Here's the full stack exc: " + ex);
                            throw;
                        }

                    }
                }
            }
            catch (JsonReaderException ex)
            {
                log.Error("Error on setupFSLayers. Https response Json cannot be read: " + ex);
                log.Error(resultResponse);
                return;
            }
            catch (Exception ex)
            {
                log.Error("Error on setupFSlayers: " + ex);
                throw;
            }
        }

        // method to get the organizationId needed to call the isServiceNameAvailable method
        internal static async Task<string> GetOrganizationId(string portalUri, string token)
        {
            var log = MainModule.Log;
            try
            {
                // portalUri is joined directly to "sharing/rest/…", so it must already end with a
                // slash. The token travels in the query string.
                var requestUri = portalUri + "sharing/rest/portals/self?f=json&token=" + token;
                var httpResponse = await MainModule.HttpClient.GetAsync(requestUri);
                if (httpResponse == null) return string.Empty;
                // The HTTP status is not checked. A reply that deserializes with no "id", such as
                // an error body, is turned into an empty string by the next line.
                var portalSelf = (PortalSelf)JsonConvert.DeserializeObject(httpResponse.Content.ReadAsStringAsync().Result, typeof(PortalSelf));
                if (portalSelf == null || portalSelf.id == null) return string.Empty;
                return portalSelf.id;
            }
            catch (Exception ex)
            {
                log.Error("GetOrganizationId: " + ex);
                return string.Empty;
            }
        }

        // method to dertermine if the specified service name is available in the organization portal
        internal static async Task<bool> IsServiceNameAvailable(string portalUri, string token, string serviceName, string serviceType)
        {
            var log = MainModule.Log;
            try
            {
                // get the organization id
                var taskGetOrgId = GetOrganizationId(portalUri, token);
                await taskGetOrgId;

                // Make sure that you add parameters using the right name "f", "token", "type", "name"
                var requestUri = portalUri + "sharing/rest/portals/" + taskGetOrgId.Result + "/isServiceNameAvailable";
                requestUri = requestUri + "?f=json&type=" + serviceType + "&name=" + serviceName + "&token=" + token;
                var httpResponse = await MainModule.HttpClient.GetAsync(requestUri);
                string jsonresult = string.Empty;
                // A null reply, a body that deserializes to null, and any exception caught below
                // all yield false. A false result therefore means either "taken" or "could not be
                // checked".
                if (httpResponse == null) return false;
                jsonresult = httpResponse.Content.ReadAsStringAsync().Result;
                AvailableResult availableResult = (AvailableResult)JsonConvert.DeserializeObject(jsonresult, typeof(AvailableResult));
                if (availableResult == null) return false;
                return availableResult.available;
            }
            catch (Exception ex)
            {
                log.Error("IsServiceNameAvailable: " + ex);
                return false;
            }
        }

    }
}
