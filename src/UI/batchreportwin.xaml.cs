/*
 * Shows a saved batch report in a rich text box. The constructor looks for a XAML-formatted log
 * under the user's local application data folder and, when it exists, loads it as the window's
 * document; the close button only closes the window.
 */
using ArcGIS.Desktop.Framework.Dialogs;
using Microsoft.VisualBasic.FileIO;
using System;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace RiMAP.UI
{
    /// <summary>
    /// Interaction logic for BatchReportWin.xaml
    /// </summary>
    public partial class BatchReportWin : Window
    {
        public BatchReportWin()
        {
            InitializeComponent();

            // The special-folder path has no trailing separator, so the appended literal begins
            // with a backslash.
            string filePath = string.Format("{0}{1}", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"\WELNENEX\RiMAP\Log\ThisBatchReport.log");
            if (File.Exists(filePath))
            {
                // A range from ContentStart to ContentEnd makes Load replace the whole document
                // with the file's content.
                TextRange textRange = new TextRange(BatchReportTextBox.Document.ContentStart, BatchReportTextBox.Document.ContentEnd);
                FileStream fStream = new FileStream(filePath, FileMode.OpenOrCreate);
                textRange.Load(fStream, DataFormats.Xaml);
                fStream.Close();
            }
        }

        private void btnCloseReportWin_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
