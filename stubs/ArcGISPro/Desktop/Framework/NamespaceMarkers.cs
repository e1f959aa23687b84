// Stand-in for ArcGIS Pro: namespaces the add-in names in using lines but takes no type from. An empty
// namespace is not in the assembly's metadata, so another assembly cannot see it; one internal type
// in each puts it there.
namespace ArcGIS.Desktop.Framework.Events { internal static class NamespaceMarker { } }
namespace ArcGIS.Desktop.Framework.Gdb { internal static class NamespaceMarker { } }
namespace ArcGIS.Desktop.Framework.Utilities { internal static class NamespaceMarker { } }
namespace ArcGIS.Desktop.Framework.Threading.Tasks.Progress { internal static class NamespaceMarker { } }
namespace ArcGIS.Desktop.Extensions { internal static class NamespaceMarker { } }
