/*
 * Fills the labels of a details window from one speed test marker: SSID and channel as given,
 * BSSID in upper case, and latency, download and upload rounded to two decimals with their units.
 */
using MahApps.Metro.Controls;
using WiFiScanner.Classes.Database.entity.survey;
using System.Windows;
using System;

namespace WiFiScanner.SurveyTab.Windows
{
    /// <summary>
    /// Interaction logic for SpeedTestMarkerWindow.xaml
    /// </summary>
    public partial class SpeedTestMarkerWindow : MetroWindow
    {
        public SpeedTestMarkerWindow()
        {
            InitializeComponent();

        }
        /// <summary>
        /// SSID and Channel are read outside the try, so a null details argument throws to the
        /// caller.
        /// </summary>
        public void SetSpeedTestMarkerModel(SpeedTestMarkerModel details)
        {
            this.SSID.Content = details.SSID;
            this.Channel.Content = details.Channel;
            // A missing BSSID leaves its label empty; latency, download and upload are still filled.
            try
            {
                this.BSSID.Content = details.BSSID?.ToUpper();
                // Rounding keeps two decimals, so a delay of 12.3456 shows as "12.35 ms".
                this.Lantency.Content = Math.Round(details.Delay, 2).ToString() + " ms";
                this.Download.Content = Math.Round(details.DownSpeed, 2).ToString() + " Mbps";
                this.Upload.Content= Math.Round(details.UpSpeed, 2).ToString() + " Mbps";
            }
            catch (Exception)
            {
            }
            
        }
    }
}
