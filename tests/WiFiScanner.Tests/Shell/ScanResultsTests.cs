/*
 * Tests for the scan tab's results model and filter tree. Each scan report goes to
 * ScanResultsViewModel.UpdateScanResults. The model merges reports by BSSID and returns ADDED,
 * REMOVED, UPDATED and CONNECTED lists. It drops networks only by the age-out setting. The
 * free-text filter is checked on the shown ScanResults and must keep holding for later reports.
 * TreeFilterViewModel takes the same change lists and keeps per-node counts.
 */
using System.Collections.Generic;
using System.Linq;
using WiFiScanner.ScanTab.LeftView;
using WiFiScanner.ScanTab.ScanGridView;
using Xunit;

namespace WiFiScanner.Tests.Shell
{
    /// <summary>
    /// The scan tab's results: the diff between scans, the free-text filter and the filter tree
    /// (one class: ScanResultsViewModel is shared).
    /// </summary>
    public class ScanResultsTests
    {
        /// <summary>
        /// Every network is stamped with the current time, so it is fresh unless the test moves
        /// TimeInMillis back. Security and vendor are the same for all of them.
        /// </summary>
        private static WirelessAPInfo Network(string ssid, string bssid, double band, string channel, string width, string rssi, bool connected = false)
        {
            return new WirelessAPInfo
            {
                SSID = ssid, BSSID = bssid, ChannelBand = band, Channel = channel, ChannelWidth = width,
                RSSI = rssi, Security = "WPA2-Personal", VendorOUI = "Vendor", IsConnected = connected,
                TimeInMillis = WFSUtils.CurrentTimeMillis()
            };
        }

        private static List<string> Shown(ScanResultsViewModel model)
        {
            // Sorting by SSID makes the checks independent of the order the model keeps.
            return model.ScanResults.Select(ap => ap.SSID).OrderBy(s => s).ToList();
        }

        [Fact]
        public void ReportsMergeByBSSIDAndNetworksLeaveOnlyByAgeOut()
        {
            Properties.Settings settings = Properties.Settings.Default;
            // Settings.Default is shared, so the age-out index is saved here and restored in
            // finally.
            int savedAgeOut = settings.NetworkAgeoutIntervalSelectedIndex;
            try
            {
                // A new model, not the shared Instance, so this test starts with no earlier
                // results.
                ScanResultsViewModel model = new ScanResultsViewModel();
                WirelessAPInfo office = Network("Office", "00:11:22:33:44:02", 5, "36", "80", "-70");
                // Office is made six minutes old, which is older than the 5-minute age-out set
                // later.
                office.TimeInMillis -= 6 * 60000;
                settings.NetworkAgeoutIntervalSelectedIndex = 9; // Never
                model.UpdateScanResults(new List<WirelessAPInfo> { Network("Home", "00:11:22:33:44:01", 2.4, "6", "20", "-50", true), office });

                // The next report (another channel of an SSH board, the next pcap batch) holds part of them.
                WirelessAPInfo homeAgain = Network("Home", "00:11:22:33:44:01", 2.4, "6", "20", "-48", true);
                WirelessAPInfo cafe = Network("Cafe", "00:11:22:33:44:03", 2.4, "3", "40", "-80");
                Dictionary<string, List<WirelessAPInfo>> changes = model.UpdateScanResults(new List<WirelessAPInfo> { homeAgain, cafe });

                Assert.Equal(new[] { cafe }, changes["ADDED"]);
                // Office is missing from this report but is not removed, because age-out is Never.
                Assert.Empty(changes["REMOVED"]);
                // Home comes back with the same BSSID, so it counts as an update, not an addition.
                // It also appears in CONNECTED because it is flagged connected.
                Assert.Equal(new[] { homeAgain }, changes["UPDATED"]);
                Assert.Equal(new[] { homeAgain }, changes["CONNECTED"]);
                Assert.Equal(new[] { "Cafe", "Home", "Office" }, Shown(model));

                // Age-out 5 minutes: Office, last seen 6 minutes ago, leaves; Cafe stays.
                settings.NetworkAgeoutIntervalSelectedIndex = 0;
                changes = model.UpdateScanResults(new List<WirelessAPInfo> { homeAgain });

                // Cafe came in the previous report and is still fresh, so only Office exceeds 5
                // minutes.
                Assert.Equal(new[] { "Office" }, changes["REMOVED"].Select(ap => ap.SSID));
                Assert.Equal(new[] { "Cafe", "Home" }, Shown(model));
                // The export list drops Office too, keeping the two shown networks.
                Assert.Equal(2, model.AllResultsForExport.Count);
            }
            finally
            {
                settings.NetworkAgeoutIntervalSelectedIndex = savedAgeOut;
            }
        }

