/*
 * Tests that turn beacon information element bytes into parsed settings and channel data. The hex
 * inputs come from ScanTestData or are written inline. ScanTestData.Bytes turns each hex string
 * into bytes. Those bytes go to IeParser, to IEExtensionTagParsing, or to
 * WirelessAPInfo.rawIEData. The tests then check the parsed TypeNSettings fields, the element
 * tree, or the AP's display strings. The frequency test calls the WirelessInfo conversions
 * directly with kHz and MHz inputs.
 */
using System.Collections.Generic;
using System.Linq;
using ManagedWifi;
using WiFiScanner.Classes.wlan;
using Xunit;

namespace WiFiScanner.Tests.Scan
{
    public class IEParsingTests
    {
        /// <summary>
        /// Searches depth-first: an element is checked before its children, and the first match in
        /// list order wins. It returns null when no element in the tree has the name, so an Assert
        /// on the result's ChildElements throws rather than failing cleanly.
        /// </summary>
        private static IEElement Find(IEnumerable<IEElement> elements, string name)
        {
            foreach (IEElement element in elements)
            {
                if (element.IEName == name)
                {
                    return element;
                }
                IEElement inner = Find(element.ChildElements, name);
                if (inner != null)
                {
                    return inner;
                }
            }
            return null;
        }

        [Fact]
        public void BeaconElementsGiveHtVhtHeAndSecuritySettings()
        {
            // The AP passed in only carries the band. It is 5 here and 2.4 for HomeNet, matching
            // the band each element set describes in ScanTestData.
            TypeNSettings office = IeParser.Parse(ScanTestData.Bytes(ScanTestData.OfficeIEs), new WirelessAPInfo { ChannelBand = 5 });

            Assert.Equal(36u, office.PrimaryChannel);
            Assert.Equal(1, office.SecondaryChannelOffset);
            Assert.True(office.ShortGi20MHz && office.ShortGi40MHz);
            Assert.Equal(1, office.VHTWidthIndex);
            Assert.Equal(42, office.ChannelCenterSegment0);
            Assert.True(office.isHTOpPresent && office.isHEOpPresent);
            Assert.Equal("AES (CCM)", office.FirstPCE);
            Assert.Equal("SAE", office.FirstAKM);
            Assert.True(office.isSAEAKMPresent);
            Assert.Equal("Required", office.MFP);
            // All 32 bits of VHT Capabilities Info are decoded, one node per field.
            Assert.Equal(20, Find(office.ParsedElements, "VHT Capabilities Info").ChildElements.Count);
            // The VHT Rx MCS Map holds eight 2-bit fields, one per spatial stream, so eight child
            // nodes are expected.
            Assert.Equal(8, Find(office.ParsedElements, "Rx MCS Map").ChildElements.Count);

            TypeNSettings home = IeParser.Parse(ScanTestData.Bytes(ScanTestData.HomeNetIEs), new WirelessAPInfo { ChannelBand = 2.4 });

            Assert.Equal(2, home.Streams);
            Assert.True(home.ShortGi20MHz);
            Assert.False(home.ShortGi40MHz);
            Assert.True(home.isSTBCDetected);
            Assert.Equal("non-HT mixed mode", home.ProtectionMode);
            Assert.Equal("PSK", home.FirstAKM);
            Assert.Equal("Disabled", home.MFP);
            // WPS comes before WMM here; the later WMM element must not undo it.
            Assert.Equal("Yes", home.WPS);
            Assert.True(home.isWMMEnabled);

            // A Multiple BSSID profile's RSN (TKIP, 802.1X) leaves the network's own (CCMP, PSK).
            TypeNSettings hosting = IeParser.Parse(ScanTestData.Bytes("0004486f7374" +
                "30140100000fac040100000fac040100000fac020000" +
                "471903001630140100000fac020100000fac020100000fac010000"), new WirelessAPInfo { ChannelBand = 2.4 });
            // The group cipher also keeps the outer RSN's value, not the profile's.
            Assert.Equal("AES (CCM)", hosting.GCE);
            Assert.Equal("AES (CCM)", hosting.FirstPCE);
            Assert.Equal("PSK", hosting.FirstAKM);
        }

