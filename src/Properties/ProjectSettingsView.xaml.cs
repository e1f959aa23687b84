using System.Windows.Controls;

namespace RiMAP.Properties
{
    /// <summary>
    /// Interaction logic for ProjectSettings.xaml
    /// </summary>
    public partial class ProjectSettingsView : UserControl
    {
        public ProjectSettingsView()
        {
            // Loads the markup layout; x:Class in ProjectSettings.xaml ties it here.
            InitializeComponent();
        }
    }
}
