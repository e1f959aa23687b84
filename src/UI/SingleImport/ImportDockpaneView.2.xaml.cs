using System.Windows;

namespace RiMAP.UI.SingleImport
{
    /// <summary>
    /// Interaction logic for ImportDockpaneView.xaml
    /// </summary>
    public partial class ImportDockpaneView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Code-behind only loads the markup; it holds no logic of its own.
        /// </summary>
        public ImportDockpaneView()
        {
            InitializeComponent();
        }
    }
}
