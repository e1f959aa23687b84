// Stand-in for ArcGIS Pro: the catalog's browse dialog. There is no dialog to show here, so nothing is picked.
using System.Collections.Generic;
using ArcGIS.Desktop.Core;

namespace ArcGIS.Desktop.Catalog
{
    public class BrowseProjectFilter
    {
        public BrowseProjectFilter(string filterId) { FilterId = filterId; }
        public string FilterId { get; }
    }

    public class OpenItemDialog
    {
        public string Title { get; set; }
        public bool MultiSelect { get; set; }
        public BrowseProjectFilter BrowseFilter { get; set; }
        public IReadOnlyList<Item> Items { get; private set; } = new List<Item>();

        /// <summary>No user to ask: returns false (cancelled) and leaves Items empty.</summary>
        public bool? ShowDialog() => false;
    }
}
