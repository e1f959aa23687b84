/*
 * Shows a plain-text batch log in an always-on-top window. The constructor reads the whole file
 * into the text box, and once the content has rendered, the caret and scroll position move to the
 * end so the newest entries are visible.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace RiMAP
{
    /// <summary>
    /// Interaction logic for BatchLogWin.xaml
    /// </summary>
    public partial class BatchLogWin : Window
    {
        public BatchLogWin()
        {
            InitializeComponent();
            this.Topmost = true;

            this.LoadLogContents();
        }

        /// <summary>
        /// Waits for ContentRendered because scrolling to the end needs the text box to be laid out
        /// first.
        /// </summary>
        private void BLW_ContentRendered(object sender, EventArgs e)
        {
            this.ShowLatest();
        }

        private void btnCloseLogWin_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void LoadLogContents()
        {
            string reportFilePath = string.Format("{0}{1}", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"\WELNENEX\RiMAP\Log\batchReport.log");
            StreamReader sr = new StreamReader(reportFilePath);
            this.LogContentTextBox.Text = sr.ReadToEnd();
            sr.Close();
        }

        private void ShowLatest()
        {
            this.LogContentTextBox.Focus();
            // Text.Length puts the caret after the last character.
            this.LogContentTextBox.CaretIndex = this.LogContentTextBox.Text.Length;
            this.LogContentTextBox.ScrollToEnd();
        }
    }
}
