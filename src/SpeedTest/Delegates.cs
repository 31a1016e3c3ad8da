/*
 * Callback signatures for speed tests: download and upload each report failure with a reason,
 * completion, each sample and new speedometer speeds, and the download side also reports
 * connection delay as a float.
 */
namespace WiFiScanner.SpeedTest
{
    public delegate void DownloadDidFailedWithReason(string failedReason);
    public delegate void DownloadDidFinished();
    public delegate void DownloadDidReceiveSample(Sample downlaodSample);
    public delegate void DidReceiveConnectionDelay(float connectionDelay);
    public delegate void UpdateSpeedometerWithNewSpeed(double newSpeed);

    public delegate void UploadDidFailedWithReason(string failedReason);
    public delegate void UploadDidFinished();
    public delegate void UploadDidReceiveSample(Sample uploadSample);
    public delegate void UpdateSpeedometerWithNewSpeedForUpload(double newSpeed);
}
