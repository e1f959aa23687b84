using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.CIM;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Portal;
using ArcGIS.Desktop.Core.Utilities;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Attributes;
using ArcGIS.Desktop.Editing.Events;
using ArcGIS.Desktop.Extensions;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using ArcGIS.Desktop.Mapping.Filters;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RiMAP.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Net.Http;
using System.Net;
using System.Diagnostics;
using log4net.Appender;
using System.Text.Json;
using System.Net.Sockets;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using Newtonsoft;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;
using Microsoft.VisualBasic;
using static ArcGIS.Desktop.Core.ArcGISPortal;


namespace RiMAP
{
    internal partial class PortalLibrary
    {

        #region Update FS Layer Names
        private async static Task UpdateFSLayerNames(ArcGISPortal portal, string user, string itemId, string title, string description, string snippet, string tags, string token)
        {
            ILog log = MainModule.Log;
            log.Debug("...Update Feature Service Layer Names...title: " + title);
            try
            {
                //Need to set the names of the layers in the Feature Service.  It uses the name of the feature class (in the geodatabase) by default, which in
                //this case has charaters that are not acceptable.  If not done, then charts and widgets will not work in the app.

                //IMPORTANT:  Layer numbers in feature class may not match layer numbers in Web Map.
                int LayerIDExtent = UtilitiesLibrary.getFSlayerID(Settings.Default.RiMAP_FeatureClass_Name_Extent, "contains");
                int LayerIDTrajectory = UtilitiesLibrary.getFSlayerID(Settings.Default.RiMAP_FeatureClass_Name_Trajectory, "contains");
                int LayerIDOverview = UtilitiesLibrary.getFSlayerID(Settings.Default.RiMAP_FeatureClass_Name_Overview, "contains");
                int LayerIDLocation = UtilitiesLibrary.getFSlayerID(Settings.Default.RiMAP_FeatureClass_Name_Location, "contains");
                int LayerIDProject = UtilitiesLibrary.getFSlayerID(Settings.Default.RiMAP_Table_Name_Project, "contains");


                //Correct FeatureClass names in local or DB fs layers that need format adjustment to match feature service layer names.
                //DB connections and need the schema removed and in the case of local geodatabases, just use the layer name.
                foreach (PortalFeatureServiceLayer fsLayer in MainModule.FSlayers)
                {
                    // Any name containing a configured name is cut down to exactly that name, for
                    // example "owner.NAME" becomes "NAME". The checks run in this order and the
                    // last one that matches wins. So if one configured name is part of another,
                    // the order decides the result.
                    if (fsLayer.name.Contains(Settings.Default.RiMAP_FeatureClass_Name_Extent)) { fsLayer.name = Settings.Default.RiMAP_FeatureClass_Name_Extent; }
                    if (fsLayer.name.Contains(Settings.Default.RiMAP_FeatureClass_Name_Trajectory)) { fsLayer.name = Settings.Default.RiMAP_FeatureClass_Name_Trajectory; }
                    if (fsLayer.name.Contains(Settings.Default.RiMAP_FeatureClass_Name_Overview)) { fsLayer.name = Settings.Default.RiMAP_FeatureClass_Name_Overview; }
                    if (fsLayer.name.Contains(Settings.Default.RiMAP_FeatureClass_Name_Location)) { fsLayer.name = Settings.Default.RiMAP_FeatureClass_Name_Location; }
                    if (fsLayer.name.Contains(Settings.Default.RiMAP_Table_Name_Project)) { fsLayer.name = Settings.Default.RiMAP_Table_Name_Project; }
                }

                //Update feature service layer names
                string FS_Url = Settings.Default.RiMAP_FeatureService_Url;
                // The admin endpoint is the public one with "/rest/services/" swapped for
                // "/rest/admin/services/". If the configured URL lacks that segment, Replace
                // leaves it unchanged.
                string sAdminUrl = FS_Url.Replace("/rest/services/", "/rest/admin/services/");
                string updateFSurl;
                FormUrlEncodedContent webContent;

                //Update feature service layer names
                updateFSurl = sAdminUrl + "/" + LayerIDExtent.ToString() + "/updateDefinition";
                // Each layer is renamed by its own POST. A non-OK status is only logged, so the
                // remaining layers are still tried.
                webContent = new(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("f", "pjson"),
                    new KeyValuePair<string, string>("updateDefinition", "{\"name\":\"" + Settings.Default.RiMAP_FeatureClass_Name_Extent + "\"}"),
                    new KeyValuePair<string, string>("token", token)
                });

                //Admin Service Call
                var responseMessage = await MainModule.HttpClient.PostAsync(updateFSurl, webContent);
                // Only the status code is checked. The response body is never read.
                if (responseMessage.StatusCode != HttpStatusCode.OK)
                {
                    //A 500 (Server Error) has been seen if the service to be updated is not currently running.
                    //However, when first created, the service was running.
                    //Geoplatform needs an alert service running to determin if a service is started or stopped.

                    log.Debug("FS layer name could not be set: " + Settings.Default.RiMAP_FeatureClass_Name_Extent);
                }

                //Update feature service layer names
                updateFSurl = sAdminUrl + "/" + LayerIDTrajectory.ToString() + "/updateDefinition";
                webContent = new(new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("f", "pjson"),
                    new KeyValuePair<string, string>("updateDefinition", "{\"name\":\"" + Settings.Default.RiMAP_FeatureClass_Name_Trajectory + "\"}"),
                    new KeyValuePair<string, string>("token", token)
                });
                //Admin Service Call
                responseMessage = await MainModule.HttpClient.PostAsync(updateFSurl, webContent);
                if (responseMessage.StatusCode != (System.Net.HttpStatusCode.OK))
                {
                    //A 500 (Server Error) has been seen if the service to be updated is not currently running.
                    //However, when first created, the service was running.
                    //Geoplatform needs an alert service running to determin if a service is started or stopped.

                    log.Debug("FS layer name could not be set: " + Settings.Default.RiMAP_FeatureClass_Name_Trajectory);
                }

