using ArcGIS.Desktop.Framework.Contracts;
using RiMAP.UI.DMWindow;

namespace RiMAP.UI.DMWindow
{
    class ShowDataManagementProWindow : Button
    {
        internal DataManagementProWindow _datamanagementprowindow = null;
        /// <summary>
        /// This function shows the data management window as a dialog, unless it is already open.
        /// </summary>
        protected override void OnClick()
        {
            // Only one window at a time: while the field is set, further clicks do nothing.
            if (_datamanagementprowindow != null) return;
            _datamanagementprowindow = new DataManagementProWindow { Owner = System.Windows.Application.Current.MainWindow };
            // Clearing the field on close lets the next click open a new window. Without it the
            // button would stay inert.
            _datamanagementprowindow.Closed += (o, e) => { _datamanagementprowindow = null; };
            // ShowDialog blocks here until the window closes.
            _datamanagementprowindow.ShowDialog();
        }
        /// <summary>
        /// This function releases the reference to the data management window when it closes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _datamanagementprowindow = null;
        }
    }
}
