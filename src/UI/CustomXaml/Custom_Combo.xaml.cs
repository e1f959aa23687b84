using ArcGIS.Desktop.Framework.Contracts;
using System.Windows;
using System.Windows.Controls;

#nullable disable
#pragma warning disable CA1416
namespace RiMAP.UI.CustomXaml
{
    /// <summary>
    /// This class instantiates the CustomTextLabel.
    /// CustomTextLabel shows the information about User Workspace and Current Portal.
    /// </summary>
    public partial class CustomTextLabel : UserControl
    {
        /// <summary>
        /// Creating this model registers it as MainModule.customTextLabel and loads the workspace
        /// labels, so each new control replaces the earlier registration.
        /// </summary>
        private ShowCustomTextLabel customCombo = new ShowCustomTextLabel();
        /// <summary>
        /// Class constructor, 
        /// </summary>
        public CustomTextLabel()
        {
            this.DataContext = customCombo;
            InitializeComponent();
        }
    }
}
