/*
 * Fills a dashboard item template with concrete ids. The method walks the template's widgets, URL
 * parameters and layout, and swaps angle-bracket placeholder ids for GUIDs generated once per
 * call. It also points each matched widget's first dataset at one of the passed-in layer ids, with
 * the map widget as owner. Within one call a placeholder always maps to the same GUID, so
 * references between widgets, parameters and layout items stay consistent. The template object
 * itself is edited and returned, so each dashboard needs a fresh template.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Text.Json;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Security.Cryptography;

namespace RiMAP
{
    partial class PortalLibrary
    {
        /// <summary>
        /// Returns the same JObject passed as statusItemDataTemplate, edited in place. A second
        /// call on that instance finds most placeholders already gone. projectLayerId goes to the
        /// two serial charts and the list, trajectoryLayerId to the table and pie charts, and
        /// overviewLayerId to param1. Any failure is logged and replaced by a plain Exception,
        /// including a missing key that makes an indexer or SelectToken return null.
        /// </summary>
        private static JObject CreateStatusDashboardItemData(JObject statusItemDataTemplate, string webmapItemId, string projectLayerId, string trajectoryLayerId, string overviewLayerId)
        {
            MainModule.Log.Debug(@"..Status Dashboard template data..");
            // This empty object is only a default. It is overwritten with the template on success,
            // and it is never returned on failure because the catch always throws.
            JObject jobjItemData = new JObject();
            try
            {
                // Create Ids
                string mainWidgetId = Guid.NewGuid().ToString();
                // All ids are created before any loop because widgets visited early reference
                // widgets visited later. For example, the map widget's filter targets need
                // tableWidgetId before the table widget itself is reached.
                string recordPointcloudGraphWidgetId = Guid.NewGuid().ToString();
                string recordImageryGraphWidgetId = Guid.NewGuid().ToString();
                string tableWidgetId = Guid.NewGuid().ToString();
                string pieWidgetColorizedId = Guid.NewGuid().ToString();
                string pieWidgetClassifiedId = Guid.NewGuid().ToString();
                string listWidgetId = Guid.NewGuid().ToString();
                // param1Id is used only as the id of the param1 URL parameter, and nothing else in
                // the template is rewritten to point at it.
                string param1Id = Guid.NewGuid().ToString();

                // update widgets
                foreach (var widget in statusItemDataTemplate.SelectToken("widgets"))
                {
                    // --------------------- Map
                    if (widget["type"].ToString() == "mapWidget")
                    {
                        
                        // The map widget shows the web map item and takes mainWidgetId, which the
                        // datasets updated below use as their ownerId.
                        widget["itemId"] = webmapItemId;
                        widget["id"] = mainWidgetId;
                        // A map widget without an events array makes this foreach throw, which
                        // ends in the generic exception below.
                        foreach (var evnt in widget.SelectToken("events"))
                        {
                            // Only filter actions of extentChanged events are rewritten, so other
                            // map events keep their template target ids.
                            if (evnt["type"].ToString() == "extentChanged")
                            {
                                foreach (var action in evnt["actions"])
                                {
                                    if (action["type"].ToString() == "filter")
                                    {
                                        foreach (var target in action["targets"])
                                        {
                                            // The target has the form "widget#layer", for example
                                            // "<TABLE_WIDGET_RECORDS>#main". Only the widget part
                                            // is replaced, and the layer part is copied unchanged.
                                            // A value without '#' makes targetIdParts[1] throw, and
                                            // any text after a second '#' is dropped.
                                            string[] targetIdParts = target["targetId"].ToString().Split(new char[] { '#' });
                                            string itemid = targetIdParts[0];
                                            string layerid = targetIdParts[1];

                                            // A widget part matching none of the three
                                            // placeholders leaves newItemId empty, so "X#main"
                                            // becomes "#main". The other target rewrites below use
                                            // a switch, which leaves unmatched values alone
                                            // instead.
                                            string newItemId = string.Empty;
                                            if (itemid == "<PIE_CHART_WIDGET_CLASSIFIED>")
                                            {
                                                newItemId = pieWidgetClassifiedId;
                                            }
                                            if (itemid == "<PIE_CHART_WIDGET_COLORIZED>")
                                            {
                                                newItemId = pieWidgetColorizedId;
                                            }
                                            if (itemid == "<TABLE_WIDGET_RECORDS>")
                                            {
                                                newItemId = tableWidgetId;
                                            }

                                            target["targetId"] = newItemId + "#" + layerid;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // --------------------- Pointcloud
                    if (widget["type"].ToString() == "serialChartWidget")
                    {
                        // Both serial charts are matched by name and get projectLayerId. Only
                        // datasets[0] is rewritten, so any extra datasets keep their template
                        // values, and a chart with another name keeps its template id.
                        if (widget["name"].ToString() == "Point cloud")
                        {
                            widget["id"] = recordPointcloudGraphWidgetId;
                            widget["datasets"][0]["dataSource"]["layerId"] = projectLayerId;
                            widget["datasets"][0]["dataSource"]["ownerId"] = mainWidgetId;
                        }
                        if (widget["name"].ToString() == "Imagery")
                        {
                            widget["id"] = recordImageryGraphWidgetId;
                            widget["datasets"][0]["dataSource"]["layerId"] = projectLayerId;
                            widget["datasets"][0]["dataSource"]["ownerId"] = mainWidgetId;
                        }
                    }

                    // --------------- Record table
                    if (widget["type"].ToString() == "tableWidget" && widget["name"].ToString() == "Record table")
                    {
                        // The record table reads the trajectory layer, unlike the serial charts
                        // and the details list, which read the project layer.
                        widget["id"] = tableWidgetId;
                        widget["datasets"][0]["dataSource"]["layerId"] = trajectoryLayerId;
                        widget["datasets"][0]["dataSource"]["ownerId"] = mainWidgetId;
                        foreach (var evnt in widget.SelectToken("events"))
                        {
                            if (evnt["type"].ToString() == "selectionChanged")
                            {
                                foreach (var action in evnt["actions"])
                                {
                                    // These actions address the map as a whole, so only an exact
                                    // "<MAP_WIDGET_ID>" target without a "#layer" suffix is
                                    // replaced.
                                    if (action["type"].ToString() == "zoom" || action["type"].ToString() == "flashGeometry" || action["type"].ToString() == "identify")
                                    {
                                        foreach (var target in action["targets"])
                                        {
                                            if (target["targetId"].ToString() == "<MAP_WIDGET_ID>")
                                            {
                                                target["targetId"] = mainWidgetId;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // --------------- Pie chart
                    if (widget["type"].ToString() == "pieChartWidget")
                    {
                        // Colorized
                        if (widget["name"].ToString() == "Colorized chart")
                        {
                            widget["id"] = pieWidgetColorizedId;
                            widget["datasets"][0]["dataSource"]["layerId"] = trajectoryLayerId;
                            widget["datasets"][0]["dataSource"]["ownerId"] = mainWidgetId;
                            foreach (var evnt in widget.SelectToken("events"))
                            {
                                if (evnt["type"].ToString() == "selectionChanged")
                                {
                                    foreach (var action in evnt["actions"])
                                    {
                                        if (action["type"].ToString() == "filter")
                                        {
                                            foreach (var target in action["targets"])
                                            {
                                                // This is an exact-match switch. The trajectory
                                                // placeholder pair becomes mainWidgetId + "#" +
                                                // trajectoryLayerId, "<TABLE_WIDGET_RECORDS>#main"
                                                // becomes tableWidgetId + "#main", and any other
                                                // target text stays as in the template.
                                                switch(target["targetId"].ToString()){
                                                    case "<MAP_WIDGET_ID>#<FEATURE_SERVICE_TRAJECTORY_LAYER_ID>":
                                                        target["targetId"] = mainWidgetId + "#" + trajectoryLayerId;
                                                        break;
                                                    case "<TABLE_WIDGET_RECORDS>#main":
                                                        target["targetId"] = tableWidgetId + "#main";
                                                        break;
                                                }                                
                                                
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Classified
                        if (widget["name"].ToString() == "Classified chart")
                        {
                            // The wiring is the same as for the colorized chart, differing only in
                            // the widget name matched and the id assigned.
                            widget["id"] = pieWidgetClassifiedId;
                            widget["datasets"][0]["dataSource"]["layerId"] = trajectoryLayerId;
                            widget["datasets"][0]["dataSource"]["ownerId"] = mainWidgetId;
                            foreach (var evnt in widget.SelectToken("events"))
                            {
                                if (evnt["type"].ToString() == "selectionChanged")
                                {
                                    foreach (var action in evnt["actions"])
                                    {
                                        if (action["type"].ToString() == "filter")
                                        {
                                            foreach (var target in action["targets"])
                                            {
                                                switch(target["targetId"].ToString()){
                                                    case "<MAP_WIDGET_ID>#<FEATURE_SERVICE_TRAJECTORY_LAYER_ID>":
                                                        target["targetId"] = mainWidgetId + "#" + trajectoryLayerId;
                                                        break;
                                                    case "<TABLE_WIDGET_RECORDS>#main":
                                                        target["targetId"] = tableWidgetId + "#main";
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // --------------- List widget
                    if (widget["type"].ToString() == "listWidget" && widget["name"].ToString() == "Details List")
                    {
                        // The details list is matched by both type and name, and it reads the
                        // project layer like the serial charts.
                        widget["id"] = listWidgetId;
                        widget["datasets"][0]["dataSource"]["layerId"] = projectLayerId;
                        widget["datasets"][0]["dataSource"]["ownerId"] = mainWidgetId;
                    }
                }



                // update parameter1
                foreach (var param in statusItemDataTemplate.SelectToken("urlParameters"))
                {
                    // Parameters are matched by label, and a parameter with another label keeps
                    // all its placeholders.
                    if (param["label"].ToString() == "param1")
                    {
                        param["id"] = param1Id;
                        // param1 reads the overview layer. Apart from this, overviewLayerId is
                        // used only in the map filter target below.
                        param["datasets"][0]["dataSource"]["layerId"] = overviewLayerId;
                        param["datasets"][0]["dataSource"]["ownerId"] = mainWidgetId;
                        foreach (var param_evnt in param.SelectToken("events"))
                        {
                            if (param_evnt["type"].ToString() == "parameterChanged")
                            {
                                foreach (var param_evnt_action in param_evnt["actions"])
                                {
                                    // Zoom targets are the bare map placeholder, as in the table's
                                    // selection events.
                                    if (param_evnt_action["type"].ToString() == "zoom")
                                    {
                                        foreach (var target in param_evnt_action["targets"])
                                        {
                                            if (target["targetId"].ToString() == "<MAP_WIDGET_ID>")
                                            {
                                                target["targetId"] = mainWidgetId;
                                            }
                                        }
                                    }

                                    // An action has a single type, so at most one of the zoom and
                                    // filter blocks runs for it.
                                    if (param_evnt_action["type"].ToString() == "filter")
                                    {
                                        foreach (var target in param_evnt_action["targets"])
                                        {
                                            // The two map layer placeholders become real layer
                                            // ids, while widget targets keep the literal "main"
                                            // layer part. For example,
                                            // "<GRAPH_WIDGET_IMAGERY>#main" becomes
                                            // recordImageryGraphWidgetId + "#main". Unmatched
                                            // targets stay unchanged.
                                            switch (target["targetId"].ToString())
                                            {
                                                case "<MAP_WIDGET_ID>#<FEATURE_SERVICE_OVERVIEW_LAYER_ID>":
                                                    target["targetId"] = mainWidgetId + "#" + overviewLayerId;
                                                    break;
                                                case "<MAP_WIDGET_ID>#<FEATURE_SERVICE_TRAJECTORY_LAYER_ID>":
                                                    target["targetId"] = mainWidgetId + "#" + trajectoryLayerId;
                                                    break;
                                                case "<PIE_CHART_WIDGET_COLORIZED>#main":
                                                    target["targetId"] = pieWidgetColorizedId + "#main";
                                                    break;
                                                case "<PIE_CHART_WIDGET_CLASSIFIED>#main":
                                                    target["targetId"] = pieWidgetClassifiedId + "#main";
                                                    break;
                                                case "<GRAPH_WIDGET_IMAGERY>#main":
                                                    target["targetId"] = recordImageryGraphWidgetId + "#main";
                                                    break;
                                                case "<GRAPH_WIDGET_POINTCLOUD>#main":
                                                    target["targetId"] = recordPointcloudGraphWidgetId + "#main";
                                                    break;
                                                case "<TABLE_WIDGET_RECORDS>#main":
                                                    target["targetId"] = tableWidgetId + "#main";
                                                    break;
                                                case "<LIST_WIDGET_DETAILS>#main":
                                                    target["targetId"] = listWidgetId + "#main";
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // --------------------- Update id's in Layout
                foreach (var layout in statusItemDataTemplate.SelectToken("layout"))
                {
                    // Only item elements nested inside two stack levels, or inside a group at that
                    // depth, are rewritten. Item elements at any other depth keep their
                    // placeholder ids.
                    foreach (var element in layout)
                    {
                        if (element["type"].ToString() == "stackLayoutElement")
                        {
                            foreach (var stackedLayout in element.SelectToken("elements"))
                            {
                                if (stackedLayout["type"].ToString() == "stackLayoutElement")
                                {
                                    foreach (var componentEl in stackedLayout.SelectToken("elements"))
                                    {
                                        if (componentEl["type"].ToString() == "itemLayoutElement")
                                        {
                                            // Map, list, pie chart and table items are expected
                                            // directly in the inner stack, so only those five
                                            // placeholders are handled at this depth.
                                            switch (componentEl["id"].ToString())
                                            {
                                                case "<LIST_WIDGET_DETAILS>":
                                                    componentEl["id"] = listWidgetId;
                                                    break;
                                                case "<MAP_WIDGET_ID>":
                                                    componentEl["id"] = mainWidgetId;
                                                    break;
                                                case "<PIE_CHART_WIDGET_CLASSIFIED>":
                                                    componentEl["id"] = pieWidgetClassifiedId;
                                                    break;
                                                case "<PIE_CHART_WIDGET_COLORIZED>":
                                                    componentEl["id"] = pieWidgetColorizedId;
                                                    break;
                                                case "<TABLE_WIDGET_RECORDS>":
                                                    componentEl["id"] = tableWidgetId;
                                                    break;
                                            }
                                        }
                                        // Group elements are searched one level further, and only
                                        // for the two graph items. Other placeholders inside a
                                        // group are not replaced.
                                        if (componentEl["type"].ToString() == "groupLayoutElement")
                                        {
                                            foreach (var recordDataEl in componentEl.SelectToken("elements"))
                                            {
                                                if (recordDataEl["type"].ToString() == "itemLayoutElement")
                                                {
                                                    switch (recordDataEl["id"].ToString())
                                                    {
                                                        case "<GRAPH_WIDGET_POINTCLOUD>":
                                                            recordDataEl["id"] = recordPointcloudGraphWidgetId;
                                                            break;
                                                        case "<GRAPH_WIDGET_IMAGERY>":
                                                            recordDataEl["id"] = recordImageryGraphWidgetId;
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // This assigns the reference, not a copy, so the returned object is the caller's
                // template with all the edits above.
                jobjItemData = statusItemDataTemplate;
            }
            catch (Exception ex)
            {
                MainModule.Log.Error("Error caught on Create Status Dashboard Item: + " + ex);
                // The caller sees only this message. The underlying cause, such as which key was
                // missing, appears only in the error log line above.
                throw new Exception("Could not create apps.");
            }
            MainModule.Log.Debug(@"__Status Dashboard template data__ done.");
            return jobjItemData;
        }
    }
}
