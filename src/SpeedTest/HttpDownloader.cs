/*
 * Measures download throughput by fetching a URL into a file with WebClient and turning its
 * progress events into timed samples. startDownload sets up the client and a Stopwatch on a new
 * thread. The progress handler reports the first-byte delay once, records a Sample about every 500
 * ms, pushes a speedometer value about every 300 ms, and ends the test after more than 20 samples.
 * The isStopClicked and isDownloadTestFinished flags keep the completion handler from reporting
 * again after the test has ended. Every delegate field must be assigned before starting, because
 * they are invoked without null checks.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Web;
using log4net;
using WiFiScanner.Classes.Utils;
using WiFiScanner.ScanTab.SpeedTestView;

namespace WiFiScanner.SpeedTest
{
    class HttpDownloader
    { 
        private int downloadStartTime;
        /// <summary>
        /// Stopwatch milliseconds at which the current sample window began; reset each time a
        /// sample is taken.
        /// </summary>
        private int downloadSampleTime;
        /// <summary>
        /// Time of the last speedometer update, read from WFSUtils.CurrentTimeMillis rather than
        /// from the Stopwatch.
        /// </summary>
        private long downloadUpdationTime;
        private long downloadCurBytes;
        /// <summary>
        /// BytesReceived at the end of the previous sample, used to get each sample's byte delta.
        /// </summary>
        private long downloadSampleBytes;
        private int downloadSampleCount;
        private long downloadTotalBytes;
        private WebClient downloadWebClient;
        private Stopwatch downloadStopWatch;
        private double startTime;
        private double curTime;
        private double endTime;
        bool isFirst ;
        private string downloadURL = "";
        /// <summary>
        /// Collected samples; their count is the stopping rule, checked at the top of each progress
        /// event.
        /// </summary>
        public ArrayList downloadSamples = new ArrayList();
        bool isStopClicked ;
        bool isDownloadTestFinished;
        private static readonly ILog logger = LogManager.GetLogger(typeof(HttpDownloader));
        public DidReceiveConnectionDelay didReceiveConnectionDelay;
        public DownloadDidFailedWithReason downloadDidFailedWithReason;
        public DownloadDidReceiveSample downloadDidReceiveSample;
        public DownloadDidFinished downloadDidFinished;
        public UpdateSpeedometerWithNewSpeed updateSpeedometerWithNewSpeed;

        public HttpDownloader(string downloadURLLocal)
        {

            downloadURL = downloadURLLocal;
            downloadCurBytes = 0;
            downloadSampleCount = 0;
            downloadTotalBytes = 0;
            downloadSampleBytes = 0;
        }

        public void startDownload()
        {
           
            try
            {
                #pragma warning disable

                // Setup runs on a new thread so startDownload returns at once. Startup errors
                // inside it go to downloadDidFailedWithReason, not to the caller.
                Thread t1 = new Thread(new ThreadStart(() =>
                {

                    isFirst = true;

                    downloadWebClient = new WebClient();
                     
                    downloadWebClient.DownloadProgressChanged += client_DownloadProgressChanged;

                    downloadWebClient.DownloadFileCompleted += client_DownloadFileCompleted;

                    
                    try
                    {

                        downloadStopWatch = new Stopwatch();
                        downloadStopWatch.Start();
                        downloadStartTime = (int)Math.Round(downloadStopWatch.Elapsed.TotalMilliseconds);
                        // startTime is the zero point for both the connection delay and the
                        // speedometer's elapsed time.
                        startTime = WFSUtils.getTimeInSec(downloadStopWatch.Elapsed);
                        downloadSampleTime = downloadStartTime;
                        downloadUpdationTime = WFSUtils.CurrentTimeMillis();
                        logger.Info("HttpDownloader: Starting downloading test with url as " + downloadURL);
                        // The body is written to 512MB.zip in the application folder; the test
                        // itself uses only the progress counts.
                        downloadWebClient.DownloadFileAsync(new Uri(downloadURL), CommonApplicationData.Instance.ApplicationFolderPath + "\\512MB.zip");

                    }
                    catch (Exception e)
                    {
                        logger.Error("Unable to start download test : ", e);
                        downloadDidFailedWithReason(e.Message);
                    }
                }));
                t1.Start();

            }
            catch (Exception e)
            {
            }
        }
        public void stopHttpDownloader()
        {
            // Set before cancelling so any progress events that still arrive are ignored. A second
            // call finds the client null and only sets the flag.
            isStopClicked = true;
            if (downloadWebClient != null)
            {
                try
                {
                    downloadWebClient.CancelAsync();
                    downloadWebClient.Dispose();
                    downloadWebClient = null;
                }
                catch (Exception e)
                {
                }
                if (downloadStopWatch != null)
                {
                    downloadStopWatch.Stop();
                }
            }
        }
  private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
	        {

            try {

                if(isStopClicked)
                {
                    return;
                }
 
                // With 21 samples collected the test ends. The finished flag is set first, so the
                // completion event that CancelAsync raises returns early; then downloadDidFinished
                // is called.
                if (downloadSamples.Count > 20)
                {
                    isDownloadTestFinished = true;
                    stopHttpDownloader();
                    downloadDidFinished();
                    return;
                }
        
                curTime = WFSUtils.getTimeInSec(downloadStopWatch.Elapsed);
                double curDiffTime = curTime - startTime;

                // Only the first progress event reports the delay, in ms since start; for example,
                // a first event at 0.184 s reports 184.
                if (isFirst)
                {
                    double firstByteTime = (curDiffTime) * 1000;
                    didReceiveConnectionDelay((float)firstByteTime);
                }
                isFirst = false;
                downloadTotalBytes = e.BytesReceived;

                int curSampleTime = (int)Math.Round(downloadStopWatch.Elapsed.TotalMilliseconds) - downloadSampleTime;

                long curTime1 = WFSUtils.CurrentTimeMillis();
                long timeDiff = curTime1 - downloadUpdationTime;

                // A sample closes once 500 ms or more have passed since the last one. Example:
                // BytesReceived moves from 1,000,000 to 1,650,000 over 512 ms, giving bytes
                // 650,000 and time 512.
                if (curSampleTime >= 500)
                {
                    downloadCurBytes = e.BytesReceived - downloadSampleBytes;
                    downloadSampleBytes = e.BytesReceived;
                    downloadSampleTime = (int)Math.Round(downloadStopWatch.Elapsed.TotalMilliseconds);
                    Sample curSample = new Sample();
                    curSample.bytes = downloadCurBytes;
                    curSample.time = curSampleTime;
                    downloadSamples.Add(curSample);

                    downloadDidReceiveSample(curSample);

                    downloadSampleCount++;
                    downloadCurBytes = 0;

                }

                // Speedometer updates are limited to one per 300 ms. The value is computed from
                // all bytes so far and the seconds since start, not from the last sample.
                if (timeDiff >= 300)
                {
                    double br = Double.Parse(e.BytesReceived.ToString());
                    double total = Double.Parse(e.TotalBytesToReceive.ToString());
                    double per = Math.Round((br / total) * 100);
                    downloadUpdationTime = curTime1;

                    updateSpeedometerWithNewSpeed(WFSUtils.caculateSpeedInMB(curDiffTime, (long)br));
                }

 
            }
            catch (NullReferenceException ne)
            {

                logger.Error("Error while client_DownloadProgressChanged file NullReferenceException ", ne);

            }
            catch (Exception error)
            {

                logger.Error("Error while client_DownloadProgressChanged file  Exception ", error);
            }
        }
  
        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {

            string errorInfo = null;
            
            if (e.Error != null)
            {
                
                errorInfo = e.Error.ToString();
            }
            
            logger.Debug("Client_DownloadFileCompleted.....(error:" + errorInfo + ")");

            if (isDownloadTestFinished)
            {
                return;
            }

            try {

                stopHttpDownloader();

                if (errorInfo != null || e.Cancelled)
                {
                    endTime = WFSUtils.getTimeInSec(downloadStopWatch.Elapsed);

                    double curTime1 = endTime - startTime;

                    logger.Error("Error occrred in download complete...Source ", e.Error);
                    // A cancellation, including one caused by stopHttpDownloader, is not reported
                    // as a failure; any other error message is passed on.
                    if (!e.Cancelled && !(e.Error is WebException && ((WebException)e.Error).Status == WebExceptionStatus.RequestCanceled))
                    {
                        downloadDidFailedWithReason(e.Error.Message);
                    }

                    return;
                }

                isDownloadTestFinished = true;
                downloadDidFinished();
            }
            catch (WebException we)
            {
                logger.Error("Error  client_DownloadFileCompleted  first try...", we);
            }
            catch (Exception error)
            {
                logger.Error("Error  client_DownloadFileCompleted...Exception  ", error);
            }
        }

    }
}
