// Stand-in for ArcGIS Pro: layers and standalone tables of a map, and the factories that make them from a dataset.
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;

namespace ArcGIS.Desktop.Mapping
{
    public enum MapMemberPosition { AutoArrange, AddToTop, AddToBottom }
    public enum SelectionCombinationMethod { New }

    public abstract class MapMember
    {
        public string Name { get; internal set; }
        public Map Map { get; internal set; }

        /// <summary>The layer's name: the dataset's alias, else its name.</summary>
        internal static string NameOf(Table table)
        {
            string alias = table.GetDefinition().GetAliasName();
            return string.IsNullOrEmpty(alias) ? table.GetName() : alias;
        }
    }

    public abstract class Layer : MapMember
    {
        public bool IsVisible { get; internal set; } = true;
    }

    public class FeatureLayer : Layer
    {
        private readonly FeatureClass _featureClass;
        private CIMRenderer _renderer;
        private CIMFeatureLayer _definition;
        private Selection _selection;
        private bool _labelsVisible;

        internal FeatureLayer(FeatureClass featureClass)
        {
            _featureClass = featureClass;
            Name = NameOf(featureClass);
        }

        public FeatureClass GetFeatureClass() => _featureClass;
        public Table GetTable() => _featureClass;

        public Selection Select(QueryFilter queryFilter, SelectionCombinationMethod method)
        {
            return _selection = _featureClass.Select(queryFilter, SelectionType.ObjectID, SelectionOption.Normal);
        }

        public void ClearSelection() => _selection = null;

        public CIMRenderer CreateRenderer(SimpleRendererDefinition definition) => new CIMSimpleRenderer { Symbol = definition.SymbolTemplate };

        public void SetRenderer(CIMRenderer renderer) => _renderer = renderer;

        public void SetLabelVisibility(bool visible) => _labelsVisible = visible;

        /// <summary>A new layer's definition has one label class, as a new layer in the host does.</summary>
        public CIMFeatureLayer GetDefinition() => _definition ??= new CIMFeatureLayer
        {
            LabelClasses = new[] { new CIMLabelClass { StandardLabelPlacementProperties = new CIMStandardLabelPlacementProperties(), MaplexLabelPlacementProperties = new CIMMaplexLabelPlacementProperties() } }
        };

        public void SetDefinition(CIMFeatureLayer definition) => _definition = definition;
    }

    public class StandaloneTable : MapMember
    {
        private readonly Table _table;

        internal StandaloneTable(Table table)
        {
            _table = table;
            Name = NameOf(table);
        }

        public Table GetTable() => _table;
    }

    public abstract class LayerCreationParams
    {
        public MapMemberPosition MapMemberPosition { get; set; } = MapMemberPosition.AutoArrange;
    }

    public class FeatureLayerCreationParams : LayerCreationParams
    {
        public FeatureLayerCreationParams(FeatureClass featureClass) { FeatureClass = featureClass; }
        internal FeatureClass FeatureClass { get; }
        public double MinimumScale { get; set; }
        public double MaximumScale { get; set; }
    }

    public class StandaloneTableCreationParams
    {
        public StandaloneTableCreationParams(Table table) { Table = table; }
        internal Table Table { get; }
    }

    public class LayerFactory
    {
        public static LayerFactory Instance { get; } = new LayerFactory();

        /// <summary>Makes a feature layer on the dataset of the parameters and adds it to the map.</summary>
        public T CreateLayer<T>(LayerCreationParams layerParams, Map map) where T : Layer
        {
            // Only feature layers are made here: other creation parameters throw
            // InvalidCastException at this cast, and MinimumScale and MaximumScale are never
            // applied to the layer. Nothing checks which thread the call runs on, whereas ArcGIS
            // Pro makes other layer kinds from their parameters, applies the scale range and
            // requires this call to run inside QueuedTask.Run.
            var p = (FeatureLayerCreationParams)layerParams;
            var layer = new FeatureLayer(p.FeatureClass);
            map.Add(layer, p.MapMemberPosition);
            return layer as T;
        }
    }

    public class StandaloneTableFactory
    {
        public static StandaloneTableFactory Instance { get; } = new StandaloneTableFactory();

        public StandaloneTable CreateStandaloneTable(StandaloneTableCreationParams tableParams, Map map)
        {
            var table = new StandaloneTable(tableParams.Table);
            map.Add(table);
            return table;
        }
    }
}
