/*
 * Speed-test client: fetch settings, then measure a server's latency, download and upload speed,
 * retrying failed attempts.
 */
using NSpeedTest.Models;

namespace NSpeedTest
{
    public interface ISpeedTestClient
    {
        Settings GetSettings();
        int TestServerLatency(Server server, int retryCount = 3);
        double TestDownloadSpeed(Server server, int simultaniousDownloads = 2, int retryCount = 2);
        double TestUploadSpeed(Server server, int simultaniousUploads = 2, int retryCount = 2);
    }
}
