/*
 * What the information-element parser learned about one network: the parsed element tree and the
 * fields WirelessInfo copies onto the network (channel and width, streams, security, radio
 * features). Created empty for every parse by IeParser.Parse.
 */
using System.Collections.Generic;

namespace WiFiScanner.Classes.wlan
{
    /// <summary>
    /// Settings gathered from one network's information elements.
    /// </summary>
    public class TypeNSettings
    {
        /// <summary>
        /// 802.11 amendment letters seen (d, e, h, i, k, r, s, v); repeats are removed later.
        /// </summary>
        public List<string> Amendments { get; set; } = new List<string>();

        /// <summary>
        /// Radio modes (a, b, g, n, ac, ax, be) WirelessInfo adds in order.
        /// </summary>
        public List<string> modes { get; set; } = new List<string>();

        /// <summary>
        /// The element tree; Parse replaces it with one "Tagged Parameters" root.
        /// </summary>
        public List<IEElement> ParsedElements { get; set; } = new List<IEElement>();

        /// <summary>
        /// VHT Operation channel width (0 = 20/40, 1 = 80/160, 2 = 160, 3 = 80+80); -1 when no
        /// VHT Operation element was seen.
        /// </summary>
        public int VHTWidthIndex { get; set; } = -1;

        /// <summary>
        /// Transmit power from the TPC Report element; -1 when absent.
        /// </summary>
        public int TPC { get; set; } = -1;

        /// <summary>
        /// Primary channel from the DS Parameter Set, HT Operation or 6 GHz operation info.
        /// </summary>
        public uint PrimaryChannel { get; set; }

        /// <summary>
        /// Channel centre frequency segment 0 (channel number).
        /// </summary>
        public int ChannelCenterSegment0 { get; set; }

        /// <summary>
        /// Channel centre frequency segment 1 (channel number).
        /// </summary>
        public int ChannelCenterSegment1 { get; set; }

        /// <summary>
        /// Width in MHz given directly by the 6 GHz / EHT operation information.
        /// </summary>
        public int ChannelWidth { get; set; }

        /// <summary>
        /// Number of spatial streams.
        /// </summary>
        public int Streams { get; set; }

        /// <summary>
        /// HT Operation secondary channel offset: 0 none, 1 above, 3 below.
        /// </summary>
        public int SecondaryChannelOffset { get; set; }

        public string ChannelUtilization { get; set; }
        public string ConnectedClients { get; set; }
        public string CountryCode { get; set; }
        public string DeviceName { get; set; }

        /// <summary>
        /// First AKM suite name of the RSN (or WPA) element, e.g. "PSK".
        /// </summary>
        public string FirstAKM { get; set; }

        /// <summary>
        /// First pairwise cipher name of the RSN (or WPA) element, e.g. "AES (CCM)".
        /// </summary>
        public string FirstPCE { get; set; }

        public string GCE { get; set; }

        /// <summary>
        /// All pairwise cipher names, comma separated.
        /// </summary>
        public string PCE { get; set; }

        /// <summary>
        /// Management frame protection: "Required", "Capable" or "Disabled".
        /// </summary>
        public string MFP { get; set; }

        public string minRate { get; set; }
        public string MobilityDomain { get; set; }

        /// <summary>
        /// HT Operation protection mode text.
        /// </summary>
        public string ProtectionMode { get; set; }

        public string SSID { get; set; }
        public string SupportedRates { get; set; }
        public string WPS { get; set; }

        public bool is6GHzPresent { get; set; }
        public bool isACIWMMChangesSuggested { get; set; }
        public bool isEHTOpPresent { get; set; }
        public bool isHEOpPresent { get; set; }
        public bool isHTOpPresent { get; set; }
        public bool isRNRDetected { get; set; }
        public bool isSAEAKMPresent { get; set; }
        public bool isSTBCDetected { get; set; }
        public bool isWMMEnabled { get; set; }
        public bool ShortGi20MHz { get; set; }
        public bool ShortGi40MHz { get; set; }
    }
}
