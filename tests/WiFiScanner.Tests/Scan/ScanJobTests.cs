using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WiFiScanner.Classes;
using Xunit;

namespace WiFiScanner.Tests.Scan
{
    public class ScanJobTests
    {
        [Fact]
        public async Task PeriodicScanReportsTheAdaptersNetworks()
        {
            ScanTestData.UseAdapterFile(TestEnvironment.NewTempFolder());
            ScanTestData.PrepareScanHosts();

            // The device as GetAllScanDevices builds it from the adapter list.
            WlanClient client = new WlanClient();
            // Single throws unless exactly one interface is listed, and the adapter file holds
            // one.
            WlanClient.WlanInterface wlanInterface = client.Interfaces.Single();
            ScanDevice device = new ScanDevice("System WiFi Interface") { DeviceControlPanelName = wlanInterface.InterfaceName };
            // The device keeps only the interface name, so the client handle can be closed before
            // scanning.
            client.closeHandle();

            TaskCompletionSource<LinkedList<WirelessAPInfo>> result = new TaskCompletionSource<LinkedList<WirelessAPInfo>>();
            // TrySetResult ignores later scan reports, so only the first one is checked.
            WFSManager.ScanDidFinished handler = aps => result.TrySetResult(aps);
            WFSManager manager = WFSManager.sharedManager();
            manager.ScanDidFinishedEvent += handler;
            try
            {
                manager.startScanWithInterval(60000, device);
                // If the 30-second delay finishes first, WhenAny returns the delay task and
                // Assert.Same fails.
                Assert.Same(result.Task, await Task.WhenAny(result.Task, Task.Delay(TimeSpan.FromSeconds(30))));
            }
            finally
            {
                // WFSManager is a shared instance, so the scan is stopped and the handler removed
                // even on failure. Otherwise later tests would still receive this handler.
                manager.StopScan();
                manager.ScanDidFinishedEvent -= handler;
            }

            List<WirelessAPInfo> aps = (await result.Task).ToList();
            Assert.Equal(2, aps.Count);

            WirelessAPInfo home = aps.Single(ap => ap.SSID == "HomeNet");
            Assert.Equal("00:14:6c:11:22:33", home.BSSID);
            Assert.Equal("Netgear", home.VendorOUI);
            Assert.Equal("-52", home.RSSI);
            Assert.True(home.IsConnected);
            Assert.Equal("6", home.Channel);
            Assert.Equal(2.4, home.ChannelBand);
            Assert.Equal("20", home.ChannelWidth);
            Assert.Equal("WPA2", home.Security);
            Assert.Equal("RSNA", home.Authentication);
            Assert.Equal("CCMP", home.Encryption);
            Assert.Equal("Yes", home.WPS);
            Assert.Equal("US", home.CountryCode);
            // HomeNet's adapter-file frequency is 2437 MHz, and the expected points lie 10 or 11
            // MHz on either side of it.
            Assert.Equal(new[] { 2426, 2427, 2446, 2447 }, home.AllGraphPoints);

            WirelessAPInfo office = aps.Single(ap => ap.SSID == "Office");
            Assert.Equal("00:00:0c:44:55:66", office.BSSID);
            // This name is only found if PrepareScanHosts has loaded the vendor table.
            Assert.Equal("Cisco Systems, Inc", office.VendorOUI);
            Assert.False(office.IsConnected);
            Assert.Equal("36", office.Channel);
            Assert.Equal(5, office.ChannelBand);
            Assert.Equal("80", office.ChannelWidth);
            Assert.Equal("AES (CCM) / SAE/WPA3", office.Security);
            Assert.Equal("Required", office.MFP);
            Assert.Equal("a/n/ac/ax", office.Radio);
        }

        [Fact]
        public void ConnectedSignalIsReadFromNetsh()
        {
            ScanTestData.UseAdapterFile(TestEnvironment.NewTempFolder());
            string standIns = AppDomain.CurrentDomain.BaseDirectory;
            string path = Environment.GetEnvironmentVariable("PATH");
            // Checking the prefix keeps repeated runs in the same process from prepending the
            // folder again.
            if (!path.StartsWith(standIns))
            {
                Environment.SetEnvironmentVariable("PATH", standIns + System.IO.Path.PathSeparator + path);
            }

            // -52 dBm is shown by Windows as 96 %.
            Assert.Equal(96, WiFiScanner.Classes.wlan.ConnectedWiFiNetworkTracker.Instance.getConnectedNetworkSignal());
        }
    }
}
