/*
 * What the user picked in the scan tab's filter tree: the filtered field and the node's value.
 */
namespace WiFiScanner.ScanTab.LeftView
{
    /// <summary>
    /// A filter chosen in the filter tree, e.g. FilterName "ChannelBand" with FilterValue "5ghz".
    /// </summary>
    public class TreeFilterCriteria
    {
        /// <summary>
        /// The filtered field (TreeData.Field): SSID, BSSID, ChannelBand, VendorOUI, ChannelWidth,
        /// Security, RSSI, Alerts or Filters.
        /// </summary>
        public string FilterName { get; set; }

        /// <summary>
        /// The node's filter value: a token such as "5ghz", "40mhz" or ">-46", an expression such as
        /// "!1&amp;!6&amp;!11&amp;2.4ghz", a plain SSID, vendor or security text, or the BSSIDs of a
        /// group joined by ",".
        /// </summary>
        public string FilterValue { get; set; }

        /// <summary>
        /// The criteria written in the free-text filter language the top view applies: plain texts
        /// (SSID, vendor, security) are quoted so commas and ampersands in them stay literal.
        /// </summary>
        public string ToFilterText()
        {
            string value = FilterValue ?? "";
            if ("SSID".Equals(FilterName) || "VendorOUI".Equals(FilterName) || "Security".Equals(FilterName))
            {
                return "\"" + value.Replace("\"", "") + "\"";
            }
            return value;
        }
    }
}
