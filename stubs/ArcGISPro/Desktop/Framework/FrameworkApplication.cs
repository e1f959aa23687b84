// Stand-in for ArcGIS Pro: the application object with its states, modules, plug-ins, dock panes, panes and add-in list.
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;

namespace ArcGIS.Desktop.Framework
{
    public static class FrameworkApplication
    {
        private static readonly Dictionary<string, Module> _modules = new Dictionary<string, Module>();
        private static readonly Dictionary<string, PlugIn> _plugIns = new Dictionary<string, PlugIn>();
        private static readonly List<AddInInfo> _addIns = new List<AddInInfo>();

        public static StateCollection State { get; } = new StateCollection();
        public static DockPaneManager DockPaneManager { get; } = new DockPaneManager();
        public static PaneCollection Panes { get; } = new PaneCollection();
        public static bool TestMode { get; set; }

        /// <summary>Host: registers a module by its id and calls its Initialize; returns what Initialize gives.</summary>
        public static bool AddModule(string id, Module module)
        {
            lock (_modules) _modules[id] = module;
            module.ID = id;
            return module.CallInitialize();
        }

        /// <summary>Host: registers a plug-in by its id (a dock pane also with the DockPaneManager); a backstage tab is initialized.</summary>
        public static Task AddPlugIn(string id, PlugIn plugIn)
        {
            plugIn.ID = id;
            lock (_plugIns) _plugIns[id] = plugIn;
            if (plugIn is DockPane pane)
                DockPaneManager.Add(id, pane);
            return plugIn is BackstageTab tab ? tab.CallInitializeAsync() : Task.CompletedTask;
        }

        /// <summary>Host: lists an add-in for GetAddInInfos.</summary>
        public static void AddAddInInfo(AddInInfo info)
        {
            lock (_addIns) _addIns.Add(info);
        }

        public static Module FindModule(string id)
        {
            lock (_modules) return _modules.TryGetValue(id, out var module) ? module : null;
        }

        public static object GetPlugInWrapper(string id, bool create)
        {
            lock (_plugIns) return _plugIns.TryGetValue(id, out var plugIn) ? plugIn : null;
        }

        public static List<AddInInfo> GetAddInInfos()
        {
            lock (_addIns) return new List<AddInInfo>(_addIns);
        }

        /// <summary>Opens a map pane through the Mapping part's Panes.CreateMapPaneAsync.</summary>
        public static Task CreateMapPaneAsync(Map map)
        {
            return Panes.CreateMapPaneAsync(map);
        }
    }

    /// <summary>The active state ids.</summary>
    public class StateCollection
    {
        private readonly HashSet<string> _ids = new HashSet<string>();

        public void Activate(string id) { lock (_ids) _ids.Add(id); }
        public void Deactivate(string id) { lock (_ids) _ids.Remove(id); }
        public bool Contains(string id) { lock (_ids) return _ids.Contains(id); }
    }

    public class DockPaneManager
    {
        private readonly Dictionary<string, DockPane> _panes = new Dictionary<string, DockPane>();

        /// <summary>Holds the host's own Contents pane from the start.</summary>
        public DockPaneManager()
        {
            Add("esri_core_contentsDockPane", new DockPane { ID = "esri_core_contentsDockPane" });
        }

        /// <summary>Host: registers a dock pane under its id.</summary>
        public void Add(string id, DockPane pane)
        {
            lock (_panes) _panes[id] = pane;
        }

        public DockPane Find(string id)
        {
            lock (_panes) return _panes.TryGetValue(id, out var pane) ? pane : null;
        }
    }

    /// <summary>The open panes.</summary>
    public class PaneCollection : IEnumerable<Pane>
    {
        private readonly List<Pane> _panes = new List<Pane>();

        public void Add(Pane pane) { lock (_panes) _panes.Add(pane); }

        public IEnumerator<Pane> GetEnumerator()
        {
            lock (_panes) return new List<Pane>(_panes).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class AddInInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImagePath { get; set; }
        public string Author { get; set; }
        public string Company { get; set; }
        public string Date { get; set; }
        public string Version { get; set; }
        public string FullPath { get; set; }
        public string DigitalSignature { get; set; }
        public bool IsCompatible { get; set; }
        public bool IsDeleted { get; set; }
        public string TargetVersion { get; set; }
        public string ErrorMsg { get; set; }
        public string ID { get; set; }
    }
}
