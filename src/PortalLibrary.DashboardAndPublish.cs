/*
 * Builds the data for a dashboard item from a JSON template, and calls the portal REST API to
 * publish an uploaded item and to update an item's metadata. CreateDashboardItemDataAsync walks
 * the template's widgets and layout elements and replaces placeholder tokens such as
 * <MAP_WIDGET_ID> with freshly generated GUIDs and real item and layer IDs. Each generated ID must
 * be written both to its widget and to every event target and layout element that names it, or the
 * widgets lose their links to each other. PublishItem submits a publish job and polls its status
 * until it completes or fails. UpdateFeatureService posts new metadata; both use the shared
 * MainModule.HttpClient and a token supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Core.Events;
using ArcGIS.Desktop.Framework.Utilities;

namespace RiMAP
{
    internal partial class PortalLibrary
    {
        #region Dashboard

        /// <summary>
        /// Edits dashboardItemDataTemplate in place and returns that same JObject, so the caller's
        /// template is changed; a template that has already been through this method no longer
        /// holds the placeholders, and a second pass would match nothing.
        /// </summary>
        private static async Task<JObject> CreateDashboardItemDataAsync(ArcGISPortal portalSetelected, ObservableCollection<ProjectStatusVisDM> DMProjectStatusOC, JObject dashboardItemDataTemplate, string webmapItemId, string projectLayerId, string overviewLayerId, string trajectoryLayerId, CancelableProgressor cp)
        {
            MainModule.Log.Debug("..Dashboard template data..");
            // Collects the GlobalIds of projects flagged Show_statusdash, formatted for the active
            // portal type, to fill <STATUS_LIST> in the Project List expression.
            List<string> statusProjlist = new List<string>();
            foreach (ProjectStatusVisDM projSelected in DMProjectStatusOC)
            {
                MainModule.Log.Debug("for project in PSV...status? " + projSelected.Show_statusdash.ToString());
                if (projSelected.Show_statusdash)
                {
                    switch (MainModule.PortalType)
                    {
                        case "AGOL":
                            // AGOL form drops braces and spaces, e.g. "{1A2B-3C}" becomes
                            // "1A2B-3C".
                            statusProjlist.Add(projSelected.GlobalId.Replace("{", "").Replace("}", "").Replace(" ", ""));
                            break;
                        case "Enterprise":
                            // Enterprise form wraps the id in braces, e.g. "1A2B-3C" becomes
                            // "{1A2B-3C}"; any other PortalType value adds nothing for this
                            // project.
                            statusProjlist.Add("{" + projSelected.GlobalId + "}");
                            break;
                    }
                }
            }
            // With no flagged projects this stays empty, so <STATUS_LIST> is replaced by an empty
            // string.
            string statusProjListstring = string.Empty;
            if (statusProjlist.Count > 0)
            {
                // The verbatim separator is the three characters "," so ids a and b join to a","b;
                // the result only reads as a quoted list when the placeholder sits between quotes
                // in the expression.
                statusProjListstring = string.Join(@""",""", statusProjlist);
            }

            // input items for the Dashboard template
            JObject dashboardItemData = new JObject();

            try
            {
                // One new GUID per widget; each is reused for the widget's own id and for every
                // event target and layout element that names that widget.
                var mapWidgetId = System.Guid.NewGuid().ToString();
                var indWidgetNumProjectsId = System.Guid.NewGuid().ToString();
                var scWidgetRecordTimesId = System.Guid.NewGuid().ToString();
                var scWidgetScanDurationId = System.Guid.NewGuid().ToString();
                var listWidgetProjectsId = System.Guid.NewGuid().ToString();
                var scWidgetAvgAltitudeId = System.Guid.NewGuid().ToString();
                var listWidgetList1Id = System.Guid.NewGuid().ToString();

                // Colour arrays for the serial charts: the serial-number list feeds the
                // operating-hours chart, the project list feeds both per-record charts.
                var colorSerialNumList = await UtilitiesLibrary.CreateSerialNumColorList(cp);
               var ProjectColorList = await UtilitiesLibrary.CreateProjectTrajColorList(cp);

                // replace dashboard widget IDs with new IDs
                foreach (JToken widget in dashboardItemDataTemplate.SelectToken("widgets"))
                {
                  
                    // map widget
                    if (widget["type"].ToString() == "mapWidget")
                    {
                        // The map widget is the only widget that gets the web map item id; the
                        // other widgets reference it through mapWidgetId as their ownerId or event
                        // target.
                        widget["itemId"] = webmapItemId;
                        widget["id"] = mapWidgetId;

                        // On extentChanged, the map's filter actions point at other widgets as
                        // "<PLACEHOLDER>#layer"; only the part before '#' is swapped.
                        foreach (JToken wevents in widget.SelectToken("events"))
                        {
                            if (wevents["type"].ToString() == "extentChanged")
                            {
                                foreach (JToken action in wevents["actions"])
                                {
                                    if (action["type"].ToString() == "filter")
                                    {
                                        foreach (JToken wtarget in action["targets"])
                                        {
                                            // cut target id: <SER_CHART_WIDGET_AVG_ALTITUDE_ID>#points
                                            // at # and replace id if needed
                                            string[] targetIds = wtarget["targetId"].ToString().Split('#');
                                            // Split on '#', e.g.
                                            // "<SER_CHART_WIDGET_AVG_ALTITUDE_ID>#points" gives
                                            // ["<SER_CHART_WIDGET_AVG_ALTITUDE_ID>", "points"]; a
                                            // targetId with no '#' makes the index below throw,
                                            // which the catch turns into the generic exception.
                                            string targetIdPart = targetIds[0];
                                            string targetIdLayer = targetIds[1];
                                            string targetIdNew = string.Empty;
                                            // A prefix that matches none of these cases leaves
                                            // targetIdNew empty, so the target is rewritten to
                                            // just "#" plus the layer part.
                                            switch (targetIdPart)
                                            {
                                                case "<IND_WIDGET_NUM_PROJECTS_ID>":
                                                    targetIdNew = indWidgetNumProjectsId;
                                                    break;
                                                case "<SER_CHART_WIDGET_RECORD_TIMES_ID>":
                                                    targetIdNew = scWidgetRecordTimesId;
                                                    break;
                                                case "<SER_CHART_WIDGET_AVG_ALTITUDE_ID>":
                                                    targetIdNew = scWidgetAvgAltitudeId;
                                                    break;
                                                case "<LIST_WIDGET_PROJECT_LIST_ID>":
                                                    targetIdNew = listWidgetProjectsId;
                                                    break;
                                                case "<LIST_WIDGET_LIST_1_ID>":
                                                    targetIdNew = listWidgetList1Id;
                                                    break;
                                            }
                                            // Rejoins the new widget id with the original layer
                                            // suffix, e.g. "<new avg-altitude guid>#points".
                                            wtarget["targetId"] = targetIdNew + '#' + targetIdLayer;

                                        }
                                    }
                                }
                            }

                        }
                    }

                    // indicator widget
                    if (widget["type"].ToString() == "indicatorWidget" && widget["name"].ToString() == "Number of Projects")
                    {
                        // Matched on both type and name, so other indicator widgets in the
                        // template keep their ids unchanged.
                        widget["id"] = indWidgetNumProjectsId;
                        // Only the first dataset is rewired, to the overview layer, owned by the
                        // map widget.
                        widget["datasets"][0]["dataSource"]["layerId"] = overviewLayerId;
                        widget["datasets"][0]["dataSource"]["ownerId"] = mapWidgetId;
                    }

                    // list widget
                    if (widget["type"].ToString() == "listWidget")
                    {
                        // project list
                        if (widget["name"].ToString() == "Project List")
                        {

                            // This id must match the replacement for <LIST_WIDGET_PROJECT_LIST_ID>
                            // in the map's filter targets and in the stack layout below.
                            widget["id"] = listWidgetProjectsId;

                            // dataSource-script: replace
                            // <FEATURE_SERVICE_ITEM_ID> with rimapFeatureServiceItemId
                            // <PORTAL_URL> with portalSetelected.PortalUri
                            // <RiMAP_RELATIONSHIPCLASS_PROJECT_OVERVIEW> with correct name

                            string dataSourceScript = widget["datasets"][0]["dataSource"]["script"].ToString();
                            string replaceFeatureServiceItemId = "<FEATURE_SERVICE_ITEM_ID>";
                            // Regex.Replace is used as a plain text replace; the placeholder's
                            // letters, underscores and angle brackets carry no regex meaning, so
                            // they match literally.
                            string dataSourceScriptNew01 = Regex.Replace(dataSourceScript, replaceFeatureServiceItemId, MainModule.rimapFeatureServiceItemId);
                            string replacePortalURL = "<PORTAL_URL>";
                            string replacePortal = portalSetelected.PortalUri.ToString();
                            string dataSourceScriptNew02 = Regex.Replace(dataSourceScriptNew01, replacePortalURL, replacePortal);
                            string replaceOverview = "<RiMAP_RELATIONSHIPCLASS_PROJECT_OVERVIEW>";
                            string relationshipclassName = string.Empty;
                            // The relationship class name depends on the portal type; any other
                            // PortalType leaves it empty, so the placeholder is simply removed
                            // from the script.
                            switch (MainModule.PortalType)
                            {
                                case "AGOL":
                                    relationshipclassName = "rimap_rc_project_overview";
                                    break;
                                case "Enterprise":
                                    relationshipclassName = "Overview";
                                    break;
                            }
                            // The three replacements chain, each taking the previous result, and
                            // only the last string is written back to the dataset.
                            string dataSourceScriptNew03 = Regex.Replace(dataSourceScriptNew02, replaceOverview, relationshipclassName);
                            widget["datasets"][0]["dataSource"]["script"] = dataSourceScriptNew03;


                            // expression: replace links to Status Dashboard
                            // <STATUS_DASHBOARD_URL> with MainModule.StatusDashboardLink
                            // <STATUS_LIST> with statusProjListstring
                            string carouselExpression = widget["expression"].ToString();
                            string replaceStatusDashboardLink = "<STATUS_DASHBOARD_URL>";
                            // Inserts the status dashboard link from MainModule into the card
                            // expression; the project list from above fills <STATUS_LIST> next.
                            string carouselExpression01 = Regex.Replace(carouselExpression, replaceStatusDashboardLink, MainModule.StatusDashboardLink);
                            string replaceStatusList = "<STATUS_LIST>";
                            string carouselExpression02 = Regex.Replace(carouselExpression01, replaceStatusList, statusProjListstring);
                            widget["expression"] = carouselExpression02;

                            // events
                            foreach (JToken carouselwidget in widget.SelectToken("events"))
                            {
                                // Only selectionChanged events are rewired, and only their zoom,
                                // flashGeometry and identify targets that name the map widget.
                                if (carouselwidget["type"].ToString() == "selectionChanged")
                                {
                                    foreach (JToken carouselAction in carouselwidget["actions"])
                                    {
                                        //  zoom, flashGeometry, identify
                                        if (carouselAction["type"].ToString() == "zoom" || carouselAction["type"].ToString() == "flashGeometry" || carouselAction["type"].ToString() == "identify")
                                        {
                                            foreach (JToken caroselTarget in carouselAction["targets"])
                                            {
                                                if (caroselTarget["targetId"].ToString() == "<MAP_WIDGET_ID>")
                                                {
                                                    // Lets selecting a project card zoom to, flash or
                                                    // identify that project on the new map widget.
                                                    caroselTarget["targetId"] = mapWidgetId;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                        }

                        // summary list
                        if (widget["name"].ToString() == "Summary List")
                        {
                            // This id must match the itemLayoutElement replacement for
                            // <LIST_WIDGET_LIST_1_ID> further down.
                            widget["id"] = listWidgetList1Id;
                            // datasets: <FEATURE_SERVICE_ITEM_ID>, <PORTAL_URL>, <RiMAP_RELATIONSHIPCLASS_PROJECT_OVERVIEW>
                                string dataSourceScript = widget["datasets"][0]["dataSource"]["script"].ToString();
                                string replaceFeatureServiceItemId = "<FEATURE_SERVICE_ITEM_ID>";
                                string dataSourceScriptNew01 = Regex.Replace(dataSourceScript, replaceFeatureServiceItemId, MainModule.rimapFeatureServiceItemId);
                                string replacePortalURL = "<PORTAL_URL>";
                                string replacePortal = portalSetelected.PortalUri.ToString();
                                string dataSourceScriptNew02 = Regex.Replace(dataSourceScriptNew01, replacePortalURL, replacePortal);
                                string replaceOverview = "<RiMAP_RELATIONSHIPCLASS_PROJECT_OVERVIEW>";
                                string relationshipclassName = string.Empty;
                                switch (MainModule.PortalType)
                                {
                                    case "AGOL":
                                        relationshipclassName = "rimap_rc_project_overview";
                                        break;
                                    case "Enterprise":
                                        relationshipclassName = "Overview";
                                        break;
                                }
                                string dataSourceScriptNew03 = Regex.Replace(dataSourceScriptNew02, replaceOverview, relationshipclassName);
                                widget["datasets"][0]["dataSource"]["script"] = dataSourceScriptNew03;


                            // events
                            foreach (JToken list1widget in widget.SelectToken("events"))
                            {
                                // Here only zoom actions are rewired; other action types keep
                                // their targets as they are in the template.
                                if (list1widget["type"].ToString() == "selectionChanged")
                                {
                                    foreach (JToken widget_sel_chang_action in list1widget["actions"])
                                    {
                                        //  zoom
                                        if (widget_sel_chang_action["type"].ToString() == "zoom")
                                        {
                                            foreach (JToken widget_target in widget_sel_chang_action["targets"])
                                            {
                                                if (widget_target["targetId"].ToString() == "<MAP_WIDGET_ID>")
                                                {
                                                    widget_target["targetId"] = mapWidgetId;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // imperial units: replace the list expression
                            if (MainModule.ChosenUnits == "Imperial")
                            {
                                // For Imperial units the whole template expression is replaced.
                                // Speeds use 0.621371, e.g. 100 km/h rounds to 62 mph; distances
                                // go metres to feet to miles, e.g. 1609 m * 3.28084 = 5278.9 ft, /
                                // 5280 = 1.0 mi. Any other ChosenUnits value keeps the template's
                                // own expression.
                                widget["expression"] = "var kmphtomph = 0.621371\n\nvar inmphCapSpeed = Round(($datapoint.AvgCaptureSpeed * kmphtomph),0)\n\nvar mtoft = 3.28084\n\nvar inMi = Round(($datapoint[\"ScanOnDistance\"]*mtoft)/5280,1)\nvar resultMi = IIF(inMi<0, inMi*5280, inMi)\nvar unit = IIF(inMi<0, 'ft', 'mi')\n\nvar inMiCaptured = Round(($datapoint.CaptureDistance*mtoft)/5280,1)\nvar resultMiCaptured = IIF(inMiCaptured<0, inMiCaptured*5280, inMiCaptured)\nvar unitCaptured = IIF(inMiCaptured<0, 'ft', 'mi')\n\nreturn {\n  textColor: '',\n  backgroundColor: '',\n  separatorColor:'',\n  selectionColor: '#353535',\n  selectionTextColor: '',\n  attributes: {\n      cardHeight: 'auto',\n      cardBkgColor: '',\n      //radius: '5px',\n      //imgSrc: pic,\n      //imgSize: '76px',\n      imgObjectFit: 'scale-down',\n      title: $datapoint.ProjectName,\n      titleFontSize: '12px',\n      textFontSize:'40px',\n      headingFontSize: 'small',\n      //timings: 'Avg capture speed: '+'<br>'+$datapoint.AvgCaptureSpeed + 'km/h'+'<br>' +'<br>'+'Capture time %: '+'<br>'+$datapoint.AcquiRatio +'%',\n      //descripFontSize: 'large',\n      //distances:'Total length: '+'<br>'+resultKM+unit+'<br>'+'<br>'+ 'Capture Distance: '+'<br>'+ resultKMCpatured+unitCaptured, \n      \n      avgCapSpeedHeading: 'Average capture speed',\n      avgCapSpeedItem: inmphCapSpeed + 'mph',\n      percentCapTimeHeading: 'Capture time %',\n      percentCapTimeItem: $datapoint.AcquiRatio + '%',\n      lengthHeading: 'Total length',\n      lengthItem:resultMi+unit,\n      capDistanceHeading:'Total capture distance',\n      capDistanceItem:resultMiCaptured+unitCaptured,\n   }\n}";
                            }

                        }
                    }


                    // serial chart widgets
                    if (widget["type"].ToString() == "serialChartWidget")
                    {
                        // serial No Operating Hours
                        if (widget["name"].ToString() == "Serial Number Operating Hours")
                        {
                            // "Serial Number Operating Hours" takes the scan-duration id, matching
                            // the <SER_CHART_WIDGET_SCAN_DURATION_ID> layout placeholder.
                            widget["id"] = scWidgetScanDurationId;
                            // Each serial chart reads the trajectory layer, with the map widget as
                            // its owner.
                            widget["datasets"][0]["dataSource"]["layerId"] = trajectoryLayerId;
                            widget["datasets"][0]["dataSource"]["ownerId"] = mapWidgetId;

                            // events
                            foreach (JToken wevents in widget.SelectToken("events"))
                            {
                                if (wevents["type"].ToString() == "selectionChanged")
                                {
                                    foreach (JToken action in wevents["actions"])
                                    {
                                        if (action["type"].ToString() == "filter")
                                        {
                                            foreach (JToken wtarget in action["targets"])
                                            {
                                                // Only the exact combined placeholder is matched;
                                                // the result is "<map guid>#<trajectory layer id>".
                                                if (wtarget["targetId"].ToString() == "<MAP_WIDGET_ID>#<FEATURE_SERVICE_TRAJECTORY_LAYER_ID>")
                                                {
                                                    wtarget["targetId"] = mapWidgetId + '#' + trajectoryLayerId;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // category
                            widget["category"]["colors"] = JArray.FromObject(colorSerialNumList);
                        }

                        // scan per recordtime
                        if (widget["name"].ToString() == "Scan Time Per Record")
                        {
                            // This chart and "Ave Altitude Per Record" reference each other
                            // through their "#main" targets, so both of their ids must be
                            // generated before either widget is processed.
                            widget["id"] = scWidgetRecordTimesId;
                            widget["datasets"][0]["dataSource"]["layerId"] = trajectoryLayerId;
                            widget["datasets"][0]["dataSource"]["ownerId"] = mapWidgetId;

                            // events
                            foreach (JToken wevents in widget.SelectToken("events"))
                            {
                                if (wevents["type"].ToString() == "selectionChanged")
                                {
                                    foreach (JToken action in wevents["actions"])
                                    {
                                        //  zoom, filter and flashGeometry 
                                        if (action["type"].ToString() == "flashGeometry" || action["type"].ToString() == "filter" || action["type"].ToString() == "zoom")
                                        {
                                            foreach (JToken wtarget in action["targets"])
                                            {
                                                // Handles three target forms: the bare map widget,
                                                // map plus trajectory layer, and the
                                                // average-altitude chart's main series.
                                                switch (wtarget["targetId"].ToString())
                                                {
                                                    case "<MAP_WIDGET_ID>":
                                                        wtarget["targetId"] = mapWidgetId;
                                                        break;
                                                    case "<MAP_WIDGET_ID>#<FEATURE_SERVICE_TRAJECTORY_LAYER_ID>":
                                                        wtarget["targetId"] = mapWidgetId + '#' + trajectoryLayerId;
                                                        break;
                                                    case "<SER_CHART_WIDGET_AVG_ALTITUDE_ID>#main":
                                                        wtarget["targetId"] = scWidgetAvgAltitudeId + "#main";
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // category
                            widget["category"]["colors"] = JArray.FromObject(ProjectColorList);
                        }

                        // scan per ave altitude
                        if (widget["name"].ToString() == "Ave Altitude Per Record")
                        {
                            // This id is also written into the map's extentChanged targets and
                            // into the record-times chart's "#main" target.
                            widget["id"] = scWidgetAvgAltitudeId;
                            widget["datasets"][0]["dataSource"]["layerId"] = trajectoryLayerId;
                            widget["datasets"][0]["dataSource"]["ownerId"] = mapWidgetId;

                            // events
                            foreach (JToken wevents in widget.SelectToken("events"))
                            {
                                if (wevents["type"].ToString() == "selectionChanged")
                                {
                                    foreach (JToken action in wevents["actions"])
                                    {
                                        //  filter and flashGeometry 
                                        if (action["type"].ToString() == "flashGeometry" || action["type"].ToString() == "filter")
                                        {
                                            foreach (JToken wtarget in action["targets"])
                                            {
                                                switch (wtarget["targetId"].ToString())
                                                {
                                                    case "<MAP_WIDGET_ID>":
                                                        wtarget["targetId"] = mapWidgetId;
                                                        break;
                                                    case "<MAP_WIDGET_ID>#<FEATURE_SERVICE_TRAJECTORY_LAYER_ID>":
                                                        wtarget["targetId"] = mapWidgetId + '#' + trajectoryLayerId;
                                                        break;
                                                    // The mirror of the record-times chart's link to
                                                    // this chart, so a selection in either chart filters
                                                    // the other.
                                                    case "<SER_CHART_WIDGET_RECORD_TIMES_ID>#main":
                                                        wtarget["targetId"] = scWidgetRecordTimesId + "#main";
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // category
                            widget["category"]["colors"] = JArray.FromObject(ProjectColorList);
                        }
                    }

                }

                // replace layout element ids with the new widget ids
                foreach (JToken layout in dashboardItemDataTemplate.SelectToken("layout.rootElement.elements"))
                {
                    string LayoutType = layout["type"].ToString();

                    // stack layout
                    if (LayoutType == "stackLayoutElement")
                    {
                        foreach (JToken elementWidget in layout.SelectToken("elements"))
                        {
                            // The five widgets stacked in this layout; the map and the summary
                            // list are handled as item layout elements below.
                            switch (elementWidget["id"].ToString())
                            {
                                case "<LIST_WIDGET_PROJECT_LIST_ID>":
                                    elementWidget["id"] = listWidgetProjectsId;
                                    break;
                                case "<IND_WIDGET_NUM_PROJECTS_ID>":
                                    elementWidget["id"] = indWidgetNumProjectsId;
                                    break;
                                case "<SER_CHART_WIDGET_SCAN_DURATION_ID>":
                                    elementWidget["id"] = scWidgetScanDurationId;
                                    break;
                                case "<SER_CHART_WIDGET_RECORD_TIMES_ID>":
                                    elementWidget["id"] = scWidgetRecordTimesId;
                                    break;
                                case "<SER_CHART_WIDGET_AVG_ALTITUDE_ID>":
                                    elementWidget["id"] = scWidgetAvgAltitudeId;
                                    break;
                            }
                        }
                    }

                    // item layout
                    if (LayoutType == "itemLayoutElement")
                    {
                        // Item layout elements carry their widget id directly on the element, not
                        // in a nested elements array.
                        switch (layout["id"].ToString())
                        {
                            case "<MAP_WIDGET_ID>":
                                layout["id"] = mapWidgetId;
                                break;
                            case "<LIST_WIDGET_LIST_1_ID>":
                                layout["id"] = listWidgetList1Id;
                                break;
                        }
                    }
                }

                // Hands back the edited template itself, not a copy.
                dashboardItemData = dashboardItemDataTemplate;
            }
            catch (Exception ex)
            {
                // Logs the full exception, then throws a generic one, so the original exception
                // reaches the log but not the caller.
                MainModule.Log.Error("Error caught on Create Dashboard Item: + " + ex);
                throw new Exception("Could not create apps.");
            }          

            MainModule.Log.Debug("__Dashboard template data__done.");
            return dashboardItemData;
        }


        #endregion


        #region REST API HTTP Request

        // basic portal operations

        //publish item
        internal static async Task<PublishItemResponse> PublishItem(ArcGISPortal portal, string user, string folderId, string itemId, string publishParameters, string token)
        {
            // Returns the deserialized publish response once the publish job has completed, and
            // null on a non-OK status, a failed or unknown job status, or any exception.
            MainModule.Log.Info("...Publish Item...");

            // REST API:  Publish item submission
            // HTTP Reference:  https://developers.arcgis.com/rest/users-groups-and-items/publish-item.htm

            // the result we need from this publshing operation is the item hosted feature service Id
            // step 1: publish submission to get a job id, from which we can then get the hosted feature service Id
            //         POST https://www.arcgis.com/sharing/rest/content/users/<user>/<folder>/publish

            // step 2: check status
            //         GET https://www.arcgis.com/sharing/rest/content/users/<user>/items/<itemid>/status

            PublishItemResponse response = null;

            try
            {
                // The publish endpoint is scoped to the user's folder; the status check below is
                // scoped to the user's items instead.
                string requestUri = $"{portal.PortalUri}/sharing/rest/content/users/{user}/{folderId}/publish/";

                //optional publish parameters
                string fileType = "fileGeodatabase";

                // Form fields for the publish call. The uploaded item is published as a file
                // geodatabase, the source item is to be deleted when the job finishes, and the
                // token goes in the form body, not in a header.
                var values = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("f", "json"),
                    new KeyValuePair<string, string>("itemId", itemId),
                    new KeyValuePair<string, string>("fileType", fileType),
                    new KeyValuePair<string, string>("publishParameters", publishParameters),
                    new KeyValuePair<string,string>("deleteSourceItemUponCompletion","true" ),
                    new KeyValuePair<string,string>("maxRecordCount","-1" ),
                    new KeyValuePair<string,string>("targetSR","{'wkid':3857}" ),
                    new KeyValuePair<string, string>("token", token)
                    
                 };

                // encode the content
                var content = new FormUrlEncodedContent(values);

                // POST request to publish
                var publishResponse = await MainModule.HttpClient.PostAsync(requestUri, content);
                
                // Any status other than 200, or no content, skips the status polling and returns
                // the initial null.
                if (publishResponse.StatusCode == HttpStatusCode.OK && publishResponse.Content != null)
                {
                    // Read the response as a JSON string
                    var jsonResponse = await publishResponse.Content.ReadAsStringAsync();

                    // Convert the JSON string to a strongly typed object
                    response = JsonConvert.DeserializeObject<PublishItemResponse>(jsonResponse);

                    // get status
                    string jobId = response.services[0].jobId;
                    // Only the first published service is considered; its job id and the new
                    // service item id build the status URL.
                    string serviceItemId = response.services[0].serviceItemId;
                    // The token and job id travel as query parameters, because the status check is
                    // a GET.
                    string statusRequestUrl = $"{portal.PortalUri}" + @"sharing/rest/content/users/" + user + @"/items/" + serviceItemId + "/status?f=json&jobType=publish" + $"&jobId={jobId}" + @"&token=" + token;

                    // GET request to check status
                    var statusResponse = await MainModule.HttpClient.GetAsync(statusRequestUrl);
                    // A non-OK first status response ends the method with null, without polling.
                    if (statusResponse.StatusCode == HttpStatusCode.OK && statusResponse.Content != null)
                    {
                        // The ?. in the loop condition below stops the polling when the body does
                        // not deserialize into a status.
                        JobStatus status = JsonConvert.DeserializeObject<JobStatus>(await statusResponse.Content.ReadAsStringAsync());

                        // poll until the job has failed or completed
                        while (status?.Status != null && status.Status != "failed" && status.Status != "completed")
                        {
                            // Any status that is neither "failed" nor "completed", e.g.
                            // "processing", is logged and polled again; the loop has no cap on the
                            // number of tries.
                            MainModule.Log.Debug($"Status: " + status.Status);
                            // Sleeps on the calling thread for one second between status requests.
                            System.Threading.Thread.Sleep(1000); // wait for 1 second before checking the status again
                            statusResponse = await MainModule.HttpClient.GetAsync(statusRequestUrl);
                            status = JsonConvert.DeserializeObject<JobStatus>(await statusResponse.Content.ReadAsStringAsync());
                        }

                        // get error if publish operation failed
                        switch (status?.Status)
                        {
                            // Only "completed" keeps the deserialized publish response as the
                            // return value.
                            case "completed":
                                MainModule.Log.Debug($"Publish operation completed.");
                                break;
                            case "failed":
                                MainModule.Log.Error($"Publish operation failed.");
                                response = null;
                                break;
                            // Reached when the status is null, so the job outcome is unknown and
                            // null is returned, as for a failed job.
                            default:
                                MainModule.Log.Error($"Publish operation status: " + status?.Status);
                                response = null;
                                break;
                        }
                    }
                    else
                    {
                        MainModule.Log.Error($"Publish status request failed: " + statusResponse.StatusCode);
                        response = null;
                    }
                }
                // Runs only when the post itself did not throw.
                content.Dispose();
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown. The method returns null when an error occurs.
                MainModule.Log.Error("ERROR in PublishItem: " + ex.Message);
                // Callers must treat null as any failure, whether in the HTTP call, the
                // deserialization, or the publish job.
                response = null;
            }
            return response;
        }


        //update a feature service
        internal static async Task<UpdateItemResponse> UpdateFeatureService(ArcGISPortal portal, string user, string itemId, string title, string description, string snippet, string tags, string token)
        {
            // Posts new metadata for an existing item; the returned object is never null.
            MainModule.Log.Debug("...Update Feature Service...title: " + title);

            // REST API:  Update item
            UpdateItemResponse response = new UpdateItemResponse();
            // Starting from an empty UpdateItemResponse means a non-OK reply or an exception still
            // returns an object, unlike PublishItem, which returns null.
            try
            {
                // Item-level update endpoint for the given user, e.g.
                // .../content/users/{user}/items/{itemId}/update.
                string requestUri = $"{portal.PortalUri}/sharing/rest/content/users/{user}/items/" + itemId + "/update";

                //REST API value pairs
                var values = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("f", "json"),
                    new KeyValuePair<string, string>("title", title),
                    new KeyValuePair<string, string>("description", description),
                    new KeyValuePair<string, string>("snippet", snippet),
                    new KeyValuePair<string, string>("token", token),
                    new KeyValuePair<string, string>("tags", tags)
                };

                // encode the content
                var content = new FormUrlEncodedContent(values);

                // POST request to update feature service
                var updateResponse = await MainModule.HttpClient.PostAsync(requestUri, content);

                // if response is successful
                if (updateResponse.StatusCode == HttpStatusCode.OK && updateResponse.Content != null)
                {
                    // return a response object
                    var responseAsString = updateResponse.Content.ReadAsStringAsync();
                    // The body is read through .Result on the read task, then deserialized into
                    // the return value.
                    response = Newtonsoft.Json.JsonConvert.DeserializeObject<UpdateItemResponse>(responseAsString.Result);
                }
                else
                {
                    // On a non-OK reply only the headers are logged, and the empty response object
                    // is returned.
                    MainModule.Log.Error($"http response headers: " + updateResponse.Headers.ToString());
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged at debug level and not rethrown, so the caller receives
                // the empty response object.
                MainModule.Log.Debug("ERROR in Update Feature Service: " + ex.ToString());
            }

            // Either the deserialized reply or the empty object created at the start.
            return response;
        }

        #endregion
    }
}