                //Update feature service layer names
                updateFSurl = sAdminUrl + "/" + LayerIDOverview.ToString() + "/updateDefinition";
                webContent = new(new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("f", "pjson"),
                    new KeyValuePair<string, string>("updateDefinition", "{\"name\":\"" + Settings.Default.RiMAP_FeatureClass_Name_Overview + "\"}"),
                    new KeyValuePair<string, string>("token", token)
                });
                //Admin Service Call
                responseMessage = await MainModule.HttpClient.PostAsync(updateFSurl, webContent);

                if (responseMessage.StatusCode != HttpStatusCode.OK)
                {
                    //A 500 (Server Error) has been seen if the service to be updated is not currently running.
                    //However, when first created, the service was running.
                    //Geoplatform needs an alert service running to determin if a service is started or stopped.

                    log.Debug("FS layer name could not be set: " + Settings.Default.RiMAP_FeatureClass_Name_Overview);
                }

                //Update feature service layer names
                updateFSurl = sAdminUrl + "/" + LayerIDLocation.ToString() + "/updateDefinition";
                webContent = new(new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("f", "pjson"),
                    new KeyValuePair<string, string>("updateDefinition", "{\"name\":\"" + Settings.Default.RiMAP_FeatureClass_Name_Location + "\"}"),
                    new KeyValuePair<string, string>("token", token)
                });
                //Admin Service Call
                responseMessage = await MainModule.HttpClient.PostAsync(updateFSurl, webContent);
                if (responseMessage.StatusCode != HttpStatusCode.OK)
                {
                    //A 500 (Server Error) has been seen if the service to be updated is not currently running.
                    //However, when first created, the service was running.
                    //Geoplatform needs an alert service running to determin if a service is started or stopped.

                    log.Debug("FS layer name could not be set: " + Settings.Default.RiMAP_FeatureClass_Name_Location);
                }

                //Update feature service project table name
                updateFSurl = sAdminUrl + "/" + LayerIDProject.ToString() + "/updateDefinition";
                webContent = new(new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("f", "pjson"),
                    new KeyValuePair<string, string>("updateDefinition", "{\"name\":\"" + Settings.Default.RiMAP_Table_Name_Project + "\"}"),
                    new KeyValuePair<string, string>("token", token)
                });
                //Admin Service Call
                responseMessage = await MainModule.HttpClient.PostAsync(updateFSurl, webContent);

                if (responseMessage.StatusCode != HttpStatusCode.OK)
                {
                    //A 500 (Server Error) has been seen if the service to be updated is not currently running.
                    //However, when first created, the service was running.
                    //Geoplatform needs an alert service running to determin if a service is started or stopped.

                    log.Debug("FS table name could not be set: " + Settings.Default.RiMAP_Table_Name_Project);
                }
            }
            catch (Exception exc2)
            {
                // Exceptions are logged and not rethrown. The caller carries on with whatever
                // names were set before the failure.
                log.Debug("ERROR in Update Feature Service: " + exc2.ToString());
            }
        }
