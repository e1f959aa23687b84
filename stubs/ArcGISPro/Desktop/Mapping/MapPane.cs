// Stand-in for ArcGIS Pro: map panes. Opening one adds it to the application's panes and makes its view the active one.
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;

namespace ArcGIS.Desktop.Mapping
{
    internal class MapPane : Pane, IMapPane
    {
        public MapPane(Map map) { MapView = new MapView(map); }

        public MapView MapView { get; }

        public override void Activate() => MapView.Active = MapView;
    }

    public static class MappingExtensions
    {
        public static Task<IMapPane> CreateMapPaneAsync(this PaneCollection panes, Map map)
        {
            var pane = new MapPane(map);
            panes.Add(pane);
            pane.Activate();
            return Task.FromResult<IMapPane>(pane);
        }
    }
}
