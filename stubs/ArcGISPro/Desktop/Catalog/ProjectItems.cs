// Stand-in for ArcGIS Pro: the catalog's project items.
using ArcGIS.Desktop.Core;

namespace ArcGIS.Desktop.Catalog
{
    public class GDBProjectItem : ProjectItem
    {
        public GDBProjectItem(string path) : base(path) { }
    }

    public class FolderConnectionProjectItem : ProjectItem
    {
        public FolderConnectionProjectItem(string path) : base(path) { }
    }
}
