// Stand-in for ArcGIS Pro: the collection extension that the add-in calls on lists and JSON arrays.
using System.Collections.Generic;
using System.Linq;

namespace ArcGIS.Desktop.Internal.Mapping
{
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }
    }
}
