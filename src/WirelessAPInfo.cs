/*
 * One network (BSS) as the scanner shows it: what the adapter or capture reported, what the
 * information-element parser derived, and the graph state the charts keep on it. Assigning
 * rawIEData parses the elements (WirelessInfo.PopulateDetailsFromIEData) and then computes the
 * channel span for the graphs (WFSManager.SetupChannelFrequencies), so Channel and ChannelBand
 * must be set first. The brushes and chart objects are kept in object fields, so the class
 * loads where WPF does not exist; only their typed accessors need WPF.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using LiveChartsCore.SkiaSharpView.VisualElements;
using ManagedWifi;

namespace WiFiScanner
{
    /// <summary>
    /// A scanned network.
    /// </summary>
    public class WirelessAPInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Channel and width last seen per BSSID, for IsChannelORWidthChanged.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> LastChannelAndWidth = new ConcurrentDictionary<string, string>();

        private byte[] rawIEDataValue;
        private string channelWidth;
        private string rssi;
        private string bssidNote;
        private string lastSeen;
        private bool isChecked = true;
        private bool isConnected;
        private bool? isChannelOrWidthChanged;
        private object bkColor;
        private object fillColor;
        private object barFillColor;
        private object seriesLabel;

        /// <summary>
        /// Raised when a shown value changes (RSSI, note, check state, colours).
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region reported by the adapter or capture

        public int ID { get; set; }
        public string TestID { get; set; }
        public string SSID { get; set; }
        public string BSSID { get; set; }
        public string VendorOUI { get; set; }

        /// <summary>
        /// Signal in dBm, as text.
        /// </summary>
        public string RSSI
        {
            get { return rssi; }
            set { rssi = value; OnPropertyChanged(nameof(RSSI)); }
        }

        public string Noise { get; set; }

        /// <summary>
        /// Channel number, as text.
        /// </summary>
        public string Channel { get; set; }

        /// <summary>
        /// Band in GHz: 2.4, 5 or 6 (0 when unknown).
        /// </summary>
        public double ChannelBand { get; set; }

        public string Authentication { get; set; }
        public string Encryption { get; set; }
        public string NetworkType { get; set; }
        public string IBSS { get; set; }
        public string TimeStamp { get; set; }
        public ulong TimeStampAsLong { get; set; }
        public long TimeInMillis { get; set; }

        /// <summary>
        /// When the network was last seen, local time as "MM/dd/yyyy HH:mm:ss"; unless set, the
        /// text of TimeInMillis ("" when that is not set either).
        /// </summary>
        public string LastSeen
        {
            get
            {
                if (lastSeen != null || TimeInMillis <= 0)
                {
                    return lastSeen ?? "";
                }
                return DateTimeOffset.FromUnixTimeMilliseconds(TimeInMillis).LocalDateTime.ToString("MM/dd/yyyy HH:mm:ss");
            }
            set { lastSeen = value; }
        }
        public string CapabilityHex { get; set; }

        /// <summary>
        /// Beacon interval in ms.
        /// </summary>
        public double BeaconInterval { get; set; }

        /// <summary>
        /// The raw information elements as hex bytes separated by spaces.
        /// </summary>
        public string ieData { get; set; }

        public bool IsConnected
        {
            get { return isConnected; }
            set { isConnected = value; OnPropertyChanged(nameof(IsConnected)); }
        }

        public bool IsLoadedFromFile { get; set; }
        public string Speed { get; set; }
        public string Tag { get; set; }

        /// <summary>
        /// The raw information elements. Setting them fills the parsed fields and the graph span.
        /// </summary>
        public byte[] rawIEData
        {
            get { return rawIEDataValue; }
            set
            {
                rawIEDataValue = value;
                ReadProtectionFlags(value);
                WIFiScanner.WirelessInfo.PopulateDetailsFromIEData(this, value);
                WFSManager.sharedManager().SetupChannelFrequencies(this);
            }
        }

        #endregion

        #region parsed from the information elements

        /// <summary>
        /// Channel width in MHz, as text; OriginalChannelWidth follows it.
        /// </summary>
        public string ChannelWidth
        {
            get { return channelWidth; }
            set
            {
                channelWidth = value;
                int width;
                if (int.TryParse(value, out width))
                {
                    OriginalChannelWidth = width;
                }
            }
        }

        /// <summary>
        /// Secondary channel: "1" above, "-1" below, "0" none.
        /// </summary>
        public string ChannelOffset { get; set; }
        public int ChannelSegmentZero { get; set; }
        public int ChannelSegmentOne { get; set; }
        public int OriginalChannel { get; set; }
        public int OriginalChannelWidth { get; set; }
        public string Security { get; set; }
        public string AKM { get; set; }
        public string GCE { get; set; }
        public string PCE { get; set; }
        public string MFP { get; set; }
        public string APName { get; set; }
        public string DeviceName { get; set; }
        public string BasicRates { get; set; }
        public string MinDataRate { get; set; }
        public string MaxDataRate { get; set; }
        public int MCSIndex { get; set; }
        public string NumberOfStreams { get; set; }
        public string SGI20 { get; set; }
        public string SGI40 { get; set; }
        public string Radio { get; set; }
        public string WiFiGenerations { get; set; }
        public string WPS { get; set; }
        public string CountryCode { get; set; }
        public string ChannelUtilization { get; set; }
        public int ConnectedClients { get; set; }
        public string ProtectionMode { get; set; }
        public string R80211r { get; set; }

        /// <summary>
        /// Transmit power from the TPC Report; -1 when absent.
        /// </summary>
        public int TPC { get; set; } = -1;

        public bool isRNRDetected { get; set; }
        public bool IsSTBCEnabled { get; set; }
        public bool isACIWMMChangesSuggested { get; set; }
        public bool isWMMEnabled { get; set; }

        /// <summary>
        /// HT Capabilities bit 14 (Forty MHz Intolerant) is set.
        /// </summary>
        public bool is40MHzIntolerant { get; private set; }

        /// <summary>
        /// The ERP element's Use Protection bit is set.
        /// </summary>
        public bool isERPProtectionDetected { get; private set; }

        public List<string> Amendments { get; set; }
        public List<IEElement> IElements { get; set; } = new List<IEElement>();

        public string BSSIDNote
        {
            get { return bssidNote; }
            set { bssidNote = value; OnPropertyChanged(nameof(BSSIDNote)); }
        }

        #endregion

        #region graphs

        /// <summary>
        /// The four frequency points (MHz) of the channel graph shape.
        /// </summary>
        public List<int> AllGraphPoints { get; set; } = new List<int>();
        public List<int> AllChannelsList { get; set; }
        public string AllChannelsText { get; set; }

        /// <summary>
        /// First and last 20 MHz channel the network covers; -1 until computed.
        /// </summary>
        public int FirstChannel { get; set; } = -1;
        public int LastChannel { get; set; } = -1;
        public int StartFrequency { get; set; }
        public int EndFrequency { get; set; }

        /// <summary>
        /// Whether the network is shown on the graphs.
        /// </summary>
        public bool IsChecked
        {
            get { return isChecked; }
            set { isChecked = value; OnPropertyChanged(nameof(IsChecked)); }
        }

        /// <summary>
        /// The network's colour, from ColorCodesManager by BSSID and channel group.
        /// </summary>
        public SolidColorBrush BkColor
        {
            get
            {
                if (bkColor == null)
                {
                    string code = ColorCodesManager.getColorCodeManager().getColorCode(BSSID, Channel);
                    bkColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(code));
                }
                return (SolidColorBrush)bkColor;
            }
        }

        /// <summary>
        /// Fill of the network's row and graph shape when selected; transparent by default.
        /// </summary>
        public SolidColorBrush FillColor
        {
            get
            {
                if (fillColor == null)
                {
                    fillColor = Brushes.Transparent;
                }
                return (SolidColorBrush)fillColor;
            }
            set { fillColor = value; OnPropertyChanged(nameof(FillColor)); }
        }

        /// <summary>
        /// Colour of the row's selection bar; gray by default.
        /// </summary>
        public SolidColorBrush BarFillColor
        {
            get
            {
                if (barFillColor == null)
                {
                    barFillColor = Brushes.Gray;
                }
                return (SolidColorBrush)barFillColor;
            }
            set { barFillColor = value; OnPropertyChanged(nameof(BarFillColor)); }
        }

        /// <summary>
        /// The chart series drawn for the network (a channel-graph or RSSI-vs-time series).
        /// </summary>
        public object Series { get; set; }

        /// <summary>
        /// The SSID label drawn over the network's channel-graph shape.
        /// </summary>
        public LabelVisual SeriesLabel
        {
            get { return (LabelVisual)seriesLabel; }
            set { seriesLabel = value; }
        }

        /// <summary>
        /// True when the channel or width differs from what the last network object with this
        /// BSSID had, so the graphs redraw its shape. Decided on the first read.
        /// </summary>
        public bool IsChannelORWidthChanged
        {
            get
            {
                if (isChannelOrWidthChanged == null)
                {
                    string current = Channel + "/" + ChannelWidth;
                    string previous = null;
                    string key = BSSID ?? "";
                    LastChannelAndWidth.TryGetValue(key, out previous);
                    LastChannelAndWidth[key] = current;
                    isChannelOrWidthChanged = previous != null && previous != current;
                }
                return isChannelOrWidthChanged.Value;
            }
        }

        #endregion

        /// <summary>
        /// The vendor name followed by the BSSID, e.g. "Cisco Systems, Inc - 00:00:0c:12:34:56"
        /// (the filter tree marks a group by its last character); empty when the vendor is unknown.
        /// </summary>
        public string VendorAndBSSID
        {
            get
            {
                if (string.IsNullOrEmpty(VendorOUI))
                {
                    return "";
                }
                return VendorOUI + " - " + BSSID;
            }
        }

        /// <summary>
        /// The BSSID as one number (see WFSUtils.getBssidNubmer).
        /// </summary>
        public long getBssidNubmer()
        {
            return WFSUtils.getBssidNubmer(BSSID);
        }

        /// <summary>
        /// SSID, BSSID, channel and width in one line, for logs.
        /// </summary>
        public string ToShortString()
        {
            return SSID + " (" + BSSID + ") channel " + Channel + ", " + ChannelWidth + " MHz, " + ChannelBand + " GHz";
        }

        private void ReadProtectionFlags(byte[] ies)
        {
            is40MHzIntolerant = false;
            isERPProtectionDetected = false;
            if (ies == null)
            {
                return;
            }
            foreach (IeParser.InformationElement element in IeParser.BuildInformationElements(ies))
            {
                if (element.ItsNumber == 42 && element.ItsData.Length >= 1)
                {
                    isERPProtectionDetected = (element.ItsData[0] & 0x02) != 0;
                }
                else if (element.ItsNumber == 45 && element.ItsData.Length >= 2)
                {
                    is40MHzIntolerant = (element.ItsData[1] & 0x40) != 0;
                }
            }
        }
    }
}
