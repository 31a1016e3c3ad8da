/*
 * Edits the project's minimum upload speed, minimum download speed and latency threshold. The
 * constructor copies the stored values into the text boxes, and -1 counts as "not set", which
 * leaves a box empty. Save parses every non-empty box, writes only values other than -1 back to
 * the project, persists them with Project.Update and closes the window. If a value fails to parse,
 * the error is logged, a flyout asks for valid values and the window stays open.
 */
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using log4net;

namespace WiFiScanner.SurveyTab.Windows
{
    public partial class SpeedTestSettingsWindow : MetroWindow
    {
        readonly static ILog logger = LogManager.GetLogger(typeof(SpeedTestSettingsWindow));

        public SpeedTestSettingsWindow()
        {
            InitializeComponent();
            if (SurveyTabViewModel.Instance.Project.UploadMinSpeed != -1)
                this.UploadSpeed.Text = SurveyTabViewModel.Instance.Project.UploadMinSpeed.ToString();
            if (SurveyTabViewModel.Instance.Project.DownloadMinSpeed != -1)
                this.DownloadSpeed.Text = SurveyTabViewModel.Instance.Project.DownloadMinSpeed.ToString();
            if (SurveyTabViewModel.Instance.Project.Latency != -1)
                this.Latency.Text = SurveyTabViewModel.Instance.Project.Latency.ToString();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // -1 means "box left empty", so an empty box keeps the project's existing value; a
                // typed -1 is treated the same way.
                double uploadSpeed = -1, downloadSpeed = -1, latencyVal = -1;
                if (!string.IsNullOrEmpty(this.UploadSpeed.Text))
                    uploadSpeed = Convert.ToDouble(this.UploadSpeed.Text);
                if (!string.IsNullOrEmpty(this.DownloadSpeed.Text))
                    downloadSpeed = Convert.ToDouble(this.DownloadSpeed.Text);
                if (!string.IsNullOrEmpty(this.Latency.Text))
                    latencyVal = Convert.ToDouble (this.Latency.Text);
                if (uploadSpeed != -1)
                    SurveyTabViewModel.Instance.Project.UploadMinSpeed = uploadSpeed;
                if (downloadSpeed != -1)
                    SurveyTabViewModel.Instance.Project.DownloadMinSpeed = downloadSpeed;
                if (latencyVal != -1)
                    SurveyTabViewModel.Instance.Project.Latency = latencyVal;

                // Runs on every successful save, even when every box was empty and no value
                // changed.
                SurveyTabViewModel.Instance.Project.Update();
                this.Close();
            }
            catch (Exception ex)
            {
                logger.Error("Unable to save speed test preferences - " + ex.Message);
                // The window is not closed here, so the user can correct the entry and save again.
                MainWindowViewModel.Instance.ShowFlyout("Please enter valid values for settings.", 0);
            }
        }
    }
}
