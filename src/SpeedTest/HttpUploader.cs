/*
 * Measures upload throughput by creating a large dummy file and posting it with ExtendedWebClient,
 * sampling progress the same way the downloader does. startUploadOfSize works on a new thread: it
 * replaces the dummy file, starts a Stopwatch, and begins the async upload with a one-second
 * request timeout and write buffering off. The progress handler records a Sample about every 500
 * ms, pushes a speedometer value about every 300 ms, and ends the test after more than 20 samples.
 * stopHttpUploader and the isStopClicked and isUploadTestFinished flags keep later events from
 * reporting again. Delegate fields must be set before starting, because they are called without
 * null checks.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Timers;
using System.Web;
using log4net;
using WiFiScanner.Classes.Utils;
using WiFiScanner.ScanTab.SpeedTestView;

 
namespace WiFiScanner.SpeedTest
{
    class HttpUploader
    {
        /// <summary>
        /// Static, so the folder path is read once when the class is first used and is shared by
        /// every instance.
        /// </summary>
        public static string pathOfAppDataFolder = CommonApplicationData.Instance.ApplicationFolderPath;
        private int uploadStartTime;
        private int uploadSampleTime;
        /// <summary>
        /// Unlike in the downloader, this update timestamp is in Stopwatch milliseconds, the same
        /// units as uploadSampleTime.
        /// </summary>
        private int uploadUpdationTime;
        private long uploadCurBytes;
        /// <summary>
        /// BytesSent at the last sample boundary; each sample's bytes are the growth since that
        /// point.
        /// </summary>
        private long uploadSampleBytes;
        private int uploadSampleCount;
        private long uploadTotalBytes;
        private ExtendedWebClient uploadWebClient;
        private Stopwatch uploadStopWatch;
        private double startTime;
        private double curTime;
        private double endTime;
        private string uploadURL ;
        /// <summary>
        /// Sample list whose count, checked on each progress event, is the stopping rule.
        /// </summary>
        ArrayList uploadSamples = new ArrayList();
        private bool isFirst ;
        bool isStopClicked ;
        bool isUploadTestFinished ;
        private static readonly ILog logger = LogManager.GetLogger(typeof(HttpUploader));
        public UploadDidFailedWithReason UploadDidFailedWithReason;
        public UploadDidReceiveSample UploadDidReceiveSample;
        public UploadDidFinished UploadDidFinished;
        public UpdateSpeedometerWithNewSpeedForUpload UpdateSpeedometerWithNewSpeedForUpload;
       
        public HttpUploader(string upURL)
        {
            uploadURL = upURL;
            uploadCurBytes = 0;
            uploadSampleCount = 0;
            uploadTotalBytes = 0;
            uploadSampleBytes = 0;
        }

        public void startUploadOfSize(long uploadSizeInBytes)
        {
                    Thread t1 = new Thread(new ThreadStart(() =>
                    {

                    // The old file has to go first, because FileMode.CreateNew below throws if
                    // upload.zip already exists.
                    deleteDummyFile();
                    logger.Debug("httpUploader: totalNoOfData " + uploadSizeInBytes.ToString());

                    // Requests below 200,000,000 bytes are raised to that floor, so 50,000,000
                    // becomes 200,000,000; larger requests are kept.
                    if (uploadSizeInBytes < 200000000)
                        uploadSizeInBytes = 200000000;

                    uploadWebClient = new ExtendedWebClient();

                    uploadWebClient.UploadFileCompleted += UploadFileCompletedCallback;	// To get error or success notification.

                    uploadWebClient.UploadProgressChanged += UploadProgressCallback;

                    uploadStopWatch = new Stopwatch();
                    uploadStopWatch.Start();
                    uploadStartTime = (int)Math.Round(uploadStopWatch.Elapsed.TotalMilliseconds);
                    startTime = WFSUtils.getTimeInSec(uploadStopWatch.Elapsed);
                    uploadSampleTime = uploadStartTime;
                    // The sample window and the speedometer limit both start from the Stopwatch's
                    // first reading.
                    uploadUpdationTime = uploadStartTime;
                    isFirst = true;

                    // Each request times out after 1000 ms instead of the class default of 100000.
                    uploadWebClient.Timeout = 1000;
                    // With buffering off, the request body is streamed rather than held in memory
                    // first, which matters for a file this large.
                    uploadWebClient.AllowWriteStreamBuffering = false;
                    try
                    {

                        logger.Debug("HttpUploader: Starting uploading test with url as " + uploadURL);
                        try
                        {
                            // Seeking to the size and writing one byte makes a file of size plus
                            // one bytes, for example 200,000,001. The skipped range reads back as
                            // zeros, so the payload never has to be written out.
                            FileStream newFile = new FileStream(pathOfAppDataFolder + @"\upload.zip", FileMode.CreateNew);
                            newFile.Seek(uploadSizeInBytes, System.IO.SeekOrigin.Begin);
                            newFile.WriteByte(0);
                            newFile.Close();

                        }
                        catch (Exception e)
                        {
                            // A failure here is only logged; the upload below is still attempted.
                            logger.Error("HttpUploader::Unable to create dummy file : ", e);
                        }

                        uploadWebClient.UploadFileAsync(new Uri(uploadURL), pathOfAppDataFolder + @"\upload.zip");
                    }
                    catch (OutOfMemoryException oe)
                    {

                        logger.Error("Unable to start upload test : ", oe);
                        UploadDidFailedWithReason(oe.Message);

                    }
                    catch (Exception e)
                    {

                        logger.Error("Unable to start upload test : ", e);
                        UploadDidFailedWithReason(e.Message);

                    }
                }));
            t1.Start();
        }
    
        public void stopHttpUploader()
        {
            logger.Debug("stopHttpUploader called");
            // Set before cancelling so progress events that still arrive return at once. A repeat
            // call finds the client null and does nothing more.
            isStopClicked = true;
            if (uploadWebClient != null)
            {
                try
                {
                    uploadWebClient.CancelAsync();
                    uploadWebClient.Dispose();
                    uploadWebClient = null;
                }
                catch (Exception e)
                {
                }
                if (uploadStopWatch != null)
                {
                    uploadStopWatch.Stop();
                }
            }
        }

        /// <summary>
        /// Errors such as a locked file are logged and swallowed; File.Delete does not throw when
        /// the file is simply missing.
        /// </summary>
        private void deleteDummyFile()
        {
            try
            {
                System.IO.File.Delete(pathOfAppDataFolder + @"\upload.zip");
            }
            catch (Exception e)
            {
                logger.Error("HttpUploader:: Getting Exception at Delete Old Upload.zip File ", e);
            }
        }

        private void UploadFileCompletedCallback(object sender, UploadFileCompletedEventArgs e)
        {
            logger.Debug("AFter UploadFileCompletedCallback..");
            try
            {
                string errorInfo = null;
                if (e.Error != null)
                {
                    errorInfo = e.Error.ToString();
                }

                logger.Debug("UploadFileCompletedCallback: (" + errorInfo + ")");

                if (isUploadTestFinished)
                {
                    return;
                }

                stopHttpUploader();

                if (errorInfo != null)
                {

                    logger.Debug("Error if occeed in upload complete...", e.Error);
                    if (!e.Error.Message.Equals("The request was aborted: The request was canceled."))
                    {
                        stopHttpUploader();
                        UploadDidFailedWithReason(e.Error.Message);
                    }

                    return;
                }
                UploadDidFinished();
            }
            catch (WebException we)
            {
                logger.Error("UploadFileCompletedCallback...", we);
            }
            catch (NullReferenceException ne)
            {
                logger.Error("UploadFileCompletedCallback...NullReferenceException  ", ne);
            }
            catch (Exception error)
            {
                logger.Error("UploadFileCompletedCallback...Exception  ", error);
            }
            finally
            {
                WFSUtils.freeAppMemory();
            }
        }
        /// <summary>
        /// Handles an UploadDataCompleted event. After the sample limit has ended the test it does
        /// nothing. Otherwise it stops the client and reports either the error message (unless it
        /// is the cancellation message) or UploadDidFinished. WFSUtils.freeAppMemory runs on every
        /// path.
        /// </summary>
        private void UploadDataCompletedCallback(object sender, UploadDataCompletedEventArgs e)
        {
            logger.Debug("AFter UploadDataCompletedCallback..");
            try
            {
                string errorInfo = null;
                if (e.Error != null)
                {
                    errorInfo = e.Error.ToString();
                }

                logger.Debug("UploadFileCompletedCallback: (" + errorInfo + ")");

                if (isUploadTestFinished)
                {
                    return;
                }

                stopHttpUploader();

                if (errorInfo != null)
                {
                    logger.Error("Error if occeed in upload complete...", e.Error);
                    if (!e.Error.Message.Equals("The request was aborted: The request was canceled."))
                    {
                        stopHttpUploader();
                        UploadDidFailedWithReason(e.Error.Message);
                    }

                    return;
                }
                else
                    UploadDidFinished();
            }
            catch (WebException we)
            {
                logger.Error("UploadFileCompletedCallback...", we);
            }
            catch (NullReferenceException ne)
            {
                logger.Error("UploadFileCompletedCallback...NullReferenceException  ", ne);
            }
            catch (Exception error)
            {
                logger.Error("UploadFileCompletedCallback...Exception  ", error);
            }
            finally
            {
                WFSUtils.freeAppMemory();
            }
        }

        private void UploadProgressCallback(object sender, UploadProgressChangedEventArgs e)
        {

            try
            {

                if (isStopClicked)
                    return;

                // Once 21 samples exist the test ends. isUploadTestFinished is set before
                // stopping, so a later completion callback returns early.
                if (uploadSamples.Count> 20)
                {
                    isUploadTestFinished = true;
                    stopHttpUploader();
                    logger.Debug("before call stopUploadTest sample count reach limite " + uploadSamples.Count.ToString());
                    UploadDidFinished();
                    return;
                }

                curTime = WFSUtils.getTimeInSec(uploadStopWatch.Elapsed);
                double curDiffTime = curTime - startTime;

                uploadTotalBytes = e.BytesSent;

                int curSampleTime = (int)Math.Round(uploadStopWatch.Elapsed.TotalMilliseconds) - uploadSampleTime;
                int timeDiff = (int)Math.Round(uploadStopWatch.Elapsed.TotalMilliseconds) - uploadUpdationTime;

                // Same 500 ms sampling as the downloader. For example, BytesSent going from
                // 4,000,000 to 4,900,000 over 505 ms yields bytes 900,000 and time 505. The window
                // restarts at the current reading, so the next sample covers only bytes sent after
                // this one.
                if (curSampleTime >= 500)
                {
                    uploadCurBytes = e.BytesSent - uploadSampleBytes;
                    uploadSampleBytes = e.BytesSent;

                    uploadSampleTime = (int)Math.Round(uploadStopWatch.Elapsed.TotalMilliseconds);
                    Sample curSample = new Sample();
                    curSample.bytes = uploadCurBytes;
                    curSample.time = curSampleTime;
                    uploadSamples.Add(curSample);
                    uploadSampleCount++;
                    uploadCurBytes = 0;
                    UploadDidReceiveSample(curSample);

                }
                // The speedometer gets the seconds since start and all bytes sent so far, at most
                // once per 300 ms.
                if (timeDiff >= 300)
                {

                    double br = double.Parse(e.BytesSent.ToString());
                    double total = double.Parse(e.TotalBytesToSend.ToString());
                    double per = Math.Round((br / total) * 100);
                    uploadUpdationTime = (int)Math.Round(uploadStopWatch.Elapsed.TotalMilliseconds);

                     UpdateSpeedometerWithNewSpeedForUpload(WFSUtils.caculateSpeedInMB(curDiffTime, (long)br));
                }
            }
            catch (NullReferenceException ne)
            {

                logger.Error("Error while UploadProgressCallback file NullReferenceException ", ne);

            }
            catch (Exception error)
            {

                logger.Error("Error while UploadProgressCallback file  Exception ", error);
            }
        }
    }
}
