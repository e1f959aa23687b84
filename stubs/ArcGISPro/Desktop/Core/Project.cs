// Stand-in for ArcGIS Pro: the current project, its items and the items the catalog factory makes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Desktop.Core.Events;

namespace ArcGIS.Desktop.Core
{
    public class Project
    {
        private readonly List<Item> _items = new List<Item>();

        public Project(string path)
        {
            Path = System.IO.Path.GetFullPath(path);
            Name = System.IO.Path.GetFileNameWithoutExtension(Path);
            HomeFolderPath = System.IO.Path.GetDirectoryName(Path);
        }

        /// <summary>The open project; set through OpenAsync.</summary>
        public static Project Current { get; private set; }

        public string Path { get; }
        public string Name { get; }
        public string HomeFolderPath { get; set; }
        public bool IsEditingEnabled { get; private set; }
        public bool IsDirty { get; private set; }

        /// <summary>Host side: closes the current project (unless a subscriber cancels), makes the
        /// project at path current and publishes ProjectOpenedEvent.</summary>
        public static async Task<Project> OpenAsync(string path)
        {
            if (Current != null)
            {
                var closing = new ProjectClosingEventArgs(Current);
                await ProjectClosingEvent.Publish(closing);
                if (closing.Cancel) return null;
            }
            Current = new Project(path);
            ProjectOpenedEvent.Publish(new ProjectEventArgs(Current));
            return Current;
        }

        public static void GetCatalogPane() { }

        public Task<bool> SetIsEditingEnabledAsync(bool enable)
        {
            IsEditingEnabled = enable;
            return Task.FromResult(true);
        }

        public void SetDirty(bool dirty) => IsDirty = dirty;

        /// <summary>Edits go straight into the in-memory geodatabases; nothing is left to save.</summary>
        public Task<bool> SaveEditsAsync() => Task.FromResult(true);

        public bool AddItem(IProjectItem item)
        {
            if (!(item is Item it) || _items.Any(i => i.GetType() == it.GetType() && i.Path == it.Path)) return false;
            _items.Add(it);
            IsDirty = true;
            return true;
        }

        public bool RemoveItem(IProjectItem item)
        {
            IsDirty = true;
            return item is Item it && _items.Remove(it);
        }

        public IEnumerable<T> GetItems<T>() where T : Item => _items.OfType<T>().ToList();
    }

    public static class CoreModule
    {
        public static Project CurrentProject => Project.Current;
    }

    public interface IProjectItem
    {
    }

    /// <summary>An item of the catalog: a folder, a geodatabase, a file or a map.</summary>
    public class Item
    {
        public Item(string path, string name = null)
        {
            Path = path;
            Name = name ?? System.IO.Path.GetFileName(path?.TrimEnd('/', '\\'));
        }

        public string Name { get; protected set; }
        public string Path { get; }

        /// <summary>The items inside a folder item, made by the item factory.</summary>
        public IEnumerable<Item> GetItems()
        {
            if (!Directory.Exists(Path) || this is ArcGIS.Desktop.Catalog.GDBProjectItem) return Enumerable.Empty<Item>();
            return Directory.EnumerateFileSystemEntries(Path).OrderBy(p => p).Select(p => (Item)ItemFactory.Instance.Create(p)).ToList();
        }
    }

    /// <summary>An item that can be added to a project.</summary>
    public class ProjectItem : Item, IProjectItem
    {
        public ProjectItem(string path, string name = null) : base(path, name) { }
    }

    public class ItemFactory
    {
        public enum ItemType { PathItem }

        public static ItemFactory Instance { get; } = new ItemFactory();

        /// <summary>A geodatabase (.gdb, .geodatabase, .sde) gives a GDBProjectItem, a folder a
        /// FolderConnectionProjectItem, anything else a plain project item.</summary>
        public ProjectItem Create(string itemPath, ItemType itemType = ItemType.PathItem)
        {
            string ext = System.IO.Path.GetExtension(itemPath?.TrimEnd('/', '\\') ?? "").ToLowerInvariant();
            if (ext == ".gdb" || ext == ".geodatabase" || ext == ".sde")
                return new ArcGIS.Desktop.Catalog.GDBProjectItem(itemPath);
            if (Directory.Exists(itemPath))
                return new ArcGIS.Desktop.Catalog.FolderConnectionProjectItem(itemPath);
            return new ProjectItem(itemPath);
        }
    }
}
