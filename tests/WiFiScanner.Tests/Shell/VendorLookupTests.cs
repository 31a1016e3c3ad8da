/*
 * Looks up vendor names by MAC address in the shared OUI list: a listed prefix yields its vendor,
 * and an unlisted one yields "Unknown".
 */
using Xunit;

namespace WiFiScanner.Tests.Shell
{
    public class VendorLookupTests
    {
        [Fact]
        public void VendorNameComesFromTheShippedOuiList()
        {
            OUIManager manager = OUIManager.GetSharedOUIManager();

            Assert.Equal("VMware, Inc.", manager.GetVendorName("00:0C:29:12:34:56"));
            Assert.Equal("Unknown", manager.GetVendorName("02:ab:cd:12:34:56"));
        }
    }
}
