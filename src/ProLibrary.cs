using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;

using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using ArcGIS.Core.Geometry;

namespace RiMAP
{
    /// <summary>
    /// library of Ultimate Road Inventory RIMap (URI RiMAP) methods for working with Pro API library
    /// </summary>
    internal class ProLibrary
    {
        /// <summary>
        /// Creates a polygon feature layer with a unique value renderer and adds it to the specified map in Pro
        /// </summary>
        /// <param name="polygonFCName">name of feature class with data</param>
        /// <param name="scene">map to use to create renderer needed to set as renderer on the feature layer</param>
        /// <param name="gdb_path">geodatabase path to get feature class</param>
        /// <returns></returns>
        internal static FeatureLayer CreatePolygonLayerWithRGB(string polygonFCName, Map scene, string gdb_path)
        {
            // A null feature class name is rejected before the thread check. A null gdb_path is
            // not checked here; it fails inside the try and gives null.
            if (polygonFCName == null)
                throw new ArgumentNullException("polygonFCName");

            MainModule.Log.Info("..Create Polygon Layer.." + polygonFCName);
            // must be on the MCT to do anything with the geodatabase
            if (!QueuedTask.OnWorker)
            {
                // Geodatabase and layer calls must run on the MCT, so callers wrap this method in
                // QueuedTask.Run.
                throw new ArcGIS.Core.CalledOnWrongThreadException();
            }

            // This is checked before anything is opened, so no layer is created without an active
            // map view, even though the layer goes into the map passed in.
            if (MapView.Active == null)
                throw new InvalidOperationException("Cannot add Overview because there is no active map");

            // must be for sde and fgdb...not just .gdb!
            try
            {
                Geodatabase geodatabase = null;

                // The type test reads the last four characters and is case-sensitive.
                // "C:\db\prod.sde" opens as an enterprise connection file, while "prod.SDE",
                // ".gdb" and ".geodatabase" paths take the file branch. A null, relative or
                // too-short path throws inside the try, and the method returns null.
                if (gdb_path.Substring(gdb_path.Length - 4) == ".sde")                    
                    geodatabase = new Geodatabase(new DatabaseConnectionFile(new Uri(gdb_path, UriKind.Absolute)));                // SDE
                else
                    geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(gdb_path, UriKind.Absolute)));         // non-SDE
                
                // OPEN and LOAD feature class to DISPLAY
                using (geodatabase)
                {
                    // Open a featureClass
                    FeatureLayerCreationParams flayerParams = new FeatureLayerCreationParams(geodatabase.OpenDataset<FeatureClass>(polygonFCName))
                    {
                        MinimumScale = 200000,
                        MapMemberPosition = MapMemberPosition.AddToTop
                    };

                    // 1) basic renderer
                    FeatureLayer flayer = LayerFactory.Instance.CreateLayer<FeatureLayer>(flayerParams, scene);
                    
                    // 2) Unique Value renderer based on ProjectType field
                    // PolyType domain - ES=existing alignment, ALS=additional mainline, MLS=mainline shift, BLS=bypass lane, ULS=ultimate alignment, KLS= auxiliary lane
                    // first set the 'rules' for each unique value class
                    List<CIMUniqueValue> lstUV_ALS = new List<CIMUniqueValue>();
                    // The FieldValues entry must equal the ProjectType value exactly, case
                    // included. Any value outside the five classes is drawn with the default
                    // symbol and listed as "all other values".
                    lstUV_ALS.Add(new CIMUniqueValue { FieldValues = new string[] { "ALS" } });
                    // Colour alpha runs from 0 to 100, where 100 is opaque. Each class fills at 25
                    // and outlines at 100, which gives a see-through tint with a solid border of
                    // the same hue.
                    CIMPolygonSymbol srmsALS = SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.CreateRGBColor(7, 86, 190, 25), SimpleFillStyle.Solid, new CIMSolidStroke { MiterLimit = 10, Width = 2.0, Color = ColorFactory.Instance.CreateRGBColor(7, 86, 190, 100) });
                    CIMUniqueValueClass ucResultsALS = new CIMUniqueValueClass { Editable = true, Label = "ALS", Patch = PatchShape.Default, Symbol = srmsALS.MakeSymbolReference(), Visible = true, Values = lstUV_ALS.ToArray() };

                    List<CIMUniqueValue> lstUV_MLS = new List<CIMUniqueValue>();
                    lstUV_MLS.Add(new CIMUniqueValue { FieldValues = new string[] { "MLS" } });
                    CIMPolygonSymbol srmsMLS = SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.CreateRGBColor(190, 21, 7, 25), SimpleFillStyle.Solid, new CIMSolidStroke { MiterLimit = 10, Width = 2.0, Color = ColorFactory.Instance.CreateRGBColor(190, 21, 7, 100) });
                    CIMUniqueValueClass ucResultsMLS = new CIMUniqueValueClass { Editable = true, Label = "MLS", Patch = PatchShape.Default, Symbol = srmsMLS.MakeSymbolReference(), Visible = true, Values = lstUV_MLS.ToArray() };