        [Fact]
        public void FreeFormTextFilterRules()
        {
            ScanResultsViewModel model = ScanResultsViewModel.Instance;
            // The shared Instance may hold results or a filter from another test, so both are
            // cleared first.
            model.PerformCleanup();
            model.ApplyFreeFormTextFilter("");
            model.UpdateScanResults(new List<WirelessAPInfo>
            {
                Network("Home", "00:11:22:33:44:01", 2.4, "6", "20", "-50"),
                Network("Cafe, Bar", "00:11:22:33:44:02", 2.4, "3", "40", "-80"),
                Network("Office", "00:11:22:33:44:03", 5, "36", "80", "-70"),
                Network("[Hidden]", "00:11:22:33:44:04", 5, "149", "160", "-60"),
            });

            model.ApplyFreeFormTextFilter("5ghz");
            // "5ghz" matches the band, leaving the two 5 GHz networks.
            Assert.Equal(new[] { "[Hidden]", "Office" }, Shown(model));
            // The tree's "2.4GHz Overlapping Channels" preset.
            model.ApplyFreeFormTextFilter("!1&!6&!11&2.4ghz");
            // "!" excludes a channel and "&" requires every term. Cafe on channel 3 is the only
            // 2.4 GHz network not on 1, 6 or 11.
            Assert.Equal(new[] { "Cafe, Bar" }, Shown(model));
            model.ApplyFreeFormTextFilter("160mhz,80mhz&5ghz");
            Assert.Equal(new[] { "[Hidden]", "Office" }, Shown(model));
            model.ApplyFreeFormTextFilter(">-66");
            // ">-66" keeps RSSI above −66 dBm, which means Home at −50 and [Hidden] at −60.
            Assert.Equal(new[] { "[Hidden]", "Home" }, Shown(model));
            model.ApplyFreeFormTextFilter("[hidden]");
            // The brackets match as literal text, and the match ignores case.
            Assert.Equal(new[] { "[Hidden]" }, Shown(model));
            // A tree SSID node is applied as quoted text, so its comma stays literal.
            model.ApplyFreeFormTextFilter(new TreeFilterCriteria { FilterName = "SSID", FilterValue = "Cafe, Bar" }.ToFilterText());
            Assert.Equal(new[] { "Cafe, Bar" }, Shown(model));

            // The filter also holds for networks of later scans.
            model.ApplyFreeFormTextFilter("office");
            model.UpdateScanResults(new List<WirelessAPInfo>
            {
                Network("Office", "00:11:22:33:44:03", 5, "36", "80", "-71"),
                Network("Office 2", "00:11:22:33:44:05", 5, "40", "80", "-75"),
                Network("Home", "00:11:22:33:44:01", 2.4, "6", "20", "-50"),
            });
            // Home is in this report but does not match "office", so it stays hidden.
            Assert.Equal(new[] { "Office", "Office 2" }, Shown(model));
            model.ApplyFreeFormTextFilter("");
            // Five results: the four from the first report plus Office 2. Office and Home merged
            // by BSSID rather than being added again.
            Assert.Equal(5, model.ScanResults.Count);
        }

        [Fact]
        public void FilterTreeCountsGoUpAndDownWithScans()
        {
            TreeFilterViewModel tree = new TreeFilterViewModel();
            WirelessAPInfo a = Network("Home", "00:11:22:33:44:01", 5, "36", "80", "-50");
            WirelessAPInfo b = Network("Office", "00:11:22:33:55:02", 5, "40", "80", "-60");
            tree.UpdateFilterTree(new Dictionary<string, List<WirelessAPInfo>>
            {
                { "ADDED", new List<WirelessAPInfo> { a, b } }, { "REMOVED", new List<WirelessAPInfo>() }
            });
            // FirstOrDefault returns null when a group has no node of that name. First throws if
            // the group title itself is missing.
            Node Find(string title, string name) => tree.FilterData.First(t => t.Title == title).Values.FirstOrDefault(n => n.NodeName == name);
            Assert.Equal(2, Find("Band", "5 GHz").Count);
            // NodeObject holds the filter text the node applies, the same "5ghz" token the
            // free-text filter uses.
            Assert.Equal("5ghz", Find("Band", "5 GHz").NodeObject);
            Assert.Equal(2, Find("Channel Width", "80 MHz").Count);

            tree.UpdateFilterTree(new Dictionary<string, List<WirelessAPInfo>>
            {
                { "ADDED", new List<WirelessAPInfo>() }, { "REMOVED", new List<WirelessAPInfo> { b } }
            });
            Assert.Equal(1, Find("Band", "5 GHz").Count);
            Assert.Equal(1, Find("Channel Width", "80 MHz").Count);
            // Once Office's count would reach zero, its SSID node is gone rather than kept at 0.
            Assert.Null(Find("SSID", "Office"));
        }
    }
}
