/*
 * Ribbon combo box listing database connections. The constructor registers the instance on
 * MainModule.DatabaseConnectComboBox, so module code can fill, empty and select entries through
 * the internal wrappers. Picking an entry makes its text the module's database path and switches
 * on the import and portal UI states.
 */
using System;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Controls;
using Microsoft.VisualBasic.FileIO;
using ArcGIS.Desktop.Framework.Dialogs;

using RiMAP.Common;
using System.Windows;
using log4net;

namespace RiMAP.UI.RibbonTools
{
    internal class DatabaseConnectionComboBox : ComboBox
    {
        internal bool _isInitialized;
        private static ILog log;

        public DatabaseConnectionComboBox()
        {
            MainModule.DatabaseConnectComboBox = this;

            log = MainModule.Log; UtilitiesLibrary.ConfigureLogging("On The Ribbon");

            Enabled = true;
        }

        internal void AddItem(object comboitem)
        {
            Add(comboitem);
        }

        internal void ClearItems()
        {
            Clear();
        }

        internal void SelectItem(object comboitem)
        {
            SelectedItem = comboitem;
        }


        /// <summary>
        /// A null item turns off only the portal state and leaves the import state as it was. An
        /// item with empty text is ignored. Any other item sets the DB path before both states are
        /// activated, so anything enabled by those states already sees the new path.
        /// </summary>
        protected override void OnSelectionChange(ComboBoxItem item)
        {

            if (item == null)
            {
                FrameworkApplication.State.Deactivate("active_state_portal");

            }
            else if (String.IsNullOrEmpty(item.Text))
            {
                return;
            }
            else if (!String.IsNullOrEmpty(item.Text))
            {
                log.Debug("Database selected changed to: " + item.Text);
                
                MainModule.SetDBPathOnSelection(item.Text);


                FrameworkApplication.State.Activate("active_state_import");

                FrameworkApplication.State.Activate("active_state_portal");
            }

        }
    }
}
