using System.Windows.Controls;

namespace RiMAP.UI.Backstage
{
    /// <summary>
    /// Interaction logic for BackstageTabView.xaml
    /// </summary>
    public partial class BackstageTabView : UserControl
    {
        public BackstageTabView()
        {
            InitializeComponent();
        }
    }
}
