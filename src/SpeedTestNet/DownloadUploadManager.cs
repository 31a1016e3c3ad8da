using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using log4net;
using NSpeedTest.Models;

namespace SpeedTestNet
{
    /// <summary>
    /// Shared state of a download or upload test run over several SpeedTestSocket workers: the
    /// per-worker totals, the one-second timer and cancel/cleanup.
    /// </summary>
    public abstract class DownloadUploadManager
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(DownloadUploadManager));

        /// <summary>Length of a test run in seconds; the workers stop themselves after it.</summary>
        protected const int MAX_TEST_LENGTH_IN_SECONDS = 10;

        protected TestConfig testConfig;
        protected Server serverTouse;
        protected Dictionary<SpeedTestSocket, SpeedDataInfo> processedDataInfo = new Dictionary<SpeedTestSocket, SpeedDataInfo>();
        protected ManualResetEvent[] doneEvents;
        protected DateTime startTimeOfAllOperations;
        protected DateTime lastUIUpdateTime;
        protected System.Timers.Timer tenSecondsTimer;
        protected bool isCancelled = false;
        protected double totalElapsedTime;

        /// <summary>Workers that have finished or failed so far.</summary>
        private int finishedWorkers = 0;

        protected DownloadUploadManager(Server server, TestConfig config)
        {
            serverTouse = server;
            testConfig = config;
        }

        /// <summary>Raised every second of the run by tenSecondsTimer.</summary>
        protected abstract void oneSecondLapsedEvent(Object source, ElapsedEventArgs e);

        /// <summary>Starts the one-second timer that drives oneSecondLapsedEvent.</summary>
        protected void setupOneSecondTimer()
        {
            tenSecondsTimer = new System.Timers.Timer(1000);
            tenSecondsTimer.Elapsed += oneSecondLapsedEvent;
            tenSecondsTimer.AutoReset = true;
            tenSecondsTimer.Enabled = true;
        }

        /// <summary>Stops and releases the one-second timer, if any.</summary>
        protected void StopTenSecondsTimer()
        {
            System.Timers.Timer timer = tenSecondsTimer;
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
            }
        }

        /// <summary>
        /// Called when a worker has finished or failed: counts it and sets the next done event.
        /// </summary>
        protected void UpdatedThreadStatus()
        {
            int done = Interlocked.Increment(ref finishedWorkers);
            logger.Debug(done + " of " + processedDataInfo.Count + " workers are done");
            if (doneEvents != null && done <= doneEvents.Length && doneEvents[done - 1] != null)
            {
                doneEvents[done - 1].Set();
            }
        }

        /// <summary>
        /// Cancels the run: every worker closes its socket and no final speed or finished event is
        /// raised.
        /// </summary>
        public void CancelTest()
        {
            isCancelled = true;
            foreach (SpeedTestSocket worker in new List<SpeedTestSocket>(processedDataInfo.Keys))
            {
                worker.CancelSpeedTest();
            }
            StopTenSecondsTimer();
        }

        /// <summary>Releases the timer and the done events once the run is over.</summary>
        public void PerformCleanup()
        {
            StopTenSecondsTimer();
            if (doneEvents != null)
            {
                foreach (ManualResetEvent doneEvent in doneEvents)
                {
                    if (doneEvent != null)
                    {
                        doneEvent.Dispose();
                    }
                }
                doneEvents = null;
            }
        }
    }
}
