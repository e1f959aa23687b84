using System.Windows;
using System.Windows.Controls;

namespace RiMAP.UI.BatchGUI {
  /// <summary>
  ///  This class harbours the event handlers that react to some collateral de fault logic
  ///  on the GUI to ensure a smooth flow for the user and account for any user-inflicted GUI edits.
  /// </summary>

  public partial class BatchWizardDockpaneView : UserControl {
    /// <summary>
    /// InitializeComponent must run first; the NextButton, BackButton and ImportButton fields stay
    /// null until it builds the XAML.
    /// </summary>
    public BatchWizardDockpaneView() {
      InitializeComponent();
    }

    private void ImportButton_Click(object sender, RoutedEventArgs e) {
    }
  }
}
