using ArcGIS.Desktop.Framework.Contracts;

namespace RiMAP.UI.WorkspaceControls
{
    /// <summary>
    /// Base view model for the sub panes of the workspace controls.
    /// </summary>
    internal abstract class WorkspaceSubPaneBaseVM : PropertyChangedBase
    {
        /// <summary>
        /// Display name of the sub pane.
        /// </summary>
        public abstract string WspSubPaneDisplayName { get; }
    }
}
