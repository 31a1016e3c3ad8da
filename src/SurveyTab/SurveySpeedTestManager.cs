/*
 * Runs one speed test at a survey marker as a chain of callbacks. StartMarkerSpeedTest captures
 * the nearest server and the connected network, then either runs a calibration pass on a 200 ms
 * one-shot timer or goes straight to the download test. Download events fill SpeedTestResultData
 * with the delay and the download speed. When the download finishes, ReportDownloadSpeedEvent
 * fires and the upload test starts, and its final speed completes the record and raises
 * ReportUploadSpeedEvent. SpeedTestInProgress blocks overlapping runs and is cleared on
 * completion, on a reported failure or by StopMarkerSpeedTest.
 */
using NSpeedTest.Models;
using SpeedTestNet;
using System;
using System.Linq;
using System.Threading;
using WiFiScanner.Classes.Database.entity.survey;
using WiFiScanner.Classes.Utils;

namespace WiFiScanner.SurveyTab
{

    public class SurveySpeedTestManager
    {

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SurveySpeedTestManager));

        /// <summary>
        /// Created lazily by the Instance getter on first access and shared by all callers after
        /// that.
        /// </summary>
        private static SurveySpeedTestManager instance = null;
        /// <summary>
        /// The record is filled in place during the run and is never assigned here, so callers set
        /// it before starting a test.
        /// </summary>
        public SpeedTestMarkerModel SpeedTestResultData { get; set; }
        public bool SpeedTestInProgress { get; set; } = false;

        public static SurveySpeedTestManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SurveySpeedTestManager();
                }
                return instance;
            }
        }

        public delegate void DidReceiveConnectionDelay(float connectionDelay);
        /// <summary>
        /// Each event starts with an empty delegate, so raising it with no subscribers does not
        /// throw.
        /// </summary>
        public event DidReceiveConnectionDelay DidReceiveConnectionDelayEvent = delegate { };

        public delegate void SpeedTestDidFailedWithReason(string failedReason);
        public event SpeedTestDidFailedWithReason SpeedTestDidFailedWithErrorEvent = delegate { };

        public delegate void ReportDownloadSpeedOfTest(SpeedTestMarkerModel speedDetails);
        public event ReportDownloadSpeedOfTest ReportDownloadSpeedEvent = delegate { };

        public delegate void ReportUploadSpeedOfTest(SpeedTestMarkerModel speedDetails);
        public event ReportUploadSpeedOfTest ReportUploadSpeedEvent = delegate { };

        /// <summary>
        /// One field serves the calibration manager and then the real download manager in turn.
        /// </summary>
        private DownloadManager manager;
        private UploadManager umanager;

        /// <summary>
        /// Captured once per run so the download and upload phases use the same server and network
        /// details.
        /// </summary>
        private Server SelectedSpeedTestServer = null;
        private WirelessAPInfo ConnectedNetworkInfo = null;

        public void StartMarkerSpeedTest()
        {
            // A second start while a run is active is ignored.
            if (SpeedTestInProgress)
            {
                return;
            }
            SpeedTestInProgress = true;
            // Takes the first of the nearest servers; with none known the run ends at once.
            SelectedSpeedTestServer = NSpeedTest.SpeedTestNetManager.GetNearestServers().FirstOrDefault();
            if (SelectedSpeedTestServer == null)
            {
                SpeedTestInProgress = false;
                MainWindowViewModel.Instance.ShowFlyout("No speed test server found, please check Internet connection and try again.", 0, 5);
                return;
            }
            ConnectedNetworkInfo = Classes.Utils.ConnectedNetwork.GetConnectedNetworkDetails();

            if (TestConfigSelector.isPreConfigDone() == false)
            {
                logger.Debug("preconfig is not yet done so executing preconfig test...");
                manager = new DownloadManager(this.SelectedSpeedTestServer, TestConfigSelector.getPreConfig());
                manager.DonePreConfigTestEvent += PreConfigTestDoneEvent;
                manager.PreConfigTestFailedEvent += PreConfigFailedEvent;
                // AutoReset is false, so the timer fires once, 200 ms later, on a thread-pool
                // thread rather than the caller's thread.
                System.Timers.Timer t = new System.Timers.Timer(200);

                t.Elapsed += (s, e) =>
                {
                    manager.StartPreConfigTest();
                };
                
                t.AutoReset = false;
                t.Start();
                MainWindowViewModel.Instance.ShowFlyout("Checking network statistics before speed test...", 1, 3);
            }
            else
            {
                StartSpeedTest();
            }
        }

        private void PreConfigFailedEvent()
        {
            logger.Error("Pre config test failed, speed test will be aborted...");

            // Reuses the download failure handler, so the in-progress flag is cleared here as
            // well.
            ShowFlyout("Unable to perform speed test, please check Internet connection and try again.", 0, 5);
            Manager_DownloadDidFailedWithReasonEvent("Can't determine network details.");
        }

        private void PreConfigTestDoneEvent()
        {
            double downSpeed = TestConfigSelector.GetPreConfigDowloadSpeed();
            logger.Debug("preconfig speed test is done..." + downSpeed);
            if (downSpeed < 5)
            {
                downSpeed = 8;
            }
            // The calibration manager is cleaned up and dropped before StartSpeedTest replaces it
            // with the download manager.
            if (manager != null)
                manager.PerformCleanup();
            manager = null;
            StartSpeedTest();
        }


        public void StopMarkerSpeedTest()
        {
            // Cancels whichever phase is running; nulling both managers makes the next start build
            // fresh ones.
            if (manager != null)
                manager.CancelTest();
            if (umanager != null)
                umanager.CancelTest();
            manager = null;
            umanager = null;
            ConnectedNetworkInfo = null;
            SpeedTestInProgress = false;
            ShowFlyout("Speed Test Stopped", 0, 3);
        }



        private void StartSpeedTest()
        {
            logger.Debug("starting the download test...");
            
            // The config comes from TestConfigSelector, after any calibration pass has finished.
            manager = new DownloadManager(SelectedSpeedTestServer, TestConfigSelector.getBestConfigForSpeedForDownload());
            manager.DidReceiveConnectionDelayEvent += Manager_DidReceiveConnectionDelayEvent;
            manager.DownloadDidFailedWithReasonEvent += Manager_DownloadDidFailedWithReasonEvent;
            manager.DownloadDidFinishedEvent += Manager_DownloadDidFinishedEvent;
            manager.ReportFinalSpeedOfTestEvent += Manager_ReportFinalSpeedOfTestEvent;
            
            // Network fields are copied only when details were captured, but Update runs either
            // way.
            if (ConnectedNetworkInfo != null)
            {
                SpeedTestResultData.SSID = ConnectedNetworkInfo.SSID;
                SpeedTestResultData.BSSID = ConnectedNetworkInfo.BSSID;
                SpeedTestResultData.Channel = Convert.ToInt32(ConnectedNetworkInfo.Channel);
            }
            SpeedTestResultData.Update();
            manager.StartDownloadSpeedTest();
            MainWindowViewModel.Instance.ShowFlyout("Download speed test started...", 1, 3);
        }

        private void Manager_ReportFinalSpeedOfTestEvent(double finalSpeed)
        {
            // Stores the download figure in the shared record, which ReportDownloadSpeedEvent
            // later passes on.
            SpeedTestResultData.DownSpeed = finalSpeed;

        }

        private void Manager_DownloadDidFinishedEvent()
        {
            // At this point subscribers see the delay and the download speed, with the upload
            // speed not yet set.
            ReportDownloadSpeedEvent(SpeedTestResultData);

            logger.Debug("Download speedtest finished, starting upload...");
            StartUploadSpeedTest();
        }

        /// <summary>
        /// Handles both download and calibration failures and, like an upload failure, raises
        /// SpeedTestDidFailedWithErrorEvent.
        /// </summary>
        private void Manager_DownloadDidFailedWithReasonEvent(string failedReason)
        {
            logger.Error("Download test failed with error: " + failedReason);
            SpeedTestInProgress = false;
            MainWindowViewModel.Instance.ShowFlyout("Speed test failed - " + failedReason, 0, 3);
            SpeedTestDidFailedWithErrorEvent(failedReason);
        }

        private void Manager_DidReceiveConnectionDelayEvent(float connectionDelay)
        {
            logger.Debug("Received ConnectionDelay as: " + connectionDelay);
            SpeedTestResultData.Delay = connectionDelay;
        }

        private void StartUploadSpeedTest()
        {
            // An exception while building or starting the upload test ends the run as an upload
            // failure.
            try
            {
                umanager = new UploadManager(SelectedSpeedTestServer, TestConfigSelector.getBestConfigForSpeedForUpload());
                umanager.UploadDidFinishedEvent += Umanager_UploadDidFinishedEvent;
                umanager.UploadDidFailedWithReasonEvent += Umanager_UploadDidFailedWithReasonEvent;
                umanager.ReportFinalSpeedOfTestForUploadEvent += Umanager_ReportFinalSpeedOfTestForUploadEvent;
                umanager.StartUploadSpeedTest();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                Umanager_UploadDidFailedWithReasonEvent(ex.Message);
            }
        }

        private void Umanager_ReportFinalSpeedOfTestForUploadEvent(double finalSpeed)
        {
            SpeedTestResultData.UpSpeed = finalSpeed;
            logger.Debug("Upload speed test finished with speed as: " + finalSpeed);
            
            // The flag is cleared before the finished record is raised, so a subscriber can start
            // the next test straight away.
            SpeedTestInProgress = false;
            ReportUploadSpeedEvent(SpeedTestResultData);
        }

        private void Umanager_UploadDidFailedWithReasonEvent(string failedReason)
        {
            logger.Error("Upload test failed with error: " + failedReason);
            SpeedTestInProgress = false;
            MainWindowViewModel.Instance.ShowFlyout("Speed test failed - " + failedReason, 0, 3);
            SpeedTestDidFailedWithErrorEvent(failedReason);
        }

        /// <summary>
        /// The run's completion is handled by the final-speed callback, so this handler does
        /// nothing.
        /// </summary>
        private void Umanager_UploadDidFinishedEvent()
        {
        }

        private void ShowFlyout(string message, int level, int interval = 3)
        {
            // Invoke runs the flyout on the UI thread and blocks until it is toggled, since
            // callbacks can arrive on background threads such as the timer's.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ((MainWindow)(System.Windows.Application.Current.MainWindow)).ToggleFlyout(message, level, interval);
            });
        }
    }
}
