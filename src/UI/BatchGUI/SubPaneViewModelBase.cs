/*
 * Abstract base for the batch sub-pane view models: each one supplies a display name and a
 * selected list path, and inherits property-change notification.
 */
using ActiproSoftware.Windows.Controls.Docking;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Microsoft.VisualBasic.FileIO;
using Microsoft.Win32;
using System.Windows;

namespace RiMAP.UI.BatchGUI
{
    public abstract class SubPaneViewModelBase : PropertyChangedBase
    {
        public abstract string SubPaneDisplayName { get; }
        public abstract string SelectedListPath { get; }
    }
}
