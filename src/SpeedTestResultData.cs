/*
 * Holds one speed test result as a bindable object, and every property raises a change
 * notification through the base class's Set. The DownloadSpeed, UploadSpeed and ConDelay setters
 * also keep a display string (Download, Upload, Delay) in step with the number. Zero gives an
 * empty string, and any other value gives the number with its unit. The display string is set
 * before the numeric field, so both notifications are raised. The min, max and average speeds are
 * stored as given, with nothing derived from them here.
 */
using WiFiScanner.Classes.Base;
using System;

namespace WiFiScanner
{
    public class SpeedTestResultData : ViewModelBase
    {
        private string download;
        private string upload;
        private string delay;
        private string ssid;
        private string bssid;
        private string rssi;
        private string channel;
        private string server;
        private string time;

        private string pcname;
        private string pcmac;
        private string pcip;

        private DateTime createdDate;

        private double downloadSpeed;
        private double uploadSpeed;

        private double maxUploadSpeed;
        private double minUploadSpeed;
        private double maxDownloadSpeed;
        private double minDownloadSpeed;
        private double avgDownloadSpeed;
        private double avgUploadSpeed;

        private float conDelay;
        /// <summary>
        /// Backing field for MaxDelay.
        /// </summary>
        private float maxDealy;

        private string apName;

        /// <summary>
        /// Setting the numeric speeds and delay to zero also empties their display strings; apName
        /// is written straight to its field, so no notification is raised for it, and SSID, BSSID
        /// and the other text fields stay null.
        /// </summary>
        public SpeedTestResultData()
        {
            Delay = "";
            Server = "";
            Upload = "";
            Download = "";
            apName = "";
            DownloadSpeed = 0;
            UploadSpeed = 0;
            ConDelay = 0;
        }

        public string PCName
        {
            get => pcname;
            set => Set(ref pcname, value
                , nameof(PCName));
        }

        public string PCMAC
        {
            get => pcmac;
            set => Set(ref pcmac, value
                , nameof(PCMAC));
        }

        public string PCIP
        {
            get => pcip;
            set => Set(ref pcip, value
                , nameof(PCIP));
        }

        public string APName
        {
            get => apName;
            set => Set(ref apName, value
                , nameof(APName));
        }

        public string Server
        {
            get => server;
            set => Set(ref server, value
                , nameof(Server));
        }

        public float MaxDelay
        {
            get => maxDealy;
            set => Set(ref maxDealy, value
                , nameof(MaxDelay));
        }

        public DateTime CreatedDate
        {
            get => createdDate;
            set => Set(ref createdDate, value
                , nameof(CreatedDate));
        }

        public float ConDelay
        {
            get => conDelay;
            set
            {
                // Zero is shown as no value: 0 gives "", while 12.5 gives "12.5 ms", with the
                // decimal separator taken from the current culture.
                if (value == 0)
                    Delay = "";
                else
                    Delay = value.ToString() + " ms";
                Set(ref conDelay, value
                , nameof(ConDelay));
            }
        }

        public double AvgDownloadSpeed
        {
            get => avgDownloadSpeed;
            set => Set(ref avgDownloadSpeed, value
                , nameof(AvgDownloadSpeed));
        }

        public double AvgUploadSpeed
        {
            get => avgUploadSpeed;
            set => Set(ref avgUploadSpeed, value
                , nameof(AvgUploadSpeed));
        }

        public double MaxDownloadSpeed
        {
            get => maxDownloadSpeed;
            set => Set(ref maxDownloadSpeed, value
                , nameof(MaxDownloadSpeed));
        }

        public double MinDownloadSpeed
        {
            get => minDownloadSpeed;
            set => Set(ref minDownloadSpeed, value
                , nameof(MinDownloadSpeed));
        }

        public double MaxUploadSpeed
        {
            get => maxUploadSpeed;
            set => Set(ref maxUploadSpeed, value
                , nameof(MaxUploadSpeed));
        }

        public double MinUploadSpeed
        {
            get => minUploadSpeed;
            set => Set(ref minUploadSpeed, value
                , nameof(MinUploadSpeed));
        }

        public double DownloadSpeed
        {
            get => downloadSpeed;
            set
            {
                // The "0.00" format rounds to two places, so 12.345 gives "12.35 Mbps"; NaN is not
                // equal to zero and gives "NaN Mbps".
                if (value == 0)
                    Download = "";
                else
                    Download = value.ToString("0.00") + " Mbps";

                Set(ref downloadSpeed, value
                , nameof(DownloadSpeed));
            }
        }

        public double UploadSpeed
        {
            get => uploadSpeed;
            set
            {
                if (value == 0)
                    Upload = "";
                else
                    Upload = value.ToString("0.00") + " Mbps";

                Set(ref uploadSpeed, value
                , nameof(UploadSpeed));
            }
        }

        /// <summary>
        /// Download, Upload and Delay can also be set directly, and then they may no longer match
        /// their numeric values.
        /// </summary>
        public string Download
        {
            get => download;
            set => Set(ref download, value
                , nameof(Download));
        }

        public string Upload
        {
            get => upload;
            set => Set(ref upload, value
                , nameof(Upload));
        }

        public string Delay
        {
            get => delay;
            set => Set(ref delay, value
                , nameof(Delay));
        }

        public string SSID
        {
            get => ssid;
            set => Set(ref ssid, value
                , nameof(SSID));
        }

        public string BSSID
        {
            get => bssid;
            set => Set(ref bssid, value
                , nameof(BSSID));
        }

        public string RSSI
        {
            get => rssi;
            set => Set(ref rssi, value
                , nameof(RSSI));
        }

        public string Channel
        {
            get => channel;
            set => Set(ref channel, value
                , nameof(Channel));
        }
        public string Time
        {
            get => time;
            set => Set(ref time, value
                , nameof(Time));
        }

        /// <summary>
        /// Joining with a null BSSID adds nothing, so the result is just the prefix.
        /// </summary>
        public override string ToString()
        {
            return "SpedTestData: " + this.BSSID;
        }
    }
}
