/*
 * Tests the vendor list update against a LoopbackFileServer. The server first serves a JSON list
 * and a second text list. The test points OUIUpdater's static URLs at them and starts an update,
 * then waits for the success or failure event. It checks oui.txt and polls the shared OUIManager
 * until the new vendors resolve. A missing list and an empty list must then raise the failure
 * event and leave the file unchanged.
 */
using System;
using FileServer;
using System.IO;
using System.Threading;
using WiFiScanner.Classes.OUI;
using WiFiScanner.Classes.Utils;
using Xunit;

namespace WiFiScanner.Tests.Shell
{
    /// <summary>
    /// The vendor (OUI) list update against a loopback server (one class: the URLs are static).
    /// </summary>
    public class OUIUpdateTests
    {
        [Fact]
        public void UpdateDownloadsBothListsAndTheNewVendorsAreFound()
        {
            // Disposing the server at the end of the block stops it after both phases.
            using (LoopbackFileServer server = new LoopbackFileServer())
            {
                // Keys as the JSON list writes them (colons, capitals); lookups use "f0e1d2".
                server.Put("/manuf.json", "{\"data\": {\"F0:E1:D2\": \"Loopback Vendor One\", \"00:00:0C\": \"Cisco Systems, Inc\"}}");
                server.Put("/second.txt", "# second list\nF0:E1:D3$Loopback Vendor Two/Labs\n");
                OUIUpdater.OUI_DB_URL = server.BaseUrl + "/manuf.json";
                OUIUpdater.MERAKI_OUI_URL = server.BaseUrl + "/second.txt";

                OUIManager manager = OUIManager.GetSharedOUIManager();
                // The vendor is unknown before the update, so a later match proves the update
                // added it.
                Assert.Equal("Unknown", manager.GetVendorName("F0:E1:D2:00:11:22"));

                string failure = null;
                using (ManualResetEventSlim done = new ManualResetEventSlim())
                {
                    OUIUpdater updater = new OUIUpdater();
                    updater.DidUpdatOUICacheEvent += () => done.Set();
                    // Both handlers set the same event, so the wait ends on either outcome. The
                    // failure reason is kept so it can be asserted null.
                    updater.DidFailedToUpdatOUICacheEvent += reason => { failure = reason; done.Set(); };
                    updater.StartUpdatingOUI();
                    Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "no update event");
                }
                Assert.Null(failure);

                string ouiFile = File.ReadAllText(Path.Combine(CommonApplicationData.Instance.ApplicationFolderPath, "oui.txt"));
                // Entries are stored lowercase without colons and tab-separated, whatever form
                // each list used.
                Assert.Contains("f0e1d2\tLoopback Vendor One", ouiFile);
                Assert.Contains("f0e1d3\tLoopback Vendor Two", ouiFile);

                string vendor = null;
                // The manager picks up the new file in the background, so this polls up to 50 ×
                // 100 ms = 5 s. The lowercase query also shows that lookups ignore case.
                for (int i = 0; i < 50 && vendor != "Loopback Vendor One"; i++)
                {
                    Thread.Sleep(100);
                    vendor = manager.GetVendorName("f0:e1:d2:00:11:22");
                }
                Assert.Equal("Loopback Vendor One", vendor);
                // The lookup returns the name without the "/Labs" part that the second list
                // appends.
                Assert.Equal("Loopback Vendor Two", manager.GetVendorName("F0:E1:D3:AA:BB:CC"));

                // A list that can't be downloaded, or one with no entries, raises the failure
                // event, not the success one, and the vendor file keeps its entries.
                server.Put("/empty.json", "{\"data\": {}}");
                // "/missing.json" is never Put on the server, so that download fails.
                // "/empty.json" downloads but holds no entries.
                foreach (string list in new[] { "/missing.json", "/empty.json" })
                {
                    // Only the first URL changes, and the second list still points at second.txt.
                    OUIUpdater.OUI_DB_URL = server.BaseUrl + list;
                    bool succeeded = false;
                    failure = null;
                    using (ManualResetEventSlim done = new ManualResetEventSlim())
                    {
                        OUIUpdater updater = new OUIUpdater();
                        updater.DidUpdatOUICacheEvent += () => { succeeded = true; done.Set(); };
                        updater.DidFailedToUpdatOUICacheEvent += reason => { failure = reason; done.Set(); };
                        updater.StartUpdatingOUI();
                        Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "no failure event");
                    }
                    Assert.False(succeeded);
                    Assert.False(string.IsNullOrEmpty(failure));
                    // The first phase's entry is still there, so a failed update leaves the
                    // earlier file in place.
                    Assert.Contains("f0e1d2\tLoopback Vendor One", File.ReadAllText(Path.Combine(CommonApplicationData.Instance.ApplicationFolderPath, "oui.txt")));
                }
            }
        }
    }
}
