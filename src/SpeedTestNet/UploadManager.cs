/*
 * Runs a multi-connection upload test and combines the per-connection results into one aggregate
 * speed. StartUploadSpeedTest creates one SpeedTestSocket per concurrency slot, subscribes to its
 * events, runs each upload on a task and blocks until all tasks finish. Worker events, raised on
 * the tasks' threads, update a per-worker record; progress feeds a throttled speedometer, and the
 * first worker to start creates the shared timer. Afterwards the timer is stopped and the final
 * Mbps is computed from total bytes over the wall-clock time since before the workers started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using log4net;

namespace SpeedTestNet
{
    public class UploadManager : DownloadUploadManager
    {
        // delcare our loging here
        private static readonly ILog logger = LogManager.GetLogger(typeof(UploadManager));

        //A delegate type for hooking up speed updates
        public delegate void UploadDidFinished();
        public delegate void UploadDidFailedWithReason(String failedReason);
        public delegate void UploadDidReceiveSample(object uploadSample);
        public delegate void UpdateSpeedometerWithNewSpeedForUpload(double newSpeed);
        public delegate void UpdateSpeedometerAtSecondsForUpload(int sescondsPassed);
        public delegate void ReportFinalSpeedOfTestForUpload(double finalSpeed);

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event UploadDidFailedWithReason UploadDidFailedWithReasonEvent = delegate { };
        public event UploadDidReceiveSample UploadDidReceiveSampleEvent = delegate { };
        public event UploadDidFinished UploadDidFinishedEvent = delegate { };
        public event UpdateSpeedometerWithNewSpeedForUpload UpdateSpeedometerWithNewSpeedForUploadEvent = delegate { };
        public event UpdateSpeedometerAtSecondsForUpload UpdateSpeedometerAtSecondsForUploadEvent = delegate { };

        public event ReportFinalSpeedOfTestForUpload ReportFinalSpeedOfTestForUploadEvent = delegate { };

        public UploadManager(NSpeedTest.Models.Server server, TestConfig config) : base(server, config)
        {
        }

        /// <summary>
        /// Blocks the calling thread until every worker task has returned, and only then reports
        /// the result.
        /// </summary>
        public void StartUploadSpeedTest()
        {
            logger.Debug("Starting upload speed test...");
            //start the parallel threads now
            doneEvents = new ManualResetEvent[(int)testConfig.concurrency];
            for (int i = 0; i < testConfig.concurrency; i++)
            {
                // Workers use the host-and-port constructor, so each one resolves the server
                // address itself when it connects.
                var worker = new SpeedTestSocket(serverTouse.ipAddress(), serverTouse.Port(), testConfig);
                worker.identifer = Guid.NewGuid().ToString();
                
                // Despite their download names, these handlers serve the upload run; they are
                // attached before any task starts, so no early event is missed.
                worker.DidProcessedDataEvent += Socket_DidDownloadedDataEvent;
                worker.DidFailedToProcessDataEvent += Socket_DidFailedToDownloadDataEvent;
                worker.DidFinishProcessingDataEvent += Socket_DidFinishDownloadingDataEvent;
                worker.SpeedTestStartedEvent += Socket_DownloadSpeedTestStartedEvent;
                SpeedDataInfo info = new SpeedDataInfo();
                info.isFailed = false;
                // Each record exists before any event fires, so the handlers only look workers up
                // and never add them.
                processedDataInfo.Add(worker, info);
                
            }
            logger.Debug("max concurrency is " + (int)testConfig.concurrency);
            // Aggregate times are measured from here, before any task is queued, not from each
            // worker's own start.
            startTimeOfAllOperations = DateTime.Now;

            // initil
            lastUIUpdateTime = DateTime.Now;
            int threadIndex = 0;
            var tasks = new List<Task>();
            foreach (KeyValuePair<SpeedTestSocket, SpeedDataInfo> item in processedDataInfo)
            {
                SpeedTestSocket worker = item.Key;
                doneEvents[threadIndex] = new ManualResetEvent(false);
                // Each worker's whole upload runs inside its task; the worker catches its own
                // exceptions, so a failed upload shows up as a failure event rather than a faulted
                // task.
                var task = Task.Factory.StartNew(() =>
                {
                    worker.ThreadPoolCallBackForUpload(null);
                });
                tasks.Add(task);
                threadIndex++;
            }


            // Wait for the task to complete.
            Task.WaitAll(tasks.ToArray());
            logger.Debug("All speedtest workers are complete...");
            // Stopped before the final report, so no seconds updates arrive after it.
            StopTenSecondsTimer();
            DoneExecutingAllOperation();
        }


        /// <summary>
        /// Runs on the base timer's thread and reports whole elapsed seconds since the start of all
        /// operations, so 3.7 s is reported as 3. Once more than MAX_TEST_LENGTH_IN_SECONDS plus
        /// one second has passed, it only logs.
        /// </summary>
        protected override void oneSecondLapsedEvent(Object source, ElapsedEventArgs e)
        {
            double totalTimeInSeconds = (DateTime.Now - startTimeOfAllOperations).TotalSeconds;
            if (totalTimeInSeconds > MAX_TEST_LENGTH_IN_SECONDS + 1)
            {
                logger.Debug("************ Ten Second Lapsed done upload test - " + totalTimeInSeconds + " **************");
                return;
            }
            UpdateSpeedometerAtSecondsForUploadEvent((int)totalTimeInSeconds);
        }


        // download related delegate event listeners
        private void Socket_DownloadSpeedTestStartedEvent(SpeedTestSocket worker)
        {
            // The first worker to start creates the shared timer; later workers find it set and
            // skip this step.
            if (tenSecondsTimer == null)
            {
                setupOneSecondTimer();
            }
        }
        // download related delegate event listeners
        private void Socket_DidFinishDownloadingDataEvent(SpeedTestSocket worker, long downloadedDataLength)
        {
            // At this point the worker's timeTaken holds its whole test duration, so the record
            // gets the final byte total and the full duration.
            double currentSpeed = UpdateUploadDataInfo(worker, downloadedDataLength);

            SpeedDataInfo info = processedDataInfo[worker];
            if (info == null)
            {
                return; // no report
            }
            // The worker's trimmed average in Mbps.
            info.sampledSpeed = worker.speedUsingSamples;
            logger.Debug("Average speed - " + currentSpeed + " and speed with samples = " + worker.speedUsingSamples);
            UpdatedThreadStatus();
        }
        private void Socket_DidFailedToDownloadDataEvent(SpeedTestSocket worker, String error)
        {
            logger.Error("DidFailedToProcessData " + error);
            UpdatedThreadStatus();
            SpeedDataInfo info = processedDataInfo[worker];
            if (info == null)
            {
                return;
            }
            // The failure only marks the record; bytes already counted in totalData still
            // contribute to the aggregate.
            info.isFailed = true;
        }
        private void Socket_DidDownloadedDataEvent(SpeedTestSocket worker, long downloadedDataLength)
        {
            double currentSpeed = UpdateUploadDataInfo(worker, downloadedDataLength);
            DateTime now = DateTime.Now;
            TimeSpan ts = now - lastUIUpdateTime;
            double timeElapseForUIUpdate = (double)ts.TotalSeconds;
            // lastUIUpdateTime is shared by all workers, so the speedometer updates at most about
            // once every 0.1 s overall, not once per worker.
            if (timeElapseForUIUpdate >= 0.1)
            {
                lastUIUpdateTime = now;

                // update speedometer...
                UpdateSpeedometerWithNewSpeedForUploadEvent(currentSpeed);
            }
        }

        /// <summary>
        /// Returns the aggregate speed, not this worker's: the total bytes of all workers times 8,
        /// over the seconds since the start of all operations, in Mbps. For 30,000,000 bytes after
        /// 4 s, 240,000,000 / 4 / 1,000,000 gives 60. Returns -1 when the worker's record is null.
        /// </summary>
        private double UpdateUploadDataInfo(SpeedTestSocket worker, long downloadedDataLength)
        {
            SpeedDataInfo info = processedDataInfo[worker];
            if (info == null)
            {
                return -1;
            }
            info.totalData = downloadedDataLength;
            // 完成了的速度计算 upload
            info.totalExecutionTime = worker.timeTaken;
            info.serverURL = serverTouse.Host;

            // calculate its individual speed
            double speed = ((downloadedDataLength / info.totalExecutionTime) * 8) / (1000000.00);
            // Per-worker figure: bytes times 8 over timeTaken, divided by one million; it takes
            // whichever value of timeTaken the worker last set.
            info.speed = speed;

            // // while we are on this thread, lets calculate cumulative speed and update speedometer...
            // now calculate the total download so far using all workers.

            double totalTimeSoFar = (DateTime.Now - startTimeOfAllOperations).TotalSeconds;
            long totalDownLoaded = (long)processedDataInfo.Values.ToList().Sum(item => item.totalData);

            speed = (totalDownLoaded * 8 / totalTimeSoFar) / (1000000.00);
            return speed;
        }

        /// <summary>
        /// Does nothing after a cancel, reports a failure when no worker succeeded, and otherwise
        /// raises the finished event before reporting the final speed.
        /// </summary>
        private void DoneExecutingAllOperation()
        {
            if (isCancelled == true)
            {
                return;
            }
            // A run where every worker failed is reported as a failure, not as a speed of 0.
            if (processedDataInfo.Values.All(item => item.isFailed))
            {
                // Also reached when there are no workers at all, because All over an empty
                // collection returns true.
                UploadDidFailedWithReasonEvent("Upload failed on every connection.");
                return;
            }

            UploadDidFinishedEvent();

            // threads are all there
            double totalTimeSoFar = (DateTime.Now - startTimeOfAllOperations).TotalSeconds;
            // Covers the whole span from before the tasks were created until now, including
            // connect and teardown time.
            totalElapsedTime = totalTimeSoFar;
            long totalDownLoaded = (long)processedDataInfo.Values.ToList().Sum(item => item.totalData);

            double speed = (totalDownLoaded * 8 / totalTimeSoFar) / (1000000.00);
            logger.Debug(" total time taken to upload " + totalDownLoaded + " bytes is " + totalTimeSoFar + " seconds using " + testConfig.concurrency + " operations and average speed of this is (" + speed + " Mbps)...");

            logger.Debug("==================");

            double sampledSpeed = processedDataInfo.Values.ToList().Sum(item => item.sampledSpeed);

            // Both branches report the wall-clock aggregate computed above; the slow profiles are
            // recognized by label text, which their download and upload variants share.
            if (TestConfigSelector.getSlowConfig().label.Equals(testConfig.label) || TestConfigSelector.getVerySlowConfig().label.Equals(testConfig.label))
            {
                ReportFinalSpeedOfTestForUploadEvent(speed);
            }
            else
            {
                ReportFinalSpeedOfTestForUploadEvent(speed);
            }
        }
    }
}
