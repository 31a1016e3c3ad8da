/*
 * Takes a license key, checks it and the internet connection, and starts activation through the
 * license manager singleton. The click handler only starts the work. The result arrives later
 * through the singleton's finished-processing event. That handler runs on the UI dispatcher,
 * closes the window when the license is valid or shows the license's error message, and hides the
 * spinner in every case.
 */
using log4net;
using System;
using System.Diagnostics;
using System.Windows;
using WiFiScanner.License;

namespace WiFiScanner.UIComponents.License
{
    /// <summary>
    /// Interaction logic for LicenseActivationWindow.xaml
    /// </summary>
    public partial class LicenseActivationWindow : MahApps.Metro.Controls.MetroWindow
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(LicenseActivationWindow));
        public LicenseActivationWindow()
        {
            InitializeComponent();
            this.LicenseActivatingSpinner.Visibility = Visibility.Collapsed;
            // The handler is subscribed to a singleton, so it is removed when the window closes;
            // a closed window gets no more events.
            LexLicenseManager.Instance.FinishedLicenseKeyProcessingEvent += Instance_FinishedLicenseKeyProcessingEvent;
            this.Closed += (sender, e) => LexLicenseManager.Instance.FinishedLicenseKeyProcessingEvent -= Instance_FinishedLicenseKeyProcessingEvent;
        }
        private void BuyNowButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.miretor.com/buy-wifi-scanner");
        }

        /// <summary>
        /// The checks run in order, first an empty key and then no internet. Each one writes its
        /// message and returns before the spinner is shown.
        /// </summary>
        private void ActivateLicenseButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(LicenseKey.Text))
            {
                this.ErrorMessage.Content = "License key is required.";
                return;
            }
            if (!WFSUtils.IsInternetReachable())
            {
                this.ErrorMessage.Content = "Active internet connection is required to activate the license.";
                return;
            }
            try
            {
                this.ErrorMessage.Content = "";
                this.LicenseActivatingSpinner.Visibility = Visibility.Visible;
                // After a successful start the spinner stays visible until the finished-processing
                // handler below collapses it.
                LexLicenseManager.Instance.StartLicensing(LicenseKey.Text);
            }
            catch (Exception ex)
            {
                this.ErrorMessage.Content = ex.Message;
                logger.Error(ex);
            }
        }

        private void Instance_FinishedLicenseKeyProcessingEvent()
        {
            logger.Info("Received FinishedLicenseKeyProcessing Event...");
            // Control access goes through the application dispatcher, so it runs on the UI thread
            // whichever thread raised the event. Invoke makes the raising thread wait until this
            // block finishes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                LicenseInfo licInfo = LexLicenseManager.Instance.LicenseInfo;
                // A null LicenseInfo leaves the error text as it was and only hides the spinner.
                if (licInfo != null)
                {
                    if (licInfo.IsValid)
                    {
                        MainWindowViewModel.Instance.ShowFlyout("License Activated Successfully.", 2, 10);
                        this.Close();
                    }
                    else
                    {
                        this.ErrorMessage.Content = licInfo.ErrorMessage;
                    }
                }
                this.LicenseActivatingSpinner.Visibility = Visibility.Collapsed;
            });
        }
    }
}
