using Xunit;
namespace WiFiScanner.Tests.Data
{
    public class ScratchTests
    {
        [Fact]
        public void Scratch()
        {
            log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(WirelessAPInfo).Assembly));
            var ap = new WirelessAPInfo();
            ap.rawIEData = new byte[] { 0, 4, (byte)'H', (byte)'o', (byte)'m', (byte)'e', 0x01, 0x04, 0x82, 0x84, 0x8b, 0x96, 3, 1, 6 };
            Assert.Equal("x", ap.SSID + "|" + ap.ieData);
        }
    }
}