                    List<CIMUniqueValue> lstUV_BLS = new List<CIMUniqueValue>();
                    lstUV_BLS.Add(new CIMUniqueValue { FieldValues = new string[] { "BLS" } });
                    CIMPolygonSymbol srmsBLS = SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.CreateRGBColor(33, 190, 7, 25), SimpleFillStyle.Solid, new CIMSolidStroke { MiterLimit = 10, Width = 2.0, Color = ColorFactory.Instance.CreateRGBColor(33, 190, 7, 100) });
                    CIMUniqueValueClass ucResultsBLS = new CIMUniqueValueClass { Editable = true, Label = "BLS", Patch = PatchShape.Default, Symbol = srmsBLS.MakeSymbolReference(), Visible = true, Values = lstUV_BLS.ToArray() };

                    List<CIMUniqueValue> lstUV_ULS = new List<CIMUniqueValue>();
                    lstUV_ULS.Add(new CIMUniqueValue { FieldValues = new string[] { "ULS" } });
                    CIMPolygonSymbol srmsULS = SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.CreateRGBColor(228, 229, 7, 25), SimpleFillStyle.Solid, new CIMSolidStroke { MiterLimit = 10, Width = 2.0, Color = ColorFactory.Instance.CreateRGBColor(228, 229, 7, 100) });
                    CIMUniqueValueClass ucResultsULS = new CIMUniqueValueClass { Editable = true, Label = "ULS", Patch = PatchShape.Default, Symbol = srmsULS.MakeSymbolReference(), Visible = true, Values = lstUV_ULS.ToArray() };

                    List<CIMUniqueValue> lstUV_KLS = new List<CIMUniqueValue>();
                    lstUV_KLS.Add(new CIMUniqueValue { FieldValues = new string[] { "KLS" } });
                    CIMPolygonSymbol srmsKLS = SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.CreateRGBColor(255, 85, 0, 25), SimpleFillStyle.Solid, new CIMSolidStroke { MiterLimit = 10, Width = 2.0, Color = ColorFactory.Instance.CreateRGBColor(255, 85, 0, 100) });
                    CIMUniqueValueClass ucResultsKLS = new CIMUniqueValueClass { Editable = true, Label = "KLS", Patch = PatchShape.Default, Symbol = srmsKLS.MakeSymbolReference(), Visible = true, Values = lstUV_KLS.ToArray() };

                    // the UV renderer class list supports multiple classes
                    List<CIMUniqueValueClass> lstClasses = new List<CIMUniqueValueClass>() { ucResultsALS, ucResultsMLS, ucResultsBLS, ucResultsULS, ucResultsKLS };

                    // add the renderer classes to the renderer group
                    CIMUniqueValueGroup uGroup = new CIMUniqueValueGroup { Classes = lstClasses.ToArray() };

                    // only supports one group...I'm using one
                    List<CIMUniqueValueGroup> lstGroup = new List<CIMUniqueValueGroup>() { uGroup };

                    // create default symbol for all other values
                    CIMPolygonSymbol srms_def = SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.CreateRGBColor(194, 200, 252, 75), SimpleFillStyle.Solid, new CIMSolidStroke { MiterLimit = 10, Width = 0.7, Color = ColorFactory.Instance.CreateRGBColor(130, 130, 130, 75) });

                    // the unique renderer class supports multiple groups and fields...I'm using one of each but only grouping on ProjectType field
                    CIMUniqueValueRenderer renderer = new CIMUniqueValueRenderer
                    {
                        UseDefaultSymbol = true,
                        DefaultLabel = "all other values",
                        DefaultSymbol = srms_def.MakeSymbolReference(),
                        Groups = lstGroup.ToArray(),
                        Fields = new string[] { "ProjectType" }
                    };

                    // set the actual unique value renderer
                    flayer.SetRenderer(renderer);

                    MainModule.Log.Info("__Create Polygon Layer Done__");
                    return flayer;
                }
            }
            catch (Exception exc)
            {
                MainModule.Log.Error("ERROR in Create Polygon Layer with RGB: " + exc.Message);
                return null;
            }
        }

        /// <summary>
        /// Creates a polyline feature layer using feature class name and geodatabase path
        /// </summary>
        /// <param name="sPolylineFCName">feature class name</param>
        /// <param name="scene">map object (basemap to add trajectory too)</param>
        /// <param name="gdb_path">geodatabase path (file or mobile or sde)</param>
        /// <returns></returns>
        internal static FeatureLayer CreatePolylineLayer(string sPolylineFCName, Map scene, string gdb_path)
        {
            MainModule.Log.Info("..Create Polyline Layer..PolyLine FC: " + sPolylineFCName);
            // must be on the MCT to do anything with the geodatabase
            if (!QueuedTask.OnWorker)
            {
                throw new ArcGIS.Core.CalledOnWrongThreadException();
            }

            if (MapView.Active == null)
                throw new InvalidOperationException("Cannot add trajectory because there is no active map");

            // must be for sde and fgdb...not just .gdb!
            try
            {
                Geodatabase geodatabase = null;

                // Same ".sde" suffix rule as in CreatePolygonLayerWithRGB. A null, relative or
                // too-short path throws here, and the catch turns it into a null return.
                if (gdb_path.Substring(gdb_path.Length - 4) == ".sde")
                    geodatabase = new Geodatabase(new DatabaseConnectionFile(new Uri(gdb_path, UriKind.Absolute)));                // SDE
                else
                    geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(gdb_path, UriKind.Absolute)));         // non-SDE

                // OPEN and LOAD and display trajectory
                using (geodatabase)
                {
                    // Open a featureClass
                    using (FeatureClass featureClass = geodatabase.OpenDataset<FeatureClass>(sPolylineFCName))
                    {
                        FeatureLayerCreationParams flayerParams = new FeatureLayerCreationParams(featureClass)
                        {
                            MinimumScale = 200000,
                            // specify the MapMemberPosition to be AddToTop which will add the new layer to the top of the view
                            MapMemberPosition = MapMemberPosition.AddToTop
                        };

                        var fLayer = LayerFactory.Instance.CreateLayer<FeatureLayer>(flayerParams, scene);

                        ISymbolFactory symbolFactory = SymbolFactory.Instance;
                        // LineStyle3D matters only when the layer is shown in a 3D scene. In a 2D
                        // map only the 3-point width and the colour apply.
                        var trajectoryStrokeSym = new CIMSolidStroke() { CapStyle = LineCapStyle.Butt, JoinStyle = LineJoinStyle.Round, LineStyle3D = Simple3DLineStyle.Tube, MiterLimit = 10, Width = 3.0 };
                        trajectoryStrokeSym.Color = ColorFactory.Instance.CreateRGBColor(102, 119, 205, 100);       // Purple line for trajectory
                        CIMLineSymbol trajectoryLineSym = symbolFactory.ConstructLineSymbol(trajectoryStrokeSym);


                        // This replaces the default renderer the layer was given on creation.
                        fLayer.SetRenderer(fLayer.CreateRenderer(new SimpleRendererDefinition(trajectoryLineSym.MakeSymbolReference())));

                        MainModule.Log.Info("__Create Polyline Layer Done__");
                        return fLayer;
                    }
                }
            }
            catch (Exception exc)
            {
                MainModule.Log.Error("ERROR in Create Polyline Layer: " + exc.Message);
                return null;
            }
        }

        /// <summary>
        /// Creates a point feature layer using feature class name and geodatabase path.
        /// </summary>
        /// <param name="sPointFCName">feature class name</param>
        /// <param name="scene">map object (basemap to add location too)</param>
        /// <param name="gdb_path">geodatabase path (file or mobile or sde)</param>
        /// <returns></returns>
        internal static async Task<FeatureLayer> CreatePointLayerAsync(string sPointFCName, Map scene, string gdb_path)
        {
            MainModule.Log.Info("..Create Point Layer..Point FC: " + sPointFCName);
            // must be on the MCT to do anything with the geodatabase
            if (!QueuedTask.OnWorker)
            {
                throw new ArcGIS.Core.CalledOnWrongThreadException();
            }

            if (MapView.Active == null)
                throw new InvalidOperationException("Cannot add point because there is no active map");

            // must be for sde and fgdb...not just .gdb!
            try
            {
                Geodatabase geodatabase = null;

                // Same ".sde" suffix rule as the other create methods. A bad path ends in the
                // catch below and a null return.
                if (gdb_path.Substring(gdb_path.Length - 4) == ".sde")
                    geodatabase = new Geodatabase(new DatabaseConnectionFile(new Uri(gdb_path, UriKind.Absolute)));                // SDE
                else
                    geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(gdb_path, UriKind.Absolute)));         // non-SDE

                // OPEN and LOAD and display the point of location
                using (geodatabase)
                {
                    // Open a featureClass - in this case the location layer
                    using (FeatureClass location_fc = geodatabase.OpenDataset<FeatureClass>(sPointFCName))
                    {
                        FeatureLayerCreationParams flayerParams = new FeatureLayerCreationParams(location_fc)
                        {
                            MaximumScale = 200000,
                            MapMemberPosition = MapMemberPosition.AddToTop
                        };

                        // add the point layer to the active map in ArcGIS Pro
                        FeatureLayer layer = LayerFactory.Instance.CreateLayer<FeatureLayer>(flayerParams, scene);

                        // change the color of the point
                        string executingDirectory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().Location).AbsolutePath);
                        // AbsolutePath escapes characters such as spaces, so "Program Files" comes
                        // back as "Program%20Files". The directory is unescaped before it is used
                        // as a file path.
                        executingDirectory = Uri.UnescapeDataString(executingDirectory);

                        // point icon path
                        string pntIconPath = Path.Combine(executingDirectory, "Images\\Welnenex_logo_new32.png");

                        // constructing a marker symbol from a desired file - you can use a vector or raster graphic from file
                        CIMMarker pntIcon = await QueuedTask.Run(() =>
                        {
                            return SymbolFactory.Instance.ConstructMarkerFromFile(pntIconPath);
                        });

                        CIMPointSymbol pntSym1 = SymbolFactory.Instance.ConstructPointSymbol(pntIcon);

                        // set the symbol on the feature layer via a renderer
                        layer.SetRenderer(layer.CreateRenderer(new SimpleRendererDefinition(pntSym1.MakeSymbolReference())));

                        // show labels on points and provide a custom background symbol
                        await QueuedTask.Run(() =>
                        {
                            // GetDefinition hands back a copy of the layer's CIM definition. The
                            // label edits below change only that copy and take effect when it is
                            // written back with SetDefinition.
                            var curDefn = layer.GetDefinition() as CIMFeatureLayer;
                            if (curDefn == null)
                                return;

                            // The list holds the same label class objects as curDefn.LabelClasses,
                            // so editing lc1 edits the definition's first label class.
                            var labelClasses = curDefn.LabelClasses.ToList();
                            var lc1 = labelClasses.FirstOrDefault();
                            // The label text comes from the ProjectName field, which is also the
                            // field SelectAndZoomToProject filters on.
                            lc1.Expression = $"return $feature.ProjectName;";

                            // the text symbol that we'll use for labels
                            var pntTextSym = SymbolFactory.Instance.ConstructTextSymbol(ColorFactory.Instance.CreateRGBColor(255, 142, 0, 100), 12, "Verdana", "Regular");
                            pntTextSym.HaloSize = 1;

                            // create the background (halo) symbol using an outline
                            var outline = SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.WhiteRGB, 1, SimpleLineStyle.Dash);
                            var pntPolySym = SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.WhiteRGB, SimpleFillStyle.Solid, outline);

                            // assign the background symbol to the text symbol
                            pntTextSym.HaloSymbol = pntPolySym;

                            // create a CIMSymbolReference from the text symbol
                            var pntTxtSymRef = pntTextSym.MakeSymbolReference();

                            // set the LabelPlacement property on label class
                            lc1.TextSymbol = pntTxtSymRef;

                            // The map's general placement properties show which label engine it
                            // uses. Only the matching placement properties are set: OnTopPoint for
                            // the standard engine, EastOfPoint for Maplex.
                            if (MapView.Active.Map.GetDefinition().GeneralPlacementProperties is CIMStandardGeneralPlacementProperties)   // legacy versions
                                lc1.StandardLabelPlacementProperties.PointPlacementMethod = StandardPointPlacementMethod.OnTopPoint;
                            else
                                lc1.MaplexLabelPlacementProperties.PointPlacementMethod = MaplexPointPlacementMethod.EastOfPoint;

                            // set the labelClasses back into the definition
                            curDefn.LabelClasses = labelClasses.ToArray();

                            // set the definition back
                            layer.SetDefinition(curDefn);
                        });

                        // turn on labelling
                        layer.SetLabelVisibility(true);

                        MainModule.Log.Info("__Create Point Layer Done__");
                        return layer;
                    }
                }
            }
            catch (Exception exc)
            {
                MainModule.Log.Error("ERROR in Create Point Layer: " + exc.Message);
                return null;
            }
        }  // end CreatePointLayerAsync

        /// <summary>
        /// lowest method for adding a non-spatial table to a map
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="map"></param>
        /// <param name="gdb_path"></param>
        /// <returns></returns>
        internal static bool CreateTable(string tableName, Map map, string gdb_path)
        {
            if (tableName == null)
                throw new ArgumentNullException("tableName");

            MainModule.Log.Info("..Create Table.." + tableName);
            // must be on the MCT to do anything with the geodatabase
            if (!QueuedTask.OnWorker)
            {
                throw new ArcGIS.Core.CalledOnWrongThreadException();
            }

            if (MapView.Active == null)
                throw new InvalidOperationException("Cannot add table because there is no active map");

            // must be for sde and fgdb...not just .gdb!
            try
            {
                Geodatabase geodatabase = null;

                // Same ".sde" suffix rule as the layer methods. Here a bad path makes the method
                // return false rather than null.
                if (gdb_path.Substring(gdb_path.Length - 4) == ".sde")
                    geodatabase = new Geodatabase(new DatabaseConnectionFile(new Uri(gdb_path, UriKind.Absolute)));                // SDE
                else
                    geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(gdb_path, UriKind.Absolute)));         // non-SDE

                //---------------
                // 1) Open the wanted table and display it in pro app
                using (geodatabase)
                {
                    StandaloneTableCreationParams tableParams = new StandaloneTableCreationParams(geodatabase.OpenDataset<ArcGIS.Core.Data.Table>(tableName));
                    StandaloneTableFactory.Instance.CreateStandaloneTable(tableParams, map);
                }
                MainModule.Log.Info("__Create Table__done");
                return true;
            }
            catch (Exception exc)
            {
                MainModule.Log.Error("ERROR in Create Table: " + exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Find a specific feature layer based on the name of the feautre layer.
        /// </summary>
        /// <param name="p_map">map</param>
        /// <param name="p_sFeatureLayerName">feature layer name</param>
        /// <returns></returns>
        internal static FeatureLayer FindFeatureLayer(Map p_map, string p_sFeatureLayerName)
        {
            MainModule.Log.Debug(".Find Feature Layer. fl name: " + p_sFeatureLayerName);

            FeatureLayer feautrelayer = null;
            try
            {
                // Names match exactly and case-sensitively over the flattened list, so layers
                // inside group layers count and the first match wins. If that first match is not a
                // feature layer, the cast throws, the catch logs it, and null is returned.
                feautrelayer = (FeatureLayer)p_map.GetLayersAsFlattenedList().FirstOrDefault((layer) => layer.Name == p_sFeatureLayerName);

                if (feautrelayer != null)
                {
                    MainModule.Log.Info($"Feature Layer '{p_sFeatureLayerName}' found in map '{p_map.Name}'");
                }
                else
                {
                    MainModule.Log.Info($"Feature Layer '{p_sFeatureLayerName}' not found in map '{p_map.Name}'");
                }
            }
            catch (Exception ex)
            {
                MainModule.Log.Error("Error occured while trying to find feature layer in map: " + ex.Message, ex);
            }
            MainModule.Log.Debug("_Find Feature Layer_ done. ");
            return feautrelayer;
        }   // end FindFeatureLayer

        /// <summary>
        /// Find a specific table based on the name of the table passed in.
        /// </summary>
        /// <param name="p_map">map</param>
        /// <param name="p_sTableName">table name</param>
        /// <returns></returns>
        internal static async Task<ArcGIS.Core.Data.Table> FindTable(Map p_map, string p_sTableName)
        {
            // Null comes back both when the table is absent and when the lookup throws.
            ArcGIS.Core.Data.Table table = null;
            try
            {
                StandaloneTable st = p_map.FindStandaloneTables(p_sTableName).FirstOrDefault();
                if (st != null)
                {
                    // GetTable runs inside QueuedTask.Run because it has to run on the MCT.
                    await QueuedTask.Run(() => { table = st.GetTable(); });
                    if (table == null)
                    {
                        MainModule.Log.Info("Table '" + p_sTableName + "' not found in map '" + p_map.Name);
                    }
                    else
                    {
                        MainModule.Log.Info("Table '" + p_sTableName + "' found in map '" + p_map.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                MainModule.Log.Error("Error occured while trying to find table in map: " + ex.Message, ex);
            }
            return table;
        }  // end FindTable

        /// <summary>
        /// Checks to see if the workspace geodatabase already exists
        /// If conditions are met, the map and layers are opened and the workspace folder is added to the project
        /// </summary>
        internal static async Task<bool> CheckAndAddGDB()
        {
            MainModule.Log.Info(".Check and Add GDB.");

            string gdbpath = MainModule.GeodatabasePath;

            // A) check to see if any RiMAP.gdb exists first (which could be of any name) - this is only referring to the filename
            Task<bool> checkgdbExistence = GeodataLibrary.GDBExistsAsync(MainModule.GeodatabasePath);
            await checkgdbExistence;
            if (checkgdbExistence.Result == true)   // this can only happen on the first project open of a new session...subsequent opens are false
            {
                // B) Check to see if the containing folder of that gdb exists
                string sDBtype = "file";
                // Only a lowercase ".sde" ending marks an enterprise database. Every other path,
                // mobile ".geodatabase" files included, is checked as "file".
                if (gdbpath.Substring(gdbpath.Length - 4) == ".sde")
                    sDBtype = "sde";

                Task<bool> taskIfGDBExitsAsync = GeodataLibrary.IfGDBExistsAsync(gdbpath, sDBtype);
                await taskIfGDBExitsAsync;

                // if the DB folder path exists then we can add the map/page and layers as it has already been established
                if (taskIfGDBExitsAsync.Result == true)
                {                    
                    // page and map
                    await OpenMapAndFL("could be an issue with duplicate code");
                    AddDBtoCatalog();
                }
            }

            MainModule.Log.Info("_Check and Add GDB_");
            // This is always true, so callers cannot tell from it whether the map and catalog
            // entries were added. They are added only when both existence checks pass.
            return true;
        }  // CheckAndAddGDB

        /// <summary>
        /// removes the maps of previous workspace selections except the current workspace map
        /// </summary>
        internal static void RemovePreviousWorkspaceMap()
        {
            var log = MainModule.Log;
            try
            {
                // If there is any map exist, then remove the map
                if (MainModule.ListWspNames != null)
                {
                    // The queued work is not awaited. The method returns before any map is
                    // removed, and the catch below covers only the queuing, not errors raised
                    // during removal.
                    QueuedTask.Run(() =>
                    {
                        Project project = Project.Current;
                        IEnumerable<MapProjectItem> mapProjectItems = project.GetItems<MapProjectItem>();
                        foreach (var mapProjectItem in mapProjectItems)
                        {
                            // if a map has the same name as a previous workspace and is not the current one...we remove it
                            if ((MainModule.ListWspNames.Contains(mapProjectItem.Name))  && (mapProjectItem.Name != RiMAP.Properties.Settings.Default.RiMAP_SelectedWorkspace_Name ))
                            {
                                // The map of the selected workspace is kept even when its name is
                                // in the list.
                                project.RemoveItem(mapProjectItem);
                                mapProjectItem.Dispose();
                            }
                        }
                    });
                }
            }
            catch (Exception exc)
            {
                log.Error("error caught on RemoveAllMapsExceptCurrentWorkspace: " + exc.ToString());
            }
        }  // RemovePreviousWorkspaceMap



        /// <summary>
        /// called in CheckAndAddGDB after some validation - adds the workspace folder and its database to the catalog
        /// </summary>
        internal static async void AddDBtoCatalog()
        {
            var log = MainModule.Log;
            log.Debug(".AddDBtoCatalog.");

            try
            {
                bool doesitExist = false;
                // A file geodatabase is a folder, so it is tested with Directory.Exists. The other
                // platforms are tested as single files with File.Exists.
                if (RiMAP.Properties.Settings.Default.RiMAP_Geodatabase_Platform == "FileGDB")
                {
                    if (Directory.Exists(RiMAP.Properties.Settings.Default.RiMAP_SelectedDatabase_Path))
                        doesitExist = true;
                }
                else
                {
                    if (File.Exists(RiMAP.Properties.Settings.Default.RiMAP_SelectedDatabase_Path))
                        doesitExist = true;
                }

                // only add if it does exist
                if (doesitExist)
                {
                    await QueuedTask.Run(() =>
                    {
                        Project.GetCatalogPane();
                        Project proj = Project.Current;

                        // ADD THE FOLDER
                        ArcGIS.Desktop.Core.Item folderitem = ArcGIS.Desktop.Core.ItemFactory.Instance.Create(RiMAP.Properties.Settings.Default.RiMAP_SelectedWorkspace_Path);
                        Project.Current.AddItem(folderitem as ArcGIS.Desktop.Core.IProjectItem);

                        // find the database within the folder and add it too
                        ArcGIS.Desktop.Core.Item projectItem = folderitem.GetItems().FirstOrDefault(folderItem => folderItem.Name.Equals(RiMAP.Properties.Settings.Default.RiMAP_SelectedDatabase_Name));
                        // The database item is looked up among the workspace folder item's
                        // children by exact, case-sensitive name.
                        Project.Current.AddItem(projectItem as ArcGIS.Desktop.Core.IProjectItem);

                        proj.GetItems<GDBProjectItem>();
                    });
                }
                else
                {
                    log.Debug("Could not add db to catalog because it does not exist yet.");
                }
            }
            catch (Exception exc)
            {
                log.Error("error caught on AddDBtoCatalog: " + exc.ToString());
            }
        }  // end AddDBtoCatalog

        /// <summary>
        /// add the foundation map, trajectory, overview and location feature layers and the project table to the map
        /// </summary>
        /// <param name="sWorkspaceName"></param>
        /// <param name="sTrajectoryName"></param>
        /// <param name="sOverviewName"></param>
        /// <param name="sLocationName"></param>
        /// <param name="sProjectName"></param>
        /// <param name="gdb_path"></param>
        /// <returns></returns>
        internal static async Task<bool> AddMapFeatureLayers(string sWorkspaceName, string sTrajectoryName, string sOverviewName, string sLocationName, string sProjectName, string gdb_path)
        {
            var log = MainModule.Log;
            log.Debug(".Add Map Feature Layer.");

            // True means at least one layer or the table was missing and a creation was run. The
            // create methods report failure through a null or false return, and that return does
            // not change this flag.
            bool addFeaturesResult = false;

            //Setup the cancelable progress dialog that will appear when the tool is executing.
            CancelableProgressorSource cps = new CancelableProgressorSource(new ProgressDialog("Opening map...", false));
            try
            {
                Map map = null;

                // 1) check to see if the map exists
                await QueuedTask.Run(async () =>
                {
                    // Map names match here ignoring case, but the active-map test below compares
                    // exactly. "Roads" and "roads" count as the same map for the lookup, yet as
                    // different when deciding whether to open a pane.
                    MapProjectItem foundationMapProjItem = Project.Current.GetItems<MapProjectItem>()
                                                                          .FirstOrDefault(m => m.Name.Equals(sWorkspaceName, StringComparison.CurrentCultureIgnoreCase));
                    if (foundationMapProjItem != null)
                    {
                        log.Debug("The map already exists so no need to make a new one: " + sWorkspaceName);
                        map = foundationMapProjItem.GetMap();
                        if (MapView.Active.Map.Name != sWorkspaceName)
                        {
                            await FrameworkApplication.CreateMapPaneAsync(map);
                        }
                    }
                    else
                    {
                        // 2) if there is no existing map then we need to create a new one
                        Task<Map> findMap = ProLibrary.FindAndOpenMap(sWorkspaceName, cps.Progressor);
                        await findMap;
                        map = findMap.Result;

                        log.Debug("The map added: " + map.Name.ToString());
                    }
                }, cps.Progressor);

                // 3) find each layer and the project table
                FeatureLayer flTrajectory = ProLibrary.FindFeatureLayer(map, RiMAP.Properties.Settings.Default.RiMAP_FeatureClass_AliasName_Trajectory);
                // These lookups go by the alias-name settings, but the layers are created from the
                // feature class name settings. An existing layer is found only when its name
                // equals the alias setting. When it is not found, another copy of the layer is
                // added.
                FeatureLayer flOverview = ProLibrary.FindFeatureLayer(map, RiMAP.Properties.Settings.Default.RiMAP_FeatureClass_AliasName_Overview);
                FeatureLayer flLocation = ProLibrary.FindFeatureLayer(map, RiMAP.Properties.Settings.Default.RiMAP_FeatureClass_AliasName_Location);
                Task<ArcGIS.Core.Data.Table> taskFindTable = ProLibrary.FindTable(map, RiMAP.Properties.Settings.Default.RiMAP_Table_AliasName_Project);
                await taskFindTable;
                ArcGIS.Core.Data.Table tbProject = taskFindTable.Result;

                // add location fl if non existing
                if (flLocation == null)
                {
                    // Each new layer goes in with AddToTop, in the order location, trajectory,
                    // overview. The last one added ends up on top, so a fresh map draws overview
                    // polygons above trajectory lines above location points.
                    log.Debug("NO location fl found");
                    await QueuedTask.Run(async () =>
                    {
                        Task<FeatureLayer> taskCreatePointLayer = ProLibrary.CreatePointLayerAsync(sLocationName, map, gdb_path);
                        await taskCreatePointLayer;
                        flLocation = taskCreatePointLayer.Result;
                        addFeaturesResult = true;
                    });
                }

                //Add to trajectory and polygon feature layers.
                if (flTrajectory == null)
                {
                    log.Debug("NO trajectory fl found");
                    await QueuedTask.Run(() =>
                    {
                        flTrajectory = ProLibrary.CreatePolylineLayer(sTrajectoryName, map, gdb_path);
                        addFeaturesResult = true;
                    });
                }

                if (flOverview == null)
                {
                    log.Debug("NO Overview fl found");
                    await QueuedTask.Run(() =>
                    {
                        flOverview = ProLibrary.CreatePolygonLayerWithRGB(sOverviewName, map, gdb_path);
                        addFeaturesResult = true;
                    });
                }

                // add project table if non existing...
                if (tbProject == null)
                {
                    log.Debug("NO Project tb found");
                    await QueuedTask.Run(() =>
                    {
                        ProLibrary.CreateTable(sProjectName, map, gdb_path);
                        addFeaturesResult = true;
                    });
                }
            }
            catch (Exception exc)
            {
                log.Error("error caught on Add Map Feature Layers: " + exc.ToString());
            }
            log.Debug("_Add Map Feature Layers_done");
            return addFeaturesResult;
        }  // end AddMapFeatureLayers async

        /// <summary>
        /// after import: select the project in the overview and zoom to it, or zoom to all projects of a batch
        /// </summary>
        /// <param name="overviewName"></param>
        /// <returns></returns>
        public static async Task<bool> SelectAndZoomToProject(string overviewName)
        {
            bool bSuccess = false;

            var log = MainModule.Log;
            log.Info(".Select and Zoom. overview: " + overviewName);

            Map map = MapView.Active.Map;

            // 1) get the overview layer
            FeatureLayer flOverview = ProLibrary.FindFeatureLayer(map, overviewName);

            log.Debug("test...total batch projects = " + MainModule.TotalBatchProjects.ToString());
            int numFeatsToZoomTo = 0;
            // A positive TotalBatchProjects decides the branch instead of the number of overview
            // features. It is reset to zero only in the multi-project branch below.
            if (MainModule.TotalBatchProjects > 0)
            {
                numFeatsToZoomTo = (int)MainModule.TotalBatchProjects;  // this is only ever over zero if batch import has been done
            }
            else
            {
                await QueuedTask.Run(() =>
                {
                    FeatureClass fclassToZoomTo = flOverview.GetFeatureClass();
                    numFeatsToZoomTo = (int)fclassToZoomTo.GetCount();
                });
            }

            try
            {
                if (flOverview != null)
                {
                    // With more than one project, the view zooms to the combined extent of all
                    // overview features. With one or none, it selects the first imported project
                    // by name and zooms to it.
                    if (numFeatsToZoomTo > 1)
                    {
                        // zoom to all projects                       
                        log.Debug("in Batch with more than 1 project...ZOOM to overview ");
                        ArcGIS.Core.Geometry.Envelope actualEnv = await GetActualOverviewLayerEnvelope();
               
                        await QueuedTask.Run(() =>
                        {
                            MapView.Active.ZoomTo(actualEnv);
                            // ZoomOutFixed steps out one fixed increment after the fit, which
                            // leaves a margin around the outermost projects.
                            MapView.Active.ZoomOutFixed();
                        });

                        // After the reset, the next single import counts overview features again
                        // instead of reusing the batch total.
                        MainModule.TotalBatchProjects = 0;        // reset this important variable as we are all done
                        bSuccess = true;
                    }
                    else
                    {
                        // if in single mode and only one project uploaded - must be run on the MCT
                        ArcGIS.Core.Geometry.Envelope actualEnv = await GetActualOverviewLayerEnvelope();

                        await QueuedTask.Run(() =>
                        {
                            if (MainModule.ListOfProjectInfo.Count > 0)
                            {
                                string sProjectName = MainModule.ListOfProjectInfo[0].ProjectName;

                                log.Debug("zooming to project name : " + sProjectName);
                                ArcGIS.Core.Data.QueryFilter filter = new ArcGIS.Core.Data.QueryFilter();
                                // Single quotes are doubled for the SQL where clause, so a project
                                // named Bob's Road becomes ProjectName = 'Bob''s Road'.
                                filter.WhereClause = "ProjectName = '" + sProjectName?.Replace("'", "''") + "'";
                                flOverview.Select(filter, SelectionCombinationMethod.New);
                                MapView.Active.ZoomTo(flOverview);
                                MapView.Active.ZoomOutFixed();

                                // The selection is cleared only after the zoom, so the view is
                                // framed on the selection but the overview then draws unselected.
                                flOverview.ClearSelection();    // now user can see the whole overview
                            }
                            else
                            {
                                // With no imported project info, the view falls back to the extent
                                // of all projects.
                                MapView.Active.ZoomTo(actualEnv);
                                MapView.Active.ZoomOutFixed();
                            }
                            bSuccess = true;
                        });
                    }
                    log.Info("_Select and Zoom Done_");
                }
                else
                {
                    log.Debug(flOverview + " = null");
                }
            }
            catch (Exception ex)
            {
                log.Error("Error while selecting to zoom to new project: " + ex.ToString());
                throw;
            }

            return bSuccess;
        }  // SelectAndZoomToProject

        /// <summary>
        /// zoom to all projects on page open
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> ZoomToAllProjects(string overviewName)
        {
            bool bSuccess = false;

            var log = MainModule.Log;
            log.Info(".Zoom to all projects");

            Map map = MapView.Active.Map;

            // 1) get the overview layer
            FeatureLayer flOverview = ProLibrary.FindFeatureLayer(map, overviewName);

            try
            {
                if (flOverview != null)
                {
                    ArcGIS.Core.Geometry.Envelope actualEnv = await GetActualOverviewLayerEnvelope();

                    await QueuedTask.Run(() =>
                    {
                        MapView.Active.ZoomTo(actualEnv);
                        MapView.Active.ZoomOutFixed();
                    });
                    bSuccess = true;

                    log.Info("_Select and Zoom Done_");
                }
                else
                {
                    log.Debug(flOverview + " = null");
                }
            }
            catch (Exception)
            {
                log.Error("Error while zoom to all projects");
                throw;
            }
            return bSuccess;
        }  // ZoomToAllProject

        /// <summary>
        /// opens the URI overview feature class and gets the envelope extent of all the proj footprints within
        /// </summary>
        /// <returns></returns>
        public static async Task<ArcGIS.Core.Geometry.Envelope> GetActualOverviewLayerEnvelope()
        {                        
            ArcGIS.Core.Geometry.Envelope layerEnv = null;
            ArcGIS.Core.Data.Geodatabase tempGDB = null;
            ArcGIS.Core.Data.FeatureClass tempFC = null;
            ArcGIS.Core.Data.FeatureClassDefinition OverviewDefinition = null;

            // MUST BE RUN ON MCT
            await QueuedTask.Run(async () =>
            {
                // open file gdb
                if (!string.IsNullOrEmpty(MainModule.GeodatabasePath))
                {
                    Task<ArcGIS.Core.Data.Geodatabase> taskGetGeodatabase = GeodataLibrary.GetGeodatabaseAsync(MainModule.GeodatabasePath, MainModule.Log);
                    await taskGetGeodatabase;
                    tempGDB = taskGetGeodatabase.Result;
                }

                // find feature class                
                tempFC = tempGDB.OpenDataset<ArcGIS.Core.Data.FeatureClass>(RiMAP.Properties.Settings.Default.RiMAP_FeatureClass_Name_Overview);
                // find the shape field name
                OverviewDefinition = tempFC.GetDefinition();

                // This is a recycling cursor, so Current is reused on each MoveNext. Only the
                // extent read from it is kept, never the row.
                using (RowCursor pRowCur = tempFC.Search(null, true))
                {
                    while (pRowCur.MoveNext())
                    {
                        // current proj env
                        Envelope env = ((ArcGIS.Core.Geometry.Polygon)pRowCur.Current[OverviewDefinition.GetShapeField()]).Extent;

                        // The result is the union of the per-feature extents. For example,
                        // (0,0)-(10,10) and (20,5)-(30,15) give (0,0)-(30,15). An empty overview
                        // leaves the result null.
                        if (layerEnv == null)
                        {
                            layerEnv = env;

                            // The first extent is rebuilt with the Web Mercator spatial reference
                            // before later extents are unioned into it.
                            layerEnv = ArcGIS.Core.Internal.Geometry.EnvelopeBuilder.CreateEnvelope(layerEnv, SpatialReferences.WebMercator);  // web mercator
                        }
                        else
                        {
                            layerEnv = layerEnv.Union(env);
                        }
                    }
                };
            });
            return layerEnv;
        }  // GetActualOverviewLayerEnvelope

        /// <summary>
        /// Display the existing content of Sde database
        /// </summary>
        internal static async void DisplayExistingDBcontentsIfSDE()
        {
            var log = MainModule.Log;
            // 1) check to see if the workspace type is .sde
            if (MainModule.GeodatabasePath.Substring(MainModule.GeodatabasePath.Length - 4) == ".sde")
            {
                try
                {
                    log.Info(".DisplayExistingDBcontentsIfSDE. ");

                    //  2) check if the project table exists
                    await OpenExistingSDEDB();
                }
                catch (Exception exc)
                {
                    log.Error("Error while displaying existing SDE db content: " + exc.ToString());
                    throw;
                }
            }
        }  // DisplayExistingDBcontentsIfSDE

        /// <summary>
        /// open the sde geodatabase and check whether the project table exists
        /// </summary>
        /// <returns></returns>
        internal static async Task<bool> OpenExistingSDEDB()
        {
            var log = MainModule.Log;

            // check to see if any RiMAP.gdb exists first (which could be of any name)
           string gdbPath = System.IO.Path.Combine(MainModule.WorkspaceFolder, MainModule.SelectedDatabaseName);

            Task<bool> checkgdbExistence = GeodataLibrary.GDBExistsAsync(gdbPath);
            await checkgdbExistence;
            if (checkgdbExistence.Result == true)   // this can only happen on the first project open of a new session...subsequent opens are false
            {
                // open the geodatabase
                Geodatabase RiMAPgdb = null;
                await QueuedTask.Run(() =>
                {
                    RiMAPgdb = new Geodatabase(new DatabaseConnectionFile(new Uri(MainModule.GeodatabasePath, UriKind.Absolute)));
                });

                // check to see if the project table exists
                Task<bool> taskPrjTableExists = GeodataLibrary.TableExistsAsync(RiMAPgdb, RiMAP.Properties.Settings.Default.RiMAP_Table_Name_Project);
                await taskPrjTableExists;
                MainModule.ProjectTblExists = taskPrjTableExists.Result;

                log.Debug("In Open Existing SDE DB => project table exists: " + MainModule.ProjectTblExists.ToString());

                // if the RiMAP.Project table exists we need this var to be updated
                if (MainModule.ProjectTblExists)
                {
                    bool bAnyProjectsInSchema = Task.Run(async () => await GeodataLibrary.AnyProjectsInSchema(RiMAPgdb)).Result;
                }
            }
            // This is always true, whatever the existence and table checks found.
            return true;
        }   // OpenExistingSDEDB


        /// <summary>
        /// open the map and feature layers, then zoom - this is the top level map opener
        /// </summary>
        /// <returns></returns>
        internal static async Task<bool> OpenMapAndFL(string mode)
        {
            MainModule.Log.Debug(".Open Map And FL.");
            MainModule.Log.Debug("gdb path = " + RiMAP.Properties.Settings.Default.RiMAP_Geodatabase_Path + ",");

            bool bSuccess = false;
            bool bZoomSuccess = false;
            try
            {
                // add the layers to the catalog and open the map
                Task<bool> taskAddFeatureLayers = AddMapFeatureLayers(RiMAP.Properties.Settings.Default.RiMAP_SelectedWorkspace_Name,
                                                                     RiMAP.Properties.Settings.Default.RiMAP_FeatureClass_Name_Trajectory,
                                                                     RiMAP.Properties.Settings.Default.RiMAP_FeatureClass_Name_Overview,
                                                                     RiMAP.Properties.Settings.Default.RiMAP_FeatureClass_Name_Location,
                                                                     RiMAP.Properties.Settings.Default.RiMAP_Table_Name_Project,
                                                                     RiMAP.Properties.Settings.Default.RiMAP_Geodatabase_Path);
                await taskAddFeatureLayers;

                // zoom to overview - if in 'after import' mode then need to select one then zoom - otherwise just zoom to all
                if (mode == "After Import")
                {
                    Task<bool> taskSelectZoom = SelectAndZoomToProject(RiMAP.Properties.Settings.Default.RiMAP_FeatureClass_AliasName_Overview);
                    await taskSelectZoom;
                    bZoomSuccess = taskSelectZoom.Result;
                }
                else // during 'select project' mode
                {
                    Task<bool> taskZoom = ZoomToAllProjects(RiMAP.Properties.Settings.Default.RiMAP_FeatureClass_AliasName_Overview);
                    await taskZoom;
                    bZoomSuccess = taskZoom.Result;
                }

                // overall success message
                if (taskAddFeatureLayers.Result && bZoomSuccess)
                {
                    bSuccess = true;
                }
            }
            catch (Exception exc)
            {
                MainModule.Log.Error("error caught during Open Map and Fl: " + exc.ToString());
            }
            MainModule.Log.Debug("_Open Map And FL_ done " + bSuccess.ToString());
            return bSuccess;
        }  // end OpenMapandFL

        #region datasets

        #region new rewritten Export Map
        internal static async Task<bool> AddGeodatabaseToProject()
        {
            var log = MainModule.Log;

            // Open the gdb with the path of the actual gdb itself
            string gdbPath = RiMAP.Properties.Settings.Default.RiMAP_Geodatabase_Path;
            bool success = await QueuedTask.Run<bool>(() =>
            {
                //2.2) Add gdb to catalog
                IProjectItem item1 = ItemFactory.Instance.Create(gdbPath) as IProjectItem;
                // The result reports whether the project accepted the gdb item found at the
                // Geodatabase_Path setting.
                return Project.Current.AddItem(item1);
            });

            log.Debug($"Add Geodatabase To Project successful: {success}");
            return success;
        }  // end AddGeodatabaseToProject

        /// <summary>
        /// Gets the RiMAP file gdb path, creating the file gdb with ArcGIS Pro's CreateFileGDB Geoprocessing tool if it does not exist.
        /// </summary>
        /// <param name="fileGdbPath">The folder (directory) to create the file gdb in.</param>
        /// <param name="fileGdbName">The name of the file gdb to create (including extension .gdb).</param>
        /// <param name="p_cp">progressor</param>
        /// <returns>The gdb path, or null if the creation failed.</returns>
        internal static async Task<string> GetRiMAPGDBPathAsync(string fileGdbPath, string fileGdbName, CancelableProgressor p_cp)        
        {
            var log = MainModule.Log;
            log.Info(".Get RiMAP GDB.");

            try
            {
                string rimapGDBPath = Path.Combine(fileGdbPath, fileGdbName);

                // set up method/task for testing
                Task<bool> gdbExistsTask = GeodataLibrary.GDBExistsAsync(rimapGDBPath);
                await gdbExistsTask;
                if (gdbExistsTask.Result == false)
                {
                    log.Info("Creating a RiMAP.gdb for this project.");                
                    return await QueuedTask.Run<string>(() =>
                    {
                        p_cp.Message = "Getting RiMAP geodatabase...";
                        // "Current" is the output version argument. fileGdbName must include the
                        // .gdb extension, because the same name is joined onto the folder to form
                        // the returned path.
                        IReadOnlyList<string> parameters1 = Geoprocessing.MakeValueArray(fileGdbPath, fileGdbName, "Current");
                        var gpResult1 = Geoprocessing.ExecuteToolAsync("management.CreateFileGDB", parameters1, null, null, null, GPExecuteToolFlags.AddOutputsToMap | GPExecuteToolFlags.AddToHistory);

                        // Result blocks the MCT until the tool finishes, so the outcome can be
                        // read synchronously inside this lambda.
                        if (gpResult1.Result.IsFailed == false)
                        {
                            IProjectItem item1 = ItemFactory.Instance.Create(rimapGDBPath) as IProjectItem;
                            Project.Current.AddItem(item1);
                            log.Info("RiMAP.gdb added to: " + rimapGDBPath.ToString());
                        }
                        else
                        {
                            log.Error("Couldn't create RiMAP.gdb." + gpResult1.Result.Messages);
                            // Creation failure gives null, and so does any exception in the outer
                            // catch.
                            return null;    // early exit
                        }

                        p_cp.Value = p_cp.Value + 1;    // progress bar increment
                        return rimapGDBPath;
                    }, p_cp);            
                }
                else
                {
                    log.Info("In this project, SO don't need to create a RiMAP.gdb.");

                    // this method checks for existence of folder and gdb
                    await GeodataLibrary.IfGDBExistsAsync(rimapGDBPath, "file", p_cp);  //check to see db exists

                    // An existing gdb path is returned as it stands and is not added to the
                    // project again here.
                    return rimapGDBPath;
                }
            }
            catch (Exception exc)
            {
                log.Error("Create RiMAP gdb failed: " + exc.ToString());
                return null;

            }
        } // end GetRiMAPGDBPathAsync

        /// <summary>
        /// creates a mobile gdb in the workspace folder and copies the project table of the current geodatabase into it
        /// </summary>
        /// <param name="p_cp"></param>
        /// <returns></returns>
        internal static async Task<string> ExportGeodatabaseAsync(CancelableProgressor p_cp) 
        {
            var log = MainModule.Log;
            log.Info("...Export Geodatabase Async...");

            try
            {
                // 1) declare the output folder path and the source db
                string sWorkspacePath = MainModule.WorkspaceFolder;
                string sSourceGdb = MainModule.GeodatabasePath;

                log.Debug("Home folder path: " + sWorkspacePath);
                log.Debug("Source gdb: " + sSourceGdb);

                // 2) ESRI specific calls to export gdb to .geodatabase
                return await QueuedTask.Run(() =>
                {
                    p_cp.Message = "Creating mobile geodatabase...";

                    // The tick count gives each export a distinct file name, so repeated exports
                    // into the same workspace folder do not collide.
                    IReadOnlyList<string> parameters = Geoprocessing.MakeValueArray(sWorkspacePath, "rimap_" + DateTime.Now.Ticks.ToString() + ".geodatabase");
                    var gpResult = Geoprocessing.ExecuteToolAsync("management.CreateMobileGDB", parameters, null, p_cp.CancellationToken, null, GPExecuteToolFlags.None);

                    if (gpResult.Result.IsFailed == false)
                    {
                        log.Info("Mobile geodatabase created.");
                        p_cp.Message = "Exporting RiMAP data...";

                        p_cp.Value = p_cp.Value + 1;   // progress bar incrment

                        // export project from original workspace to new one
                        string sourcePath = sSourceGdb + "\\" + RiMAP.Properties.Settings.Default.RiMAP_Table_Name_Project;
                        // ReturnValue is the path of the new mobile gdb, so the copied table keeps
                        // its name inside it.
                        string destPath = gpResult.Result.ReturnValue + "\\" + RiMAP.Properties.Settings.Default.RiMAP_Table_Name_Project;

                        parameters = Geoprocessing.MakeValueArray(sourcePath, destPath);
                        var gpResult2 = Geoprocessing.ExecuteToolAsync("management.Copy", parameters, null, p_cp.CancellationToken, null, GPExecuteToolFlags.None);
                        if (gpResult2.Result.IsFailed == false)
                        {
                            log.Info("RiMAP data exported.");
                        }
                        else
                        {
                            log.Error("Couldn't export RiMAP data: " + gpResult2.Result.Messages);
                            log.Error("Error caught on Export Geodatabase Async: " + gpResult2);
                            // Failures come back as string.Empty, not null as in
                            // GetRiMAPGDBPathAsync, so callers must test for the empty string.
                            return string.Empty;
                        }
                    }
                    else
                    {
                        log.Error("Couldn't create mobile geodatabase: " + gpResult.Result.Messages);
                        return string.Empty;
                    }

                    // This is the second progress step; a successful export advances the bar by
                    // two.
                    p_cp.Value = p_cp.Value + 1;   // progress bar incrmen
                    log.Info("___Export Geodatabase Async___done mobile gdb created: " + gpResult.Result.ReturnValue);
                    return gpResult.Result.ReturnValue;
                }, p_cp);
            }
            catch (Exception exc)
            {
                log.Error("Geodatabase export failed: " + exc.Message);
            }

            return string.Empty;
        }  // ExportGeodatabaseAsync

        ///<summary>
        /// creates a named mobile gdb in the workspace folder and copies the project table of the workspace RiMAP.gdb into it
        /// </summary>
        /// <returns></returns>
        internal static async Task<string> ExportGeodatabaseAsync(string p_destGdbName, CancelableProgressor p_cp)
        {
            var log = MainModule.Log;
            log.Debug("...Export Geodatabase Async...");

            try
            {
                // 1) declare the output folder path and name of new backup db
                string sProjPath = MainModule.WorkspaceFolder;
                // This overload always reads the file gdb named RiMAP.gdb in the workspace folder
                // and copies a table named Project, whatever the settings hold.
                string sSourceGdb = Path.Combine(sProjPath, "RiMAP.gdb");
                string sDestGdb = Path.Combine(sProjPath, p_destGdbName);

                log.Debug("Home folder path: " + sProjPath);
                log.Debug("Source gdb: " + sSourceGdb);
                log.Debug("Destination gdb: " + sDestGdb);

                // 2) Check to see if the backup gdb alredy exists - if it does then delete it
                if (File.Exists(sDestGdb + ".geodatabase"))
                {
                    File.Delete(sDestGdb + ".geodatabase");
                }

                // 3) ESRI specific calls to export gdb to .geodatabase
                return await QueuedTask.Run(() =>
                {
                    p_cp.Message = "Creating mobile geodatabase...";

                    IReadOnlyList<string> parameters = Geoprocessing.MakeValueArray(sProjPath, p_destGdbName + ".geodatabase");
                    // No cancellation token is passed here, so cancelling the progressor does not
                    // stop these tools.
                    var gpResult = Geoprocessing.ExecuteToolAsync("management.CreateMobileGDB", parameters, null, null, null, GPExecuteToolFlags.None);

                    if (gpResult.Result.IsFailed == false)
                    {
                        log.Info("Mobile geodatabase created.");
                        p_cp.Message = "Exporting RiMAP data...";

                        // export project from original workspace to new one
                        string sourcePath = sSourceGdb + "\\Project";
                        string destPath = gpResult.Result.ReturnValue + "\\Project";

                        parameters = Geoprocessing.MakeValueArray(sourcePath, destPath);
                        var gpResult2 = Geoprocessing.ExecuteToolAsync("management.Copy", parameters, null, null, null, GPExecuteToolFlags.None);
                        if (gpResult2.Result.IsFailed == false)
                        {
                            log.Info("RiMAP data exported.");
                        }
                        else
                        {
                            log.Error("Couldn't export RiMAP data: " + gpResult2.Result.Messages);
                            return string.Empty;
                        }
                    }
                    else
                    {
                        log.Error("Couldn't create mobile geodatabase: " + gpResult.Result.Messages);                        
                        return string.Empty;
                    }

                    return gpResult.Result.ReturnValue;
                }, p_cp);
            }
            catch (Exception exc)
            {
                log.Error("Geodatabase export failed: " + exc.Message);
            }

            return string.Empty;
        }  // ExportGeodatabaseAsync for db

        /// <summary>
        /// create zipped existing sde or fgdb geodatabase
        /// </summary>
        /// <param name="p_destGdbName"></param>
        /// <param name="p_destZipName"></param>
        /// <param name="p_cp"></param>
        /// <returns></returns>
        internal static async Task<string> ExportZipGeodatabaseAsync(string p_destGdbName, string p_destZipName, CancelableProgressor p_cp)
        {
            var log = MainModule.Log;
            log.Debug("...Export/Zip Geodatabase Async...");

            string response = string.Empty;

            try
            {
                // 1) declare the output folder path and name of new backup db
                string sProjPath = MainModule.WorkspaceFolder;

                string sSourceGdbPath = MainModule.GeodatabasePath;    
                string sDestGdb = Path.Combine(sProjPath, p_destGdbName );
                string sDestZipFile = Path.Combine(sProjPath, p_destZipName);

                log.Debug("Home folder path: " + sProjPath);
                log.Debug("Source gdb: " + sSourceGdbPath);
                log.Debug("Destination gdb: " + sDestGdb);
                log.Debug("Destination zip file: " + sDestZipFile);

                // 2) ESRI specific calls to copy the gdb
                await QueuedTask.Run(() =>
                {
                    p_cp.Message = "Exporting geodatabase...";
                    p_cp.Value = p_cp.Value + 1;   // progress bar incrment

                    IReadOnlyList<string> parameters = Geoprocessing.MakeValueArray(sSourceGdbPath, sDestGdb);
                    var gpResult = Geoprocessing.ExecuteToolAsync("management.Copy", parameters, null, p_cp.CancellationToken, null, GPExecuteToolFlags.AddOutputsToMap | GPExecuteToolFlags.AddToHistory);
                    if (gpResult.Result.IsFailed == false)
                    {
                        log.Info("Geodatabase copied.");
        
                        try
                        {
                            // With includeBaseDirectory set to true, the gdb folder itself is the
                            // archive root, so a copy named Backup.gdb gives entries under
                            // "Backup.gdb/". CreateFromDirectory throws if the zip file already
                            // exists. That error is logged and the response stays empty.
                            System.IO.Compression.ZipFile.CreateFromDirectory(sDestGdb, sDestZipFile, System.IO.Compression.CompressionLevel.Optimal, true);
                            response = sDestZipFile;
                            log.Info("Archive created.");
                        }
                        catch (Exception exc)
                        {
                            log.Error("Archive creation failed: " + exc.ToString());
                        }
                    }
                    else
                    {
                        log.Error("Couldn't export geodatabase" + gpResult.Result.Messages);
                    }

                    // delete the copied geodatabase because the real work product is the zip version
                    if (response != string.Empty)
                    {
                        IReadOnlyList<string> pdelete = Geoprocessing.MakeValueArray(sDestGdb);

                        // The delete tool's outcome is not read, so the zip path is returned
                        // either way.
                        var gpResultDelete = Geoprocessing.ExecuteToolAsync("management.Delete", pdelete, null, p_cp.CancellationToken, null, GPExecuteToolFlags.AddOutputsToMap | GPExecuteToolFlags.AddToHistory);
                    }
                }, p_cp);                
            }
            catch (Exception exc)
            {
                log.Error("Geodatabase export failed: " + exc.ToString());
                return string.Empty;
            }

            return response;
        }  // end ExportZipGeodatabaseAsync

        /// <summary>
        /// export an SDE geodatabase to a mobile geodatabase
        /// </summary>
        /// <param name="p_destGdbName"></param>
        /// <param name="p_destZipName"></param>
        /// <param name="p_cp"></param>
        /// <returns></returns>
        internal static async Task<string> ExportZipGDBFromSDEAsync(string p_destGdbName, string p_destZipName, CancelableProgressor p_cp)
        {
            var log = MainModule.Log;
            log.Info("...Export Zip GDB From SDE Async...");

            try
            {
                // 1) declare the output folder path and the source db
                string sWorkspacePath = MainModule.WorkspaceFolder;
                string sSourceGdb = MainModule.GeodatabasePath;

                log.Debug("Home folder path: " + sWorkspacePath);
                log.Debug("Source gdb: " + sSourceGdb);

                // 2) ESRI specific calls to export gdb to .geodatabase
                return await QueuedTask.Run(() =>
                {
                    p_cp.Message = "Creating mobile geodatabase from SDE...";

                    // Same tick-based naming as ExportGeodatabaseAsync. The return value is the
                    // new mobile gdb path, or string.Empty on failure.
                    IReadOnlyList<string> parameters = Geoprocessing.MakeValueArray(sWorkspacePath, "rimap_" + DateTime.Now.Ticks.ToString() + ".geodatabase");
                    var gpResult = Geoprocessing.ExecuteToolAsync("management.CreateMobileGDB", parameters, null, p_cp.CancellationToken, null, GPExecuteToolFlags.None);

                    if (gpResult.Result.IsFailed == false)
                    {
                        log.Info("Mobile geodatabase created.");
                        p_cp.Message = "Exporting RiMAP data...";

                        p_cp.Value = p_cp.Value + 1;   // progress bar incrment

                        // export project from original workspace to new one
                        string sourcePath = sSourceGdb + "\\" + RiMAP.Properties.Settings.Default.RiMAP_Table_Name_Project;
                        string destPath = gpResult.Result.ReturnValue + "\\" + RiMAP.Properties.Settings.Default.RiMAP_Table_Name_Project;

                        parameters = Geoprocessing.MakeValueArray(sourcePath, destPath);
                        var gpResult2 = Geoprocessing.ExecuteToolAsync("management.Copy", parameters, null, p_cp.CancellationToken, null, GPExecuteToolFlags.None);
                        if (gpResult2.Result.IsFailed == false)
                        {
                            log.Info("RiMAP data exported.");
                        }
                        else
                        {
                            log.Error("Couldn't export RiMAP data: " + gpResult2.Result.Messages);
                            log.Error("Error caught on Export Geodatabase Async: " + gpResult2);
                            return string.Empty;
                        }
                    }
                    else
                    {
                        log.Error("Couldn't create mobile geodatabase: " + gpResult.Result.Messages);                        
                        return string.Empty;
                    }
 
                    p_cp.Value = p_cp.Value + 1;   // progress bar incrmen
                    
                    log.Info("___Export Geodatabase Async___done mobile gdb created: " + gpResult.Result.ReturnValue);
                    return gpResult.Result.ReturnValue;
                }, p_cp);
            }
            catch (Exception exc)
            {
                log.Error("Geodatabase export failed: " + exc.Message);
            }
            return string.Empty;
        }  // end ExportZipGDBFromSDEAsync

        /// <summary>
        /// converts a moble gdb to a file gdb folder path but only returns a zipped version of the file gdb and an error otherwise
        /// </summary>
        /// <param name="mobileGdbName"></param>
        /// <param name="p_destGdbName"></param>
        /// <param name="p_destZipName"></param>
        /// <param name="p_cp"></param>
        /// <returns></returns>
        internal static async Task<string> CopyMobileGDBToFileGDBAsyncAndZip(string mobileGdbName, string p_destGdbName, string p_destZipName, CancelableProgressor p_cp)
        {
            var log = MainModule.Log;
            log.Info("...copy mobile GDB to FIle GDB Async...");

            string response = string.Empty;

            try
            {
                // 1) declare the output folder path and name of new backup db
                string sProjPath = MainModule.WorkspaceFolder;

                string sSourceGdbPath = MainModule.GeodatabasePath;
                string sDestGdb = Path.Combine(sProjPath, p_destGdbName);
                string sDestZipFile = Path.Combine(sProjPath, p_destZipName);

                log.Debug("Home folder path: " + sProjPath);
                log.Debug("Source gdb: " + sSourceGdbPath);
                log.Debug("Destination gdb: " + sDestGdb);
                log.Debug("Destination zip file: " + sDestZipFile);

                // data conversion Mobile GDB to FileGDB 
                await QueuedTask.Run(() =>
                {
                    p_cp.Message = "Exporting geodatabase...";
                    p_cp.Value = p_cp.Value + 1;   // progress bar incrment

                    // mobileGdbName is the full input path handed to the conversion tool. sDestGdb
                    // must name a file gdb folder so that it can be zipped below.
                    IReadOnlyList<string> parameters = Geoprocessing.MakeValueArray(mobileGdbName, sDestGdb);
                    var gpResult = Geoprocessing.ExecuteToolAsync("conversion.MobileGdbToFileGdb", parameters, null, p_cp.CancellationToken, null, GPExecuteToolFlags.AddOutputsToMap | GPExecuteToolFlags.AddToHistory);
                    if (gpResult.Result.IsFailed == false)
                    {
                        log.Info("Geodatabase converted.");

                        try
                        {
                            // Same archive rules as ExportZipGeodatabaseAsync: the gdb folder is
                            // the root entry, and an existing zip file makes this throw and leaves
                            // the response empty.
                            System.IO.Compression.ZipFile.CreateFromDirectory(sDestGdb, sDestZipFile, System.IO.Compression.CompressionLevel.Optimal, true);
                            response = sDestZipFile;
                            log.Info("converted geodatabase zipped.");
                        }
                        catch (Exception exc)
                        {
                            log.Error("Archive creation failed: " + exc.ToString());
                        }
                    }
                    else
                    {
                        log.Error("Couldn't export geodatabase" + gpResult.Result.Messages);
                    }

                    // delete the converted geodatabase because the real work product is the zip version
                    if (response != string.Empty)
                    {
                        // The converted gdb is removed only after a successful zip. On failure it
                        // is left in place.
                        IReadOnlyList<string> pdelete = Geoprocessing.MakeValueArray(sDestGdb);

                        var gpResultDelete = Geoprocessing.ExecuteToolAsync("management.Delete", pdelete, null, p_cp.CancellationToken, null, GPExecuteToolFlags.AddOutputsToMap | GPExecuteToolFlags.AddToHistory);
                    }
                }, p_cp);
            }
            catch (Exception exc)
            {
                log.Error("Geodatabase export failed: " + exc.Message);
                return string.Empty;
            }
            return response;
        }  // end CopyMobileGDBToFileGDBAsyncAndZip

        #endregion

        #region special map finding method (only called in Browse Button and inside this libary)
        internal static async Task<Map> FindAndOpenMap(string mapName, CancelableProgressor ps)
        {
            try
            {

                // There are three cases. With no active view, or a 3D or stereo view, the map is
                // found or created and opened in a new pane. With an active 2D map of another
                // name, the same happens. Otherwise the active map already has that name and is
                // returned as it is.
                if (MapView.Active == null || MapView.Active.ViewingMode == MapViewingMode.SceneLocal || MapView.Active.ViewingMode == MapViewingMode.MapStereo || MapView.Active.ViewingMode == MapViewingMode.SceneGlobal)
                {
                    // normal WORKING case
                    return await QueuedTask.Run(async () =>
                    {
                        IEnumerable<MapProjectItem> mapProjectItems = Project.Current.GetItems<MapProjectItem>();
                        MapProjectItem mapProjectItem = mapProjectItems.FirstOrDefault(m => m.Name.Equals(mapName, StringComparison.CurrentCultureIgnoreCase));
                        Map map = null;
                        if (mapProjectItem != null)
                        {
                            map = mapProjectItem.GetMap();

                            // this code will bring that particular map 'up to show' on the active panel
                            await FrameworkApplication.CreateMapPaneAsync(map);
                        }
                        else
                        {
                            // want to open a map that doesnt exist so we need to create a new one
                            map = MapFactory.Instance.CreateMap(mapName, MapType.Map, MapViewingMode.Map, Basemap.OpenStreetMap);

                            await FrameworkApplication.CreateMapPaneAsync(map);
                        }
                        return map;
                    }, ps);
                }
                else if (MapView.Active.ViewingMode == MapViewingMode.Map && MapView.Active.Map.Name != mapName)
                {
                    // special case - a map view is active but it is not the wanted map
                    return await QueuedTask.Run(async () =>
                    {
                        IEnumerable<MapProjectItem> mapProjectItems = Project.Current.GetItems<MapProjectItem>();
                        MapProjectItem mapProjectItem = mapProjectItems.FirstOrDefault(m => m.Name.Equals(mapName, StringComparison.CurrentCultureIgnoreCase));

                        Map map = null;
                        if (mapProjectItem != null)
                        {
                            // if map exists then retrieve it and create pane
                            map = mapProjectItem.GetMap();
                            await FrameworkApplication.CreateMapPaneAsync(map);
                        }
                        else
                        {
                            // if map does not exist then create it than create pane
                            map = MapFactory.Instance.CreateMap(mapName, MapType.Map, MapViewingMode.Map, Basemap.OpenStreetMap);
                            await FrameworkApplication.CreateMapPaneAsync(map);
                        }
                        return map;
                    }, ps);
                }
                else
                {
                    // map already the active pane
                    return await QueuedTask.Run(() =>
                    {
                        // This branch is reached when the active map's name equals mapName under
                        // exact comparison, while the lookups above ignore case.
                        Map map = MapView.Active.Map;
                        Project proj = Project.Current;

                        return map;
                    });
                }
            }
            catch (Exception exc)
            {
                // Errors are shown to the user and null is returned. Nothing is logged here.
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Exception caught: " + exc.Message);
                return null;
            }
        }
        #endregion
        #endregion rewrite export map etc
    }
}