#endregion Update FS Layer Names

        #region Create Web App Item Data
        /// <summary>
        /// Edits webappItemDataTemplate in place and returns that same instance, so the caller's
        /// template object is changed too. Any failure is logged and replaced by a generic
        /// exception that does not carry the original.
        /// </summary>
        private static JObject CreateWebAppItemData(string fs_url, JObject webappItemDataTemplate, string featureServiceUrl, string featureServiceItemId, string webmapItemId, string overviewLayerId,
            string projectLayerId, string trajectoryLayerId, Envelope extent, ArcGISPortal portal)
        {
            MainModule.Log.Info(".Create Web App Item Data.");
            JObject appDataJSON = new();

            try
            {
                //Layer ids for each layer are dynamically created and must be passed around.

                //No need to build an id for each because the appitem references the web map with all the defined ids.   Good.
                //All that is needed is the proper layer id to be associated with associated app feature.

                string layers_template_url = fs_url + "/1";

                //The portal must be set in the app json
                webappItemDataTemplate["portalUrl"] = portal.PortalUri.ToString();

                // SelectToken returns null for a missing path, and the indexer then throws. The
                // template must therefore contain "map", "map.appProxy", "widgetOnScreen.widgets",
                // "widgetOnScreen.groups" and "httpProxy", each with the keys touched below.
                // Otherwise the build ends in "Could not create apps."
                var map = webappItemDataTemplate.SelectToken("map");
                map["itemId"] = webmapItemId; //This is the webmap id (not the feature service id)
                map["portalUrl"] = portal.PortalUri.ToString();

                var appProxy = webappItemDataTemplate.SelectToken("map.appProxy");
                appProxy["mapItemId"] = webmapItemId;

                //This converts back from the source espg:4326 web map to the internal setting of 102100.
                //It needs to be consistant with the spatial reference in the Search app template (7.8).
                // No projection happens here. The envelope's numbers are written unchanged and
                // only labelled 102100, so the extent passed in must already be in Web Mercator.
                // The web map below labels the same numbers 3857, which is the same projection.
                // Any other keys the template had under mapOptions are dropped.
                map["mapOptions"] = JObject.FromObject(new
                                    {
                                        extent = new
                                        {
                                            xmin = extent.XMin,
                                            ymin = extent.YMin,
                                            xmax = extent.XMax,
                                            ymax = extent.YMax,
                                            spatialReference = new { wkid = 102100 }

                                        }
                                    }
                                );

                //Fix layerOptions
                var widgetsNodes = webappItemDataTemplate.SelectToken("widgetOnScreen.widgets");
                // Widgets are found by their fixed template ids. If an id is renamed in the
                // template, its update is skipped without any error. A widget with no "id" throws
                // here.
                foreach (JToken node in widgetsNodes)
                {
                    if (node["id"].ToString() == "widgets_LayerList_32")
                    {
                        // JObject will not hold two properties with the same name, so
                        // trajectoryLayerId and overviewLayerId must differ or this throws and the
                        // whole app build fails. The keys are web map layer ids, the same strings
                        // CreateWebMapItemData writes into each layer's "id", not service sublayer
                        // numbers. The whole layerOptions object is replaced, so only these two
                        // layers are listed.
                        node["config"]["layerOptions"] = new JObject(new JProperty(trajectoryLayerId
                            , new JObject(new JProperty("display", true))),
                             new JProperty(overviewLayerId
                            , new JObject(new JProperty("display", true))));

                    }

                    //Set NAV Tool measurement units
                    //All defaults are metric.
                    //convert defaults from metric to imperial if necessary
                    if (node["id"].ToString() == "widgets_Measurement_34")
                    {
                        // This is an exact, case-sensitive comparison. Any other value keeps the
                        // template's metric defaults.
                        if (MainModule.ChosenUnits == "Imperial")
                        {
                            //defaultAreaUnit and defaultLengthUnit can be overriden by settings in wabproj json file for area and line measurements respectively.

                            node["config"]["measurement"]["defaultAreaUnit"] = "esriSquareMiles";
                            node["config"]["measurement"]["defaultLengthUnit"] = "esriFeet";
                            node["config"]["defaultAreaUnit"] = "esriSquareMiles";
                            node["config"]["defaultLengthUnit"] = "esriFeet";
                        }
                    }

                    //Fix Screening widgets in widgets
                    if (node["id"].ToString() == "widgets_Screening_35")
                    {
                        if (MainModule.ChosenUnits == "Imperial")
                        {
                            //areaUnits
                            node["config"]["areaUnits"] = "SquareFeet";

                            //traverseUnit new
                            node["config"]["traverseUnit"] = "uSSurveyFeet";

                            //defaultBufferUnit - doesn't stay as the same as lengthUnits.  Needs both.
                            node["config"]["defaultBufferUnit"] = "UNIT_STATUTE_MILE";
                            node["config"]["lengthUnits"] = "Feet";
                        }


                        //Set default logo
                        node["config"]["reportSettings"]["logo"] = "https://assets.example/RiMAP/logo.gif";

                        //fix search settings    
                        foreach (var item1 in (JArray)node["config"]["searchSourceSettings"]["sources"])
                        {
                            //point to service layer
                            if (item1["name"].ToString() == "Overview_Coverage")
                            {
                                // The source is matched on the literal "Overview_Coverage", not on
                                // a setting. A template using another name is left pointing at its
                                // old layer.
                                item1["layerId"] = overviewLayerId;
                                // The url always ends in sublayer 1 of fs_url, while the id comes
                                // from overviewLayerId.
                                item1["url"] = layers_template_url;
                            }
                        }

                        //fix layer source
                        foreach (var item1 in (JArray)node["config"]["layers"])
                        {
                            //point to service layer

                            if (item1["layerName"].ToString() == "Overview_Coverage")
                            {
                                item1["url"] = layers_template_url;
                                item1["id"] = overviewLayerId;
                                item1["baseURL"] = Settings.Default.RiMAP_FeatureService_Url;
                            }

                        }

                        //fix download source
                        foreach (var item1 in (JArray)node["config"]["downloadSettings"]["layers"])
                        {
                            //point to service layer

                            if (item1["layerName"].ToString() == "Overview_Coverage")
                            {
                                item1["url"] = layers_template_url;
                                item1["id"] = overviewLayerId;
                                
                            }

                        }
                        // Only the first entry is replaced, so the array must hold at least one
                        // element. An empty array throws and fails the whole build.
                        var drawToolSelableLayer = (JArray)node["config"]["drawToolSelectableLayers"];
                        drawToolSelableLayer[0] = overviewLayerId;

                    }
                }

                //Fix layer refs in Read only group
                var groups = webappItemDataTemplate.SelectToken("widgetOnScreen.groups");
                foreach (var group in groups)
                {
                    System.Console.WriteLine("groupid: " + group["id"]);
                    if (group["id"].ToString() == "dd_group_1")
                    {
                        //set query tool
                        var widgets = (JArray)group["widgets"];
                        foreach (var widget in widgets)
                        {
                            if (widget["id"].ToString() == "widgets_Query_Widget_37")
                            {
                                var queries = (JArray)widget["config"]["queries"];
                                foreach (var query in queries)
                                {
                                    // Every query in the widget is pointed at the project table,
                                    // whatever it targeted before.
                                    query["webMapLayerId"] = projectLayerId;
                                }

                            }

                        }
                    }

                    if (group["id"].ToString() == "dd_group_3")
                    {
                        var widgets = (JArray)group["widgets"];
                        foreach (var widget in widgets)
                        {
                            //set infographic data source
                            if (widget["id"].ToString() == "widgets_Infographic_Widget_38")
                            {
                                widget["config"]["dataSource"]["layerId"] = overviewLayerId;

                            }

                        }
                    }
                }

                var httpProxy = webappItemDataTemplate.SelectToken("httpProxy");
                httpProxy["url"] = portal.PortalUri.ToString() + "/sharing/proxy";

                appDataJSON = webappItemDataTemplate;

            }
            catch (Exception exc1)
            {
                MainModule.Log.Error("Error caught on Create Web App Item Data: + " + exc1);
                throw new Exception("Could not create apps.");
            }

            MainModule.Log.Debug("_Searcher App template data_ done");

            return appDataJSON;
        }
        #endregion Create Web App Item Data

        #region Create Web Map Item Data
        /// <summary>
        /// Fills the web map template in place. Unlike CreateWebAppItemData, a failure here is only
        /// logged. The method then returns the empty JObject created below, never null, so callers
        /// must treat an empty result as failure.
        /// </summary>
        private static JObject CreateWebMapItemData(JObject webmapItemDataTemplate, string featureServiceUrl, string featureServiceItemId,
            string projectLayerId, string overviewLayerId, string trajectoryLayerId, string locationLayerId, Envelope extent)
        {
            JObject wmapData = new JObject();

            try
            {
                var opLayers = webmapItemDataTemplate["operationalLayers"];
                int fsLayerID = 0;
                // Web map layers are matched by title against the FeatureLayer names. The service
                // sublayer number is looked up by the FeatureClass name. A layer with no matching
                // title keeps the template's id and url.
                foreach (var layer in opLayers)
                {
                    if (layer["title"].ToString() == Settings.Default.RiMAP_FeatureLayer_Name_Overview)
                    {
                        //Points to either a local geodatabase or enterprise database, but all will point to the Feature Service. 
                        fsLayerID = UtilitiesLibrary.getFSlayerID(Settings.Default.RiMAP_FeatureClass_Name_Overview, "match");
                        layer["id"] = overviewLayerId;
                        // For example, featureServiceUrl ".../FeatureServer" with sublayer 2 gives
                        // ".../FeatureServer/2". featureServiceUrl must not end in a slash.
                        layer["url"] = featureServiceUrl + $"/{fsLayerID}";              //new url
                    }
                    if (layer["title"].ToString() == Settings.Default.RiMAP_FeatureLayer_Name_Trajectory)
                    {
                        //Points to either a local geodatabase or enterprise database, but all will point to the Feature Service.
                        fsLayerID = UtilitiesLibrary.getFSlayerID(Settings.Default.RiMAP_FeatureClass_Name_Trajectory, "match");
                        layer["id"] = trajectoryLayerId;
                        layer["url"] = featureServiceUrl + $"/{fsLayerID}";
                    }
                    //Overview Coordinates feature layer
                    if (layer["title"].ToString() == Settings.Default.RiMAP_FeatureLayer_Name_Location)   //Overview Coordinates
                    {
                        //Points to either a local geodatabase or enterprise database, but all will point to the Feature Service.
                        fsLayerID = UtilitiesLibrary.getFSlayerID(Settings.Default.RiMAP_FeatureClass_Name_Location, "match");
                        layer["id"] = locationLayerId;
                        layer["url"] = featureServiceUrl + $"/{fsLayerID}";
                    }
                }

                // Every table gets the feature service item id, but only the project table gets a
                // new id and url.
                foreach (var table in webmapItemDataTemplate["tables"])
                {
                    table["itemId"] = featureServiceItemId;
                    if (table["title"].ToString() == Settings.Default.RiMAP_FeatureLayer_Name_Project)
                    {
                        //This is always table 0 in the Service, but just in case
                        fsLayerID = UtilitiesLibrary.getFSlayerID(Settings.Default.RiMAP_Table_Name_Project, "match");
                        table["id"] = projectLayerId;
                        table["url"] = featureServiceUrl + $"/{fsLayerID}";
                    }
                }

                //Extent
                var targetGeometry = webmapItemDataTemplate["initialState"]["viewpoint"]["targetGeometry"];
                // The envelope is copied unchanged and labelled 3857 below, so it must already be
                // in Web Mercator.
                targetGeometry["xmin"] = extent.XMin;
                targetGeometry["ymin"] = extent.YMin;
                targetGeometry["xmax"] = extent.XMax;
                targetGeometry["ymax"] = extent.YMax;

                // A template without a spatialReference node throws here and the method returns an
                // empty object.
                var spatialReference = webmapItemDataTemplate["initialState"]["viewpoint"]["targetGeometry"]["spatialReference"];

                //With AGO 11.3, maps are allowed to be authored in 3857 without going through Web Mercator (102100).

                spatialReference["wkid"] = 3857;
                spatialReference["latestWkid"] = 3857;


                wmapData = webmapItemDataTemplate;

            }
            catch (Exception exc1)
            {
                MainModule.Log.Error("Error caught in Create Web Map Item Data: " + exc1);
            }

            return wmapData;
        }
        #endregion Create Web Map Item Data

        #region Add Item to Maps

        /// <summary>
        /// Appends "f" and "token" to the caller's postData list, so that list is changed. Reusing
        /// it for a second call would send those keys twice. A non-OK status returns null rather
        /// than throwing.
        /// </summary>
        private async static Task<AddItemResponse> AddItemMap(ArcGISPortal portal, List<KeyValuePair<string, string>> postData, string user, string folderId, string token)
        {

            ILog log = MainModule.Log;
            log.Info("..Add Item Map..");

            AddItemResponse item = null;
            string content2 = string.Empty;

            try
            {
                string url1 = $"{portal.PortalUri}/sharing/rest/content/users/{user}/" + folderId + "/addItem";
                postData.Add(new KeyValuePair<string, string>("f", "json"));
                postData.Add(new KeyValuePair<string, string>("token", token));
                HttpContent web_content = new FormUrlEncodedContent(postData);

                var response3 = await MainModule.HttpClient.PostAsync(url1, web_content);
                if ((response3.StatusCode == HttpStatusCode.OK) && (response3.Content is not null))
                {
                    content2 = response3.Content.ReadAsStringAsync().Result;

                    // An error returned with status 200 parses without an exception. Only text
                    // that is not valid JSON reaches the JsonReaderException handler.
                    item = JsonConvert.DeserializeObject<AddItemResponse>(content2);
                }

            }

            //SOMETIMES an internal error can be false positive and the data is actually in the platform.
            //The program needs to proceed to the next steps anyway.

            //{ "encodedContent":"{\"error\":{\"code\":400,\"message\":\"Some titles and types could not be resolved and the resulting deployment may not succeed.\",\"details\":[],\"messageCode\":\"CONT_0063\",\"type\":\"system_exception\"}}","encodingEncoded":"gzip,base64"}
            catch (JsonReaderException exc1)
            {
                log.Error("Error on AddItemMap. Https error response cannot be read as json. " + content2);
                // The original exception is not passed on. Callers see only this message.
                throw new Exception("Map could not be added.");
            }
            catch (Exception exc1)
            {
                log.Error("AddItemMap error: " + exc1);
                throw new Exception("Map could not be added.");
            }

            return item;

        }
        
        //XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXDashboardXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX

        private async static Task<AddItemResponse> AddItemDash(ArcGISPortal portal, List<KeyValuePair<string, string>> postData, string user, string folderId, string token)
        {
            ILog log = MainModule.Log;
            AddItemResponse item = null;

            string content2 = string.Empty;
            try
            {
                string url1 = $"{portal.PortalUri}/sharing/rest/content/users/{user}/" + folderId + "/addItem";
                postData.Add(new KeyValuePair<string, string>("f", "json"));
                postData.Add(new KeyValuePair<string, string>("token", token));

                //AddItem admin service call
                HttpContent web_content = new FormUrlEncodedContent(postData);
                var response3 = await MainModule.HttpClient.PostAsync(url1, web_content);
                if ((response3.StatusCode == HttpStatusCode.OK) && (response3.Content is not null))
                {
                    content2 = response3.Content.ReadAsStringAsync().Result;


                    // An empty body deserializes to null. The method then returns null without
                    // throwing.
                    item = JsonConvert.DeserializeObject<AddItemResponse>(content2);

                }
            }

            //SOMETIMES an internal error can be false positive and the data is actually in the platform.
            //The program needs to proceed to the next steps anyway.


            //{ "encodedContent":"{\"error\":{\"code\":400,\"message\":\"Some titles and types could not be resolved and the resulting deployment may not succeed.\",\"details\":[],\"messageCode\":\"CONT_0063\",\"type\":\"system_exception\"}}","encodingEncoded":"gzip,base64"}
            catch (JsonReaderException exc1)
            {
                log.Error("Error on AddItemDash. Https error response cannot be read as json. " + content2);
                throw new Exception("Could not add Dashboard apps.");
            }
            catch (Exception exc1)
            {
                log.Error("AddItem error: " + exc1);
                throw new Exception("Could not add Dashboard apps.");
            }

            return item;

        }

        //XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXSearcherXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX

        private async static Task<AddItemResponse> AddItemSearcher(ArcGISPortal portal, List<KeyValuePair<string, string>> postData, string user, string folderId, string token)
        {
            AddItemResponse item = null;

            string content1 = string.Empty;
            try
            {

                string url1 = $"{portal.PortalUri}/sharing/rest/content/users/{user}/" + folderId + "/addItem";
                postData.Add(new KeyValuePair<string, string>("f", "json"));
                postData.Add(new KeyValuePair<string, string>("token", token));
                HttpContent web_content = new FormUrlEncodedContent(postData);
                var response2 = await MainModule.HttpClient.PostAsync(url1, web_content);
                if ((response2.StatusCode == HttpStatusCode.OK) && (response2.Content is not null))
                {
                    content1 = response2.Content.ReadAsStringAsync().Result;

                    // If the body deserializes to null, the next line throws and ends in "Could
                    // not add Searcher app."
                    item = JsonConvert.DeserializeObject<AddItemResponse>(content1);

                    //Only one app is opened.
                    MainModule.WebAppLink = portal.PortalUri?.ToString() + "apps/webappviewer/index.html?id=" + item.id;
                }

            }
            catch (JsonReaderException exc1)
            {
                MainModule.Log.Error("Error on AddItemSearcher. Https error response cannot be read as json. " + content1);
                throw new Exception("Could not add Searcher app.");
            }
            catch (Exception exc1)
            {
                MainModule.Log.Error("Error caught on Add Item Searcher: " + exc1);
                throw new Exception("Could not add Searcher app.");

            }

            return item;

        }


        #endregion Add Item to Maps

        //XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXUpdate Service XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX

        #region UpdateSearcher
        private async static Task<UpdateItemResponse> UpdateSearcher(ArcGISPortal portal, string user, string itemId, string itemUrl, string token)
        {
            UpdateItemResponse uir = null;
            string response_content = string.Empty;
            try
            {
                string urlw1 = $"{portal.PortalUri}/sharing/rest/content/users/{user}/items/" + itemId + "/update";

                // The token is sent in the form body, like the other portal calls here.
                HttpContent content1 = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                                    {
                                        new KeyValuePair<string, string>("f", "json"),
                                        new KeyValuePair<string, string>("url", itemUrl),
                                        new KeyValuePair<string, string>("token", token)  //had to add
                                    }
                );


                //Admin Service Call
                var response4 = await MainModule.HttpClient.PostAsync(urlw1, content1);
                if ((response4.StatusCode == HttpStatusCode.OK) && (response4.Content is not null))
                {
                    response_content = response4.Content.ReadAsStringAsync().Result;

                    //The query return object is more complex
                    //My items and shared add more JSON attributes.

                    uir = JsonConvert.DeserializeObject<UpdateItemResponse>(response_content);


                };
            }

            catch (JsonReaderException exc1)
            {
                MainModule.Log.Error("Error on UpdateSearcher. Https error response cannot be read as json. " + response_content);
                throw new Exception("Could not update Searcher app.");
            }
            catch (Exception exc2)
            {
                MainModule.Log.Debug("ERROR in Update Searcher App: " + exc2.ToString());
                throw new Exception("Could not update Searcher app.");
            }

            return uir;

        }

        #endregion UpdateSearcher
    }
}
