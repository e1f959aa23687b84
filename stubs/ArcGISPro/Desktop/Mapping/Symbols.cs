// Stand-in for ArcGIS Pro: the symbol and colour factories and renderer definitions (plain CIM objects, no drawing).
using ArcGIS.Core.CIM;

namespace ArcGIS.Desktop.Mapping
{
    public enum SimpleFillStyle { Solid }
    public enum SimpleLineStyle { Solid, Dash }

    public interface ISymbolFactory
    {
        CIMPolygonSymbol ConstructPolygonSymbol(CIMColor color, SimpleFillStyle fillStyle, CIMStroke outline);
        CIMLineSymbol ConstructLineSymbol(CIMStroke stroke);
        CIMMarker ConstructMarkerFromFile(string path);
        CIMPointSymbol ConstructPointSymbol(CIMMarker marker);
        CIMTextSymbol ConstructTextSymbol(CIMColor color, double size, string fontFamilyName, string fontStyleName);
        CIMStroke ConstructStroke(CIMColor color, double width, SimpleLineStyle lineStyle);
    }

    public class SymbolFactory : ISymbolFactory
    {
        public static ISymbolFactory Instance { get; } = new SymbolFactory();

        /// <summary>
        /// These factories ignore the colour, fill style, outline, stroke, marker, size and font
        /// arguments and return empty symbols, whereas ArcGIS Pro builds the symbols from them.
        /// ConstructStroke also drops the line style, so Dash gives the same solid stroke as Solid.
        /// </summary>
        public CIMPolygonSymbol ConstructPolygonSymbol(CIMColor color, SimpleFillStyle fillStyle, CIMStroke outline) => new CIMPolygonSymbol();
        public CIMLineSymbol ConstructLineSymbol(CIMStroke stroke) => new CIMLineSymbol();
        public CIMMarker ConstructMarkerFromFile(string path) => new CIMPictureMarker { URL = path };
        public CIMPointSymbol ConstructPointSymbol(CIMMarker marker) => new CIMPointSymbol();
        public CIMTextSymbol ConstructTextSymbol(CIMColor color, double size, string fontFamilyName, string fontStyleName) => new CIMTextSymbol();
        public CIMStroke ConstructStroke(CIMColor color, double width, SimpleLineStyle lineStyle) => new CIMSolidStroke { Color = color, Width = width };
    }

    public class ColorFactory
    {
        public static ColorFactory Instance { get; } = new ColorFactory();

        public CIMColor WhiteRGB => CreateRGBColor(255, 255, 255);

        public CIMColor CreateRGBColor(double red, double green, double blue, double alpha = 100) => new CIMRGBColor { R = (float)red, G = (float)green, B = (float)blue, Alpha = (float)alpha };
    }

    public class SimpleRendererDefinition
    {
        public SimpleRendererDefinition(CIMSymbolReference symbolTemplate) { SymbolTemplate = symbolTemplate; }
        public CIMSymbolReference SymbolTemplate { get; }
    }

    public static class SymbolExtensionMethods
    {
        public static CIMSymbolReference MakeSymbolReference(this CIMSymbol symbol) => new CIMSymbolReference { Symbol = symbol };
    }
}
