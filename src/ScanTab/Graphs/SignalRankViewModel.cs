using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LiveCharts;
using LiveChartsCore;
using log4net;
using WiFiScanner.Classes.Base;

namespace WiFiScanner.ScanTab.Graphs
{
    /// <summary>
    /// Data context of the signal summary tab (SignalRankGraph). It keeps the networks of the
    /// current session, keyed by BSSID, from each scan's ADDED, UPDATED and REMOVED lists, and
    /// computes the tab's three charts from them and the network selected in the grid
    /// (MainWindowViewModel.SelectedNetwork): the networks ranked by signal, the networks on
    /// channels adjacent to the selected one's (overlapping it, on another channel) and the
    /// networks on its channel. Each chart's slider is its signal floor in dBm and its radio pair
    /// its filter.
    /// </summary>
    public class SignalRankViewModel : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SignalRankViewModel));

        /// <summary>
        /// Networks seen in the session and not yet removed, keyed by BSSID.
        /// </summary>
        private readonly Dictionary<string, WirelessAPInfo> networks = new Dictionary<string, WirelessAPInfo>();

        private double signalSummaryFloor = -100;
        private double adjacentChannelFloor = -100;
        private double coChannelFloor = -100;
        private bool signalSummarySameFrequency;
        private bool adjacentChannelSameSSID;
        private bool coChannelSameWidth;
        private IEnumerable<ISeries> adjacentChannelSeries = new ISeries[0];
        private IEnumerable<ISeries> coChannelSeries = new ISeries[0];

        public SignalRankViewModel()
        {
            MainWindowViewModel.Instance.SelectedNetworkChangedEvent += network => Refresh();
        }

        /// <summary>Signal floor (dBm) of the signal summary chart.</summary>
        public double SignalSummaryFloor
        {
            get => signalSummaryFloor;
            set => Set(ref signalSummaryFloor, value);
        }

        /// <summary>Signal floor (dBm) of the adjacent channel chart.</summary>
        public double AdjacentChannelFloor
        {
            get => adjacentChannelFloor;
            set => Set(ref adjacentChannelFloor, value);
        }

        /// <summary>Signal floor (dBm) of the co-channel chart.</summary>
        public double CoChannelFloor
        {
            get => coChannelFloor;
            set => Set(ref coChannelFloor, value);
        }

        /// <summary>The signal summary shows only the selected network's band.</summary>
        public bool SignalSummarySameFrequency
        {
            get => signalSummarySameFrequency;
            set { if (Set(ref signalSummarySameFrequency, value)) Refresh(); }
        }

        /// <summary>The adjacent channel chart shows only the selected network's SSID.</summary>
        public bool AdjacentChannelSameSSID
        {
            get => adjacentChannelSameSSID;
            set { if (Set(ref adjacentChannelSameSSID, value)) Refresh(); }
        }

        /// <summary>The co-channel chart shows only the selected network's channel width.</summary>
        public bool CoChannelSameWidth
        {
            get => coChannelSameWidth;
            set { if (Set(ref coChannelSameWidth, value)) Refresh(); }
        }

        /// <summary>One column per network above the floor, strongest first.</summary>
        public SeriesCollection SignalSummarySeries { get; } = new SeriesCollection();

        /// <summary>One column per network on a channel adjacent to the selected network's.</summary>
        public IEnumerable<ISeries> AdjacentChannelSeries
        {
            get => adjacentChannelSeries;
            private set => Set(ref adjacentChannelSeries, value);
        }

        /// <summary>One column per other network on the selected network's channel.</summary>
        public IEnumerable<ISeries> CoChannelSeries
        {
            get => coChannelSeries;
            private set => Set(ref coChannelSeries, value);
        }

        /// <summary>
        /// Applies one scan's diff. Missing keys and null lists count as empty. Added and updated
        /// networks replace the stored entry for their BSSID; removed ones are dropped.
        /// </summary>
        public void updateOnScanningDone(Dictionary<string, List<WirelessAPInfo>> aps)
        {
            if (aps == null)
            {
                return;
            }
            foreach (string key in new[] { "ADDED", "UPDATED" })
            {
                List<WirelessAPInfo> list;
                if (aps.TryGetValue(key, out list) && list != null)
                {
                    foreach (WirelessAPInfo info in list)
                    {
                        networks[info.BSSID] = info;
                    }
                }
            }
            List<WirelessAPInfo> removed;
            if (aps.TryGetValue("REMOVED", out removed) && removed != null)
            {
                foreach (WirelessAPInfo info in removed)
                {
                    networks.Remove(info.BSSID);
                }
            }
            logger.Debug("Signal summary holds " + networks.Count + " networks.");
            Refresh();
        }

        /// <summary>
        /// Called with "SignalSummary", "AdjacentChannel" or "CoChannelInterference" once the
        /// user's slider has rested for the view's 200 ms pause: the charts take the new floor.
        /// </summary>
        public void SliderValueChanged(string sliderName)
        {
            logger.Debug("Signal summary slider changed: " + sliderName + " (" + networks.Count + " networks)");
            Refresh();
        }

        /// <summary>
        /// Forgets every network, at the start of a new session.
        /// </summary>
        public void PerformCleanup()
        {
            networks.Clear();
            Refresh();
        }

        /// <summary>
        /// Computes the three charts from the networks held and the selected network.
        /// </summary>
        private void Refresh()
        {
            WirelessAPInfo selected = MainWindowViewModel.Instance.SelectedNetwork;
            SignalSummarySeries.Clear();
            foreach (WirelessAPInfo ap in Ranked(signalSummaryFloor).Where(ap => !signalSummarySameFrequency || selected == null || ap.ChannelBand == selected.ChannelBand))
            {
                SignalSummarySeries.Add(new LiveCharts.Wpf.ColumnSeries { Title = Label(ap), Values = new ChartValues<double> { Signal(ap) } });
            }
            if (selected == null)
            {
                AdjacentChannelSeries = new ISeries[0];
                CoChannelSeries = new ISeries[0];
                return;
            }
            AdjacentChannelSeries = Columns(Ranked(adjacentChannelFloor).Where(ap => ap.BSSID != selected.BSSID && ap.ChannelBand == selected.ChannelBand
                && ap.Channel != selected.Channel && ap.StartFrequency < selected.EndFrequency && selected.StartFrequency < ap.EndFrequency
                && (!adjacentChannelSameSSID || ap.SSID == selected.SSID)));
            CoChannelSeries = Columns(Ranked(coChannelFloor).Where(ap => ap.BSSID != selected.BSSID && ap.ChannelBand == selected.ChannelBand
                && ap.Channel == selected.Channel && (!coChannelSameWidth || ap.ChannelWidth == selected.ChannelWidth)));
        }

        /// <summary>The networks at or above the floor, strongest first.</summary>
        private IEnumerable<WirelessAPInfo> Ranked(double floor)
        {
            return networks.Values.Where(ap => Signal(ap) >= floor).OrderByDescending(Signal);
        }

        private static ISeries[] Columns(IEnumerable<WirelessAPInfo> aps)
        {
            return aps.Select(ap => (ISeries)new LiveChartsCore.SkiaSharpView.ColumnSeries<double> { Name = Label(ap), Values = new[] { Signal(ap) } }).ToArray();
        }

        private static string Label(WirelessAPInfo ap)
        {
            return ap.SSID + " (" + ap.BSSID + ")";
        }

        /// <summary>The signal in dBm; -100 when the text is no number.</summary>
        private static double Signal(WirelessAPInfo ap)
        {
            double rssi;
            return double.TryParse(ap.RSSI, NumberStyles.Float, CultureInfo.InvariantCulture, out rssi) ? rssi : -100;
        }
    }
}
