using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using log4net;

namespace SpeedTestNet
{
    /// <summary>
    /// Runs concurrency download workers, each on its own socket, in parallel, on a background
    /// task, and combines their byte counts into live and final speeds in Mbps. Also runs the
    /// preflight download whose speed picks the test profiles in TestConfigSelector.
    /// </summary>
    public class DownloadManager : DownloadUploadManager
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(DownloadManager));

        public delegate void DonePreConfigTest();
        public delegate void PreConfigTestFailed();
        public delegate void DidReceiveConnectionDelay(float connectionDelay);
        public delegate void DownloadDidFailedWithReason(String failedReason);
        public delegate void DownloadDidFinished();
        public delegate void ReportFinalSpeedOfTest(double finalSpeed);
        public delegate void UpdateSpeedometerWithNewSpeed(double newSpeed);

        /// <summary>Preflight done; its speed is stored in TestConfigSelector.</summary>
        public event DonePreConfigTest DonePreConfigTestEvent = delegate { };
        /// <summary>Preflight failed on every worker or could not start.</summary>
        public event PreConfigTestFailed PreConfigTestFailedEvent = delegate { };
        /// <summary>Round trip of the HI/HELLO handshake in ms, before the download starts.</summary>
        public event DidReceiveConnectionDelay DidReceiveConnectionDelayEvent = delegate { };
        /// <summary>The download could not reach the server or failed on every worker.</summary>
        public event DownloadDidFailedWithReason DownloadDidFailedWithReasonEvent = delegate { };
        /// <summary>Raised after ReportFinalSpeedOfTestEvent.</summary>
        public event DownloadDidFinished DownloadDidFinishedEvent = delegate { };
        /// <summary>Final download speed in Mbps, raised before DownloadDidFinishedEvent.</summary>
        public event ReportFinalSpeedOfTest ReportFinalSpeedOfTestEvent = delegate { };
        /// <summary>Combined speed so far in Mbps, at most every 0.1 s.</summary>
        public event UpdateSpeedometerWithNewSpeed UpdateSpeedometerWithNewSpeedEvent = delegate { };

        /// <summary>Last error a worker reported, passed on when every worker failed.</summary>
        private string lastWorkerError = null;

        public DownloadManager(NSpeedTest.Models.Server server, TestConfig config) : base(server, config)
        {
        }

        /// <summary>
        /// Starts the preflight download on a background task. On success its speed is stored
        /// through TestConfigSelector and DonePreConfigTestEvent is raised, otherwise
        /// PreConfigTestFailedEvent.
        /// </summary>
        public void StartPreConfigTest()
        {
            Task.Run(() =>
            {
                try
                {
                    double speed = RunWorkers();
                    if (isCancelled)
                    {
                        return;
                    }
                    if (double.IsNaN(speed))
                    {
                        PreConfigTestFailedEvent();
                        return;
                    }
                    logger.Debug("Preflight download speed is " + speed + " Mbps");
                    TestConfigSelector.SetPreConfigDowloadSpeed(speed);
                    TestConfigSelector.setIsPreConfigDone(true);
                    DonePreConfigTestEvent();
                }
                catch (Exception ex)
                {
                    logger.Error("Preflight test failed", ex);
                    PreConfigTestFailedEvent();
                }
            });
        }

        /// <summary>
        /// Starts the download test on a background task, so the caller is not blocked. Raises the
        /// connection delay, then the final speed, then finished; or the failure event.
        /// </summary>
        public void StartDownloadSpeedTest()
        {
            Task.Run(() =>
            {
                try
                {
                    DidReceiveConnectionDelayEvent(MeasureConnectionDelay());
                    double speed = RunWorkers();
                    if (isCancelled)
                    {
                        return;
                    }
                    if (double.IsNaN(speed))
                    {
                        DownloadDidFailedWithReasonEvent(lastWorkerError ?? "Download failed.");
                        return;
                    }
                    ReportFinalSpeedOfTestEvent(speed);
                    DownloadDidFinishedEvent();
                }
                catch (Exception ex)
                {
                    logger.Error("Download test failed", ex);
                    if (!isCancelled)
                    {
                        DownloadDidFailedWithReasonEvent(ex.Message);
                    }
                }
            });
        }

        /// <summary>
        /// Times the HI/HELLO handshake on a connection of its own, in ms.
        /// </summary>
        private float MeasureConnectionDelay()
        {
            IPAddress target = Dns.GetHostAddresses(serverTouse.ipAddress())[0];
            using (Socket socket = new Socket(target.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
            {
                socket.ReceiveTimeout = MAX_TEST_LENGTH_IN_SECONDS * 1000;
                socket.Connect(new IPEndPoint(target, serverTouse.Port()));
                Byte[] reply = new Byte[6];
                Stopwatch watch = Stopwatch.StartNew();
                socket.Send(Encoding.ASCII.GetBytes("HI\n"));
                int received = socket.Receive(reply);
                watch.Stop();
                if (!Encoding.ASCII.GetString(reply, 0, received).ToLower().StartsWith("hello"))
                {
                    throw new Exception("Handshake failed with server...");
                }
                socket.Send(Encoding.ASCII.GetBytes("QUIT\n"));
                float delay = (float)watch.Elapsed.TotalMilliseconds;
                logger.Debug("Connection delay to " + serverTouse.Host + " is " + delay + " ms");
                return delay;
            }
        }

        /// <summary>
        /// Runs the workers to their end and returns the combined speed in Mbps, or NaN when every
        /// worker failed or the test was cancelled before it began.
        /// </summary>
        private double RunWorkers()
        {
            if (isCancelled)
            {
                return double.NaN;
            }
            doneEvents = new ManualResetEvent[(int)testConfig.concurrency];
            for (int i = 0; i < testConfig.concurrency; i++)
            {
                var worker = new SpeedTestSocket(serverTouse.ipAddress(), serverTouse.Port(), testConfig);
                worker.identifer = Guid.NewGuid().ToString();
                worker.DidProcessedDataEvent += Socket_DidDownloadedDataEvent;
                worker.DidFailedToProcessDataEvent += Socket_DidFailedToDownloadDataEvent;
                worker.DidFinishProcessingDataEvent += Socket_DidFinishDownloadingDataEvent;
                worker.SpeedTestStartedEvent += Socket_DownloadSpeedTestStartedEvent;
                SpeedDataInfo info = new SpeedDataInfo();
                info.isFailed = false;
                processedDataInfo.Add(worker, info);
                doneEvents[i] = new ManualResetEvent(false);
            }
            logger.Debug("Starting download speed test with concurrency " + (int)testConfig.concurrency);

            startTimeOfAllOperations = DateTime.Now;
            lastUIUpdateTime = DateTime.Now;
            var tasks = new List<Task>();
            foreach (SpeedTestSocket worker in processedDataInfo.Keys)
            {
                SpeedTestSocket current = worker;
                tasks.Add(Task.Factory.StartNew(() => current.ThreadPoolCallBackForDownload(null), TaskCreationOptions.LongRunning));
            }

            Task.WaitAll(tasks.ToArray());
            logger.Debug("All download workers are complete...");
            StopTenSecondsTimer();

            totalElapsedTime = (DateTime.Now - startTimeOfAllOperations).TotalSeconds;
            if (processedDataInfo.Values.All(item => item.isFailed))
            {
                return double.NaN;
            }
            long totalDownLoaded = processedDataInfo.Values.Sum(item => item.totalData);
            double speed = (totalDownLoaded * 8 / totalElapsedTime) / (1000000.00);
            logger.Debug("Total time taken to download " + totalDownLoaded + " bytes is " + totalElapsedTime + " seconds, speed " + speed + " Mbps");
            return speed;
        }

        protected override void oneSecondLapsedEvent(Object source, ElapsedEventArgs e)
        {
            double totalTimeInSeconds = (DateTime.Now - startTimeOfAllOperations).TotalSeconds;
            if (totalTimeInSeconds > MAX_TEST_LENGTH_IN_SECONDS + 1)
            {
                logger.Debug("Ten seconds lapsed in download test - " + totalTimeInSeconds);
            }
        }

        private void Socket_DownloadSpeedTestStartedEvent(SpeedTestSocket worker)
        {
            if (tenSecondsTimer == null)
            {
                setupOneSecondTimer();
            }
        }

        private void Socket_DidFinishDownloadingDataEvent(SpeedTestSocket worker, long downloadedDataLength)
        {
            UpdateDownloadDataInfo(worker, downloadedDataLength);
            processedDataInfo[worker].sampledSpeed = worker.speedUsingSamples;
            UpdatedThreadStatus();
        }

        private void Socket_DidFailedToDownloadDataEvent(SpeedTestSocket worker, String error)
        {
            logger.Error("DidFailedToProcessData " + error);
            lastWorkerError = error;
            processedDataInfo[worker].isFailed = true;
            UpdatedThreadStatus();
        }

        private void Socket_DidDownloadedDataEvent(SpeedTestSocket worker, long downloadedDataLength)
        {
            double currentSpeed = UpdateDownloadDataInfo(worker, downloadedDataLength);
            DateTime now = DateTime.Now;
            if ((now - lastUIUpdateTime).TotalSeconds >= 0.1)
            {
                lastUIUpdateTime = now;
                UpdateSpeedometerWithNewSpeedEvent(currentSpeed);
            }
        }

        /// <summary>
        /// Stores the worker's byte count and returns the combined speed of all workers so far in
        /// Mbps.
        /// </summary>
        private double UpdateDownloadDataInfo(SpeedTestSocket worker, long downloadedDataLength)
        {
            SpeedDataInfo info = processedDataInfo[worker];
            info.totalData = downloadedDataLength;
            info.totalExecutionTime = worker.timeTaken;
            info.serverURL = serverTouse.Host;
            info.speed = ((downloadedDataLength / info.totalExecutionTime) * 8) / (1000000.00);

            double totalTimeSoFar = (DateTime.Now - startTimeOfAllOperations).TotalSeconds;
            long totalDownLoaded = processedDataInfo.Values.ToList().Sum(item => item.totalData);
            return (totalDownLoaded * 8 / totalTimeSoFar) / (1000000.00);
        }
    }
}
