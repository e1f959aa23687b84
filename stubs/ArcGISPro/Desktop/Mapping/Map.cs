// Stand-in for ArcGIS Pro: maps, map views and the map project item, all in memory (no drawing).
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;

namespace ArcGIS.Desktop.Mapping
{
    public enum MapType { Map }
    public enum MapViewingMode { Map, SceneGlobal, SceneLocal, MapStereo }
    public enum Basemap { OpenStreetMap }

    public class Map
    {
        private readonly List<Layer> _layers = new List<Layer>();
        private readonly List<StandaloneTable> _tables = new List<StandaloneTable>();
        private CIMMap _definition;

        internal Map(string name, MapType mapType, MapViewingMode viewingMode, Basemap basemap)
        {
            Name = name;
            URI = "CIMPATH=map/" + name.ToLowerInvariant().Replace(' ', '_') + ".xml";
            DefaultViewingMode = viewingMode;
        }

        public string Name { get; }
        public string URI { get; }
        public MapViewingMode DefaultViewingMode { get; }

        /// <summary>The layers, top first (no group layers here).</summary>
        public IReadOnlyList<Layer> GetLayersAsFlattenedList()
        {
            lock (_layers) return _layers.ToList();
        }

        public IReadOnlyList<StandaloneTable> FindStandaloneTables(string name)
        {
            lock (_tables) return _tables.Where(t => t.Name == name).ToList();
        }

        public CIMMap GetDefinition() => _definition ??= new CIMMap { GeneralPlacementProperties = new CIMMaplexGeneralPlacementProperties() };

        internal void Add(Layer layer, MapMemberPosition position)
        {
            layer.Map = this;
            lock (_layers)
            {
                if (position == MapMemberPosition.AddToTop) _layers.Insert(0, layer);
                else _layers.Add(layer);
            }
        }

        internal void Add(StandaloneTable table)
        {
            table.Map = this;
            lock (_tables) _tables.Add(table);
        }
    }

    public class MapProjectItem : ProjectItem, IDisposable
    {
        private readonly Map _map;

        internal MapProjectItem(Map map) : base(map.URI, map.Name) { _map = map; }

        public Map GetMap() => _map;

        public void Dispose() { }
    }

    public class MapFactory
    {
        public static MapFactory Instance { get; } = new MapFactory();

        /// <summary>Makes a map and adds its project item to the current project.</summary>
        public Map CreateMap(string name, MapType mapType, MapViewingMode defaultViewingMode, Basemap basemap)
        {
            var map = new Map(name, mapType, defaultViewingMode, basemap);
            Project.Current?.AddItem(new MapProjectItem(map));
            return map;
        }
    }

    /// <summary>A pane that shows a map view.</summary>
    public interface IMapPane
    {
        MapView MapView { get; }
    }

    public class MapView
    {
        /// <summary>Set by the host (a new map pane) to the view it activates.</summary>
        public static MapView Active { get; set; }

        public MapView(Map map)
        {
            Map = map;
            ViewingMode = map.DefaultViewingMode;
        }

        public Map Map { get; }
        public MapViewingMode ViewingMode { get; }

        /// <summary>No drawing here: the zooms only report that they were done.</summary>
        public bool ZoomTo(Envelope envelope) => envelope != null;

        public bool ZoomTo(Layer layer) => layer != null;

        public bool ZoomOutFixed() => true;
    }
}