        [Theory]
        // HT Operation: secondary channel below.
        [InlineData("0001412d1a6e0017ffff0000000000000000000000000000000000000000003d1606030000000000000000000000000000000000000000", "40", "-1", "")]
        // VHT Operation width 1 with both centre segments: 160 MHz; RSN TKIP with 802.1X.
        [InlineData("00014130140100000fac020100000fac020100000fac010000c005012a32fcff", "160", null, "WPA Enterprise")]
        // Only a WPA vendor element (TKIP, PSK): WPA.
        [InlineData("000141dd160050f20101000050f20201000050f20201000050f202", "20", "0", "WPA")]
        public void WidthAndSecurityFollowTheElements(string ies, string width, string offset, string security)
        {
            // These Channel and BSSID values are the same for every case, so only the element
            // bytes vary the results.
            WirelessAPInfo ap = new WirelessAPInfo { BSSID = "02:00:00:00:00:01", Channel = "6", ChannelBand = 2.4 };
            // The AP's properties reach the vendor table and the note cache that PrepareScanHosts
            // sets up.
            ScanTestData.PrepareScanHosts();

            // Assigning rawIEData is the only step before the asserts, so width, offset and
            // security all come from these bytes. Assert.Equal tells null apart from "" and "0",
            // so the second case expects no offset at all.
            ap.rawIEData = ScanTestData.Bytes(ies);

            Assert.Equal(width, ap.ChannelWidth);
            Assert.Equal(offset, ap.ChannelOffset);
            Assert.Equal(security, ap.Security);
        }

        [Fact]
        public void SupportedRatesCountHalfMbitsAndKeepTheBasicFlagApart()
        {
            IEElement rates = new IEElement();

            // Each rate byte counts 500 kb/s units in its low seven bits, and the high bit marks a
            // basic rate. The last three bytes repeat 36, 48 and 54 with that bit set, and the
            // expected list shows the flag leaves the rate value unchanged. Only the first word of
            // each IEDetails is compared, so any basic-rate marker after it is not checked.
            IeParser.ParseSuppRates(rates, new byte[] { 0x8C, 0x12, 0x98, 0x24, 0xB0, 0x48, 0x60, 0x6C, 0xC8, 0xE0, 0xEC }, new TypeNSettings());

            Assert.Equal(new[] { "6", "9", "12", "18", "24", "36", "48", "54", "36", "48", "54" },
                rates.ChildElements.Select(rate => rate.IEDetails.Split(' ')[0]));
        }

        [Fact]
        public void HeOperationReadsThe6GHzInformationAfterTheVhtInformation()
        {
            TypeNSettings settings = new TypeNSettings();

            // VHT Operation Information and 6 GHz Operation Information present: primary channel 37,
            // 80 MHz, centre segment 39.
            IEExtensionTagParsing.ParseExtTagHEOperation(new IEElement(), ScanTestData.Bytes("2400400201fcff000000250227000a"), settings);

            // These three fields are checked together to show the 6 GHz block was read at its
            // offset after the VHT block.
            Assert.Equal(37u, settings.PrimaryChannel);
            Assert.Equal(80, settings.ChannelWidth);
            Assert.Equal(39, settings.ChannelCenterSegment0);
        }

        [Theory]
        [InlineData(2412000, "1", 2.4)]
        [InlineData(2484000, "14", 2.4)]
        [InlineData(5180000, "36", 5)]
        [InlineData(5825000, "165", 5)]
        [InlineData(5955000, "1", 6)]
        [InlineData(6415000, "93", 6)]
        public void ChannelAndBandComeFromTheCentreFrequency(int kHz, string channel, double band)
        {
            // The expected channels follow 802.11 numbering, for example (5180 − 5000) / 5 = 36
            // and (5955 − 5950) / 5 = 1. Channel 14 at 2484 MHz falls off the 5 MHz grid.
            Assert.Equal(channel, WIFiScanner.WirelessInfo.ConvertToChannel((uint)kHz));
            Assert.Equal(band, WIFiScanner.WirelessInfo.GetChannelBand((uint)kHz));
            // The MHz form, as a pcap capture's radio header gives it.
            Assert.Equal(channel, WIFiScanner.WirelessInfo.ConvertFrequencyToChannel(kHz / 1000).ToString());
        }
    }
}
