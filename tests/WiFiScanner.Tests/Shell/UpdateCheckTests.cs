/*
 * Points the update check at an appcast served by a loopback file server and checks all three
 * outcomes. A first line above the program version reports a newer version, with that line as the
 * version and the second line as the download link. The program's own version reports up to date,
 * even with no download line. A stopped server reports unreachable.
 */
using FileServer;
using Xunit;

namespace WiFiScanner.Tests.Shell
{
    /// <summary>
    /// The check for a newer program version, against a loopback appcast.
    /// </summary>
    public class UpdateCheckTests
    {
        [Fact]
        public void AppcastVersionIsComparedWithTheProgramVersion()
        {
            string latest;
            string downloadUrl;
            using (LoopbackFileServer server = new LoopbackFileServer())
            {
                // The appcast address is a settable static, so every later check in this test
                // reads from this server.
                WFSConstant.APP_UPDATE_APPCAST_URL = server.BaseUrl + "/appcast.txt";

                server.Put("/appcast.txt", "999.1.0\r\n" + server.BaseUrl + "/download\r\n");
                Assert.Equal(WFSUtils.UpdateCheckResult.NewerVersionAvailable, WFSUtils.GetUpdateCheckResult(out latest, out downloadUrl));
                Assert.Equal("999.1.0", latest);
                Assert.Equal(server.BaseUrl + "/download", downloadUrl);

                server.Put("/appcast.txt", WFSUtils.GetAppVersion() + "\n");
                Assert.Equal(WFSUtils.UpdateCheckResult.UpToDate, WFSUtils.GetUpdateCheckResult(out latest, out downloadUrl));
            }
            // The server is gone: nothing can be told.
            Assert.Equal(WFSUtils.UpdateCheckResult.Unreachable, WFSUtils.GetUpdateCheckResult(out latest, out downloadUrl));
        }
    }
}
