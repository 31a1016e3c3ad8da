/*
 * Builds small radiotap pcap files byte by byte, feeds them through PcapImporter and checks the
 * networks it reports. Import subscribes to the importer's found and finished events, starts it
 * and blocks until the finish count arrives, so each test reads a complete result. Beacon and
 * WriteRecord lay out the frame and record bytes in the order the parser reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using WiFiScanner.pcap;
using Xunit;

namespace WiFiScanner.Tests.Data
{
    public class PcapImportTests
    {
        [Fact]
        public void CaptureWithThreeBeaconsGivesThreeNetworks()
        {
            string path = Path.Combine(TestEnvironment.NewTempFolder(), "air.pcap");
            using (var file = new BinaryWriter(File.Create(path)))
            {
                // Classic pcap header, link type 127 (radiotap).
                file.Write(0xA1B2C3D4u); file.Write((ushort)2); file.Write((ushort)4);
                // After the magic comes version 2.4, then time zone 0, accuracy 0 and a 65535-byte
                // snap length, ahead of the link type.
                file.Write(0); file.Write(0u); file.Write(65535u); file.Write(127u);
                // 2437 MHz maps to channel 6 on 2.4 GHz and 5180 MHz to channel 36; the third
                // beacon uses the layout with a timestamp and a second signal value.
                WriteRecord(file, 1700000000, Beacon("Home", new byte[] { 0x00, 0x14, 0x6c, 0x11, 0x22, 0x33 }, 2437, -52));
                WriteRecord(file, 1700000005, Beacon("Office", new byte[] { 0x00, 0x00, 0x0c, 0x44, 0x55, 0x66 }, 5180, -70));
                WriteRecord(file, 1700000009, Beacon("Lab", new byte[] { 0x00, 0x14, 0x6c, 0x77, 0x88, 0x99 }, 2437, -48, true));
            }

            List<WirelessAPInfo> found = Import(path, out int total);

            Assert.Equal(3, total);
            WirelessAPInfo home = found.Single(ap => ap.SSID == "Home");
            Assert.Equal("00:14:6C:11:22:33", home.BSSID);
            Assert.Equal("6", home.Channel);
            Assert.Equal(2.4, home.ChannelBand);
            Assert.Equal("-52", home.RSSI);
            // The two capability bytes 0x31, 0x04 come back as hex in the order they sit in the
            // frame.
            Assert.Equal("3104", home.CapabilityHex);
            // Record seconds times 1000: 1700000000 s gives 1700000000000 ms.
            Assert.Equal(1700000000000L, home.TimeInMillis);
            WirelessAPInfo office = found.Single(ap => ap.SSID == "Office");
            Assert.Equal("00:00:0C:44:55:66", office.BSSID);
            Assert.Equal("36", office.Channel);
            Assert.Equal("-70", office.RSSI);
            // Timestamp and two present words: the fields start after 4 bytes of padding.
            WirelessAPInfo lab = found.Single(ap => ap.SSID == "Lab");
            Assert.Equal("6", lab.Channel);
            // The Lab beacon has -48 in the first signal field and -44 in the antenna 0 field; the
            // importer reports the antenna value.
            Assert.Equal("-44", lab.RSSI);

            // The scan results give each network its vendor from the OUI list.
            new WiFiScanner.ScanTab.ScanGridView.ScanResultsViewModel().UpdateScanResults(found);
            // VendorOUI is only checked after UpdateScanResults, which fills it from the OUI list
            // using the BSSID prefix 00:14:6C.
            Assert.Equal("Netgear", home.VendorOUI);
        }

        [Fact]
        public void FileThatIsNoCaptureEndsTheImportWithNoNetworks()
        {
            string path = Path.Combine(TestEnvironment.NewTempFolder(), "notes.pcap");
            File.WriteAllText(path, "this is not a capture file");

            List<WirelessAPInfo> found = Import(path, out int total);

            // Input that is not a capture still raises the finished event, with a count of 0, so
            // Import does not time out.
            Assert.Equal(0, total);
            Assert.Empty(found);
        }

        /// <summary>
        /// Runs one import to its end. Batches of networks may arrive on another thread, so the
        /// list is locked both when added to and when copied. TrySetResult ignores a second finish,
        /// and the test fails if no finish arrives within 20 seconds.
        /// </summary>
        private static List<WirelessAPInfo> Import(string path, out int total)
        {
            var found = new List<WirelessAPInfo>();
            var finished = new TaskCompletionSource<int>();
            PcapImporter importer = new PcapImporter(path);
            importer.FoundNetworksFromPCAPEvent += aps => { lock (found) { found.AddRange(aps); } };
            importer.FinishedLoadingNetworksFromPCAPEvent += count => finished.TrySetResult(count);
            importer.StartPcapImport();
            Assert.True(finished.Task.Wait(TimeSpan.FromSeconds(20)), "the import never finished");
            total = finished.Task.Result;
            lock (found)
            {
                return found.ToList();
            }
        }

        /// <summary>
        /// Record header: seconds, microseconds 0, then captured and original length, both the full
        /// frame size.
        /// </summary>
        private static void WriteRecord(BinaryWriter file, uint seconds, byte[] data)
        {
            file.Write(seconds); file.Write(0u); file.Write((uint)data.Length); file.Write((uint)data.Length);
            file.Write(data);
        }

        /// <summary>
        /// Radiotap (flags, rate, channel, dBm signal) + beacon with SSID, rates, DS parameter and extension IEs + FCS.
        /// With timestamp, as Linux writes it: timestamp first, RX flags, and a second present
        /// word for antenna 0 whose signal is 4 dB better.
        /// </summary>
        private static byte[] Beacon(string ssid, byte[] bssid, ushort frequency, sbyte signal, bool timestamp = false)
        {
            var frame = new MemoryStream();
            var w = new BinaryWriter(frame);
            // Without a timestamp the radiotap part is 15 bytes: 8 for the header and present
            // word, then flags, rate, frequency, channel flags and signal. With one, the header
            // and two present words take 12 bytes. Four zero bytes put the timestamp at offset 16,
            // and a pad byte after the signal puts the RX flags on an even offset, for 36 in all.
            if (timestamp)
            {
                w.Write((byte)0); w.Write((byte)0); w.Write((ushort)36); w.Write(0xA000402Fu); w.Write(0x00000820u);
                w.Write(0u); w.Write(123456789UL);
                w.Write((byte)0x10); w.Write((byte)0x02); w.Write(frequency); w.Write((ushort)0x00A0); w.Write(signal);
                w.Write((byte)0); w.Write((ushort)0); w.Write((sbyte)(signal + 4)); w.Write((byte)0);
            }
            else
            {
                w.Write((byte)0); w.Write((byte)0); w.Write((ushort)15); w.Write(0x0000002Eu);
                w.Write((byte)0x10); w.Write((byte)0x02); w.Write(frequency); w.Write((ushort)0x00A0); w.Write(signal);
            }
            // Beacon frame control, zero duration, then the broadcast destination address.
            w.Write(new byte[] { 0x80, 0x00, 0x00, 0x00, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff });
            // The BSSID is written twice, as source and as BSSID address, followed by sequence
            // control 0.
            w.Write(bssid); w.Write(bssid); w.Write((ushort)0);
            // TSF timestamp, beacon interval 100 and the capability bytes; then the SSID element:
            // id 0, length, name.
            w.Write(93784000000UL); w.Write((ushort)100); w.Write(new byte[] { 0x31, 0x04 });
            byte[] name = Encoding.ASCII.GetBytes(ssid);
            w.Write((byte)0); w.Write((byte)name.Length); w.Write(name);
            w.Write(new byte[] { 0x01, 0x04, 0x82, 0x84, 0x8b, 0x96 });
            // DS parameter element: channel 6 for 2437 MHz, otherwise 36, so it matches the
            // radiotap frequency.
            w.Write(new byte[] { 0x03, 0x01, (byte)(frequency == 2437 ? 6 : 36) });
            // An extension element: IeParser returns its result only when one is present.
            w.Write(new byte[] { 0xFF, 0x01, 0xC8 });
            // Four trailing bytes are the FCS that the radiotap flags announce.
            w.Write(0x12345678u);
            return frame.ToArray();
        }
    }
}
