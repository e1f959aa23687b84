// Stand-in for ArcGIS Pro: namespaces that the add-in names in a using line but takes no type from.
// An internal type in each makes the namespace exist in the assembly.
namespace ArcGIS.Desktop.Core.Utilities { internal static class NamespaceAnchor { } }
namespace ArcGIS.Desktop.Editing.Attributes { internal static class NamespaceAnchor { } }
namespace ArcGIS.Desktop.Editing.Events { internal static class NamespaceAnchor { } }
namespace ArcGIS.Desktop.Editing.Templates { internal static class NamespaceAnchor { } }
namespace ArcGIS.Desktop.Internal.Geoprocessing.Tools { internal static class NamespaceAnchor { } }
namespace ArcGIS.Desktop.Internal.Layouts.Editing { internal static class NamespaceAnchor { } }
namespace ArcGIS.Desktop.Internal.Mapping.CommonControls { internal static class NamespaceAnchor { } }
namespace ArcGIS.Desktop.Layouts { internal static class NamespaceAnchor { } }
namespace ArcGIS.Desktop.Mapping.Controls { internal static class NamespaceAnchor { } }
namespace ArcGIS.Desktop.Mapping.Events { internal static class NamespaceAnchor { } }
namespace ArcGIS.Desktop.Mapping.Filters { internal static class NamespaceAnchor { } }
namespace ArcGIS.Desktop.Mapping.Internal.AttributeEditorJS { internal static class NamespaceAnchor { } }
