// Stand-in for ArcGIS Pro: the CIM (cartographic information model) classes the add-in builds: plain property holders.

namespace ArcGIS.Core.CIM
{
    public enum LineCapStyle { Butt, Round, Square }
    public enum LineJoinStyle { Bevel, Round, Miter }
    public enum Simple3DLineStyle { Tube, Strip, Wall }
    public enum PatchShape { Default, AreaRectangle, AreaRoundedRectangle, AreaSquare, AreaCircle, LineHorizontal, LineZigZag, Point }
    public enum StandardPointPlacementMethod { AroundPoint, OnTopPoint, SpecifiedAngles, RotationAttribute }
    public enum MaplexPointPlacementMethod { BestPosition, NorthOfPoint, NorthEastOfPoint, EastOfPoint, SouthEastOfPoint, SouthOfPoint, SouthWestOfPoint, WestOfPoint, NorthWestOfPoint, CenteredOnPoint }

    public abstract class CIMColor
    {
        public double Alpha { get; set; } = 100;
    }

    public class CIMRGBColor : CIMColor
    {
        public double R { get; set; }
        public double G { get; set; }
        public double B { get; set; }
    }

    public abstract class CIMSymbolLayer { }

    public class CIMStroke : CIMSymbolLayer
    {
        public double Width { get; set; }
        public CIMColor Color { get; set; }
        public LineCapStyle CapStyle { get; set; }
        public LineJoinStyle JoinStyle { get; set; }
        public Simple3DLineStyle LineStyle3D { get; set; }
        public double MiterLimit { get; set; }
    }

    public class CIMSolidStroke : CIMStroke { }

    public class CIMMarker : CIMSymbolLayer { }

    public class CIMPictureMarker : CIMMarker
    {
        public string URL { get; set; }
    }

    public abstract class CIMSymbol { }

    /// <summary>
    /// This type has no members in this stub, unlike ArcGIS Pro, where a multilayer symbol holds
    /// its SymbolLayers array. So the polygon, line and point symbols built on it here carry no
    /// strokes or markers.
    /// </summary>
    public abstract class CIMMultiLayerSymbol : CIMSymbol { }

    public class CIMPolygonSymbol : CIMMultiLayerSymbol { }
    public class CIMLineSymbol : CIMMultiLayerSymbol { }
    public class CIMPointSymbol : CIMMultiLayerSymbol { }

    /// <summary>
    /// This stub keeps only the halo settings, unlike ArcGIS Pro, whose text symbol also holds the
    /// font family, height and colour.
    /// </summary>
    public class CIMTextSymbol : CIMSymbol
    {
        public double HaloSize { get; set; }
        public CIMPolygonSymbol HaloSymbol { get; set; }
    }

    public class CIMSymbolReference
    {
        public CIMSymbol Symbol { get; set; }
    }

    public abstract class CIMRenderer { }

    public class CIMSimpleRenderer : CIMRenderer
    {
        public CIMSymbolReference Symbol { get; set; }
    }

    public class CIMUniqueValue
    {
        public string[] FieldValues { get; set; }
    }

    public class CIMUniqueValueClass
    {
        public bool Editable { get; set; }
        public string Label { get; set; }
        public PatchShape Patch { get; set; }
        public CIMSymbolReference Symbol { get; set; }
        public bool Visible { get; set; }
        public CIMUniqueValue[] Values { get; set; }
    }

    public class CIMUniqueValueGroup
    {
        public CIMUniqueValueClass[] Classes { get; set; }
    }

    public class CIMUniqueValueRenderer : CIMRenderer
    {
        public bool UseDefaultSymbol { get; set; }
        public string DefaultLabel { get; set; }
        public CIMSymbolReference DefaultSymbol { get; set; }
        public CIMUniqueValueGroup[] Groups { get; set; }
        public string[] Fields { get; set; }
    }

    public class CIMStandardLabelPlacementProperties
    {
        public StandardPointPlacementMethod PointPlacementMethod { get; set; }
    }

    public class CIMMaplexLabelPlacementProperties
    {
        public MaplexPointPlacementMethod PointPlacementMethod { get; set; }
    }

    public class CIMLabelClass
    {
        public string Expression { get; set; }
        public CIMSymbolReference TextSymbol { get; set; }
        public CIMStandardLabelPlacementProperties StandardLabelPlacementProperties { get; set; } = new CIMStandardLabelPlacementProperties();
        public CIMMaplexLabelPlacementProperties MaplexLabelPlacementProperties { get; set; } = new CIMMaplexLabelPlacementProperties();
    }

    public class CIMBaseLayer { }

    public class CIMFeatureLayer : CIMBaseLayer
    {
        public CIMRenderer Renderer { get; set; }
        public CIMLabelClass[] LabelClasses { get; set; }
    }

    public abstract class CIMGeneralPlacementProperties { }
    public class CIMStandardGeneralPlacementProperties : CIMGeneralPlacementProperties { }
    public class CIMMaplexGeneralPlacementProperties : CIMGeneralPlacementProperties { }

    public class CIMMap
    {
        public CIMGeneralPlacementProperties GeneralPlacementProperties { get; set; } = new CIMMaplexGeneralPlacementProperties();
    }
}
