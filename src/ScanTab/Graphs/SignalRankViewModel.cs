using System.Collections.Generic;
using log4net;

namespace WiFiScanner.ScanTab.Graphs
{
    /// <summary>
    /// Data context of the signal summary tab (SignalRankGraph). It keeps the networks of the
    /// current session, keyed by BSSID, from each scan's ADDED, UPDATED and REMOVED lists. The
    /// tab's charts bind nothing and its sliders pass only their name, so a slider change is
    /// logged with the number of networks held.
    /// </summary>
    public class SignalRankViewModel
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SignalRankViewModel));

        /// <summary>
        /// Networks seen in the session and not yet removed, keyed by BSSID.
        /// </summary>
        private readonly Dictionary<string, WirelessAPInfo> networks = new Dictionary<string, WirelessAPInfo>();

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
        }

        /// <summary>
        /// Called with "SignalSummary", "AdjacentChannel" or "CoChannelInterference" once the
        /// user's slider has rested for the view's 200 ms pause.
        /// </summary>
        public void SliderValueChanged(string sliderName)
        {
            logger.Debug("Signal summary slider changed: " + sliderName + " (" + networks.Count + " networks)");
        }

        /// <summary>
        /// Forgets every network, at the start of a new session.
        /// </summary>
        public void PerformCleanup()
        {
            networks.Clear();
        }
    }
}
