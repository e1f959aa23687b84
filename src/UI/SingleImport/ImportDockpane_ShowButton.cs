/*
 * Ribbon button that opens the import dock pane through its static Show checks.
 */
using ArcGIS.Desktop.Framework.Contracts;

namespace RiMAP.UI.SingleImport
{
    internal class ImportDockpane_ShowButton : Button
    {
        protected override void OnClick()
        {
            ImportDockpaneViewModel.Show();
        }
    }
}
