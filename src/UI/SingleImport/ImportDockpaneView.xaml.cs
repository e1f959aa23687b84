/*
 * Code-behind for the single-import dock pane, whose data context is expected to be an
 * ImportDockpaneViewModel. Most event handlers here are empty. The only logic is in the path text
 * box handler, which resets the view model and the shared MainModule state whenever the entered
 * text stops naming an existing file ending in ".rpp".
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.UtilityNetwork;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Attributes;
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using System;
using System.Reflection;
using System.Reflection.Metadata;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualBasic;
using System.Xaml;
using ToolTip = System.Windows.Controls.ToolTip;
using System.Reflection.Emit;

namespace RiMAP.UI.SingleImport
{
    /// <summary>
    /// Interaction logic for ImportDockpaneView.xaml
    /// </summary>
    public partial class ImportDockpaneView : UserControl
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public ImportDockpaneView()
        {
            InitializeComponent();
        }
        internal ImportDockpaneViewModel ViewModel
        {
            get
            {
                // The "as" cast yields null rather than throwing when the DataContext is unset or
                // of another type.
                return this.DataContext as ImportDockpaneViewModel;
            }
        }

        
        private void SelectedFeatureGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void CheckboxCombine_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void TextBlock_ToolTipOpening(object sender, ToolTipEventArgs e)
        {

        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void Required_IsRequired(object sender, EventArgs e)
        {
        }

        private void RppPath_Drop(object sender, DragEventArgs e)
        {

        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void Run_Click(object sender, RoutedEventArgs e)
        {
        }

        private void rppPath_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            // Text is rejected when no file exists at it or its last four characters differ
            // exactly from ".rpp". For example, an existing "plan.rpp" passes, while "PLAN.RPP" is
            // rejected because the comparison is case-sensitive.
            if (!System.IO.File.Exists(textBox.Text) || textBox.Text.Substring(textBox.Text.Length-4) != ".rpp")
            {
                MainModule.Log.Warn("file found to be not rpp...");
                // Clears the path, the comments, the module's lists and the import mode together,
                // so no values from an earlier valid file stay in the pane.
                this.ViewModel.RppItemPath = null;
                this.ViewModel.CommentsInput = "";
                MainModule.ImportMode = "Single";
                MainModule.ClearLists();
            }
        }

        private void TextBox_TextChanged_1(object sender, TextChangedEventArgs e)
        {

        }
    }
}
