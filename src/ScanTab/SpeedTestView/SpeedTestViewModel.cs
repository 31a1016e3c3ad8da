using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LiveCharts;
using log4net;
using NSpeedTest;
using NSpeedTest.Models;
using SpeedTestNet;
using WiFiScanner.Classes.Base;
using WiFiScanner.Classes.wlan;

namespace WiFiScanner.ScanTab.SpeedTestView
{
    /// <summary>
    /// State of the performance tab: runs a speed test (delay, download, upload) on the chosen
    /// server, drives the gauge, texts and graph, keeps the results, and repeats the test on a
    /// timer or on a change of the connected network when the settings ask for it.
    /// </summary>
    public class SpeedTestViewModel : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SpeedTestViewModel));

        private static SpeedTestViewModel instance = null;

        /// <summary>Lowest top of the gauge scale, in Mbps.</summary>
        private const double GaugeMinimumTop = 100;

        private double gaugeToValue = GaugeMinimumTop;
        private double gaugeFirstSectionToValue = 0;
        private string delayText = "";
        private string downloadText = "";
        private string uploadText = "";
        private string dataCenterName = "";
        private string connectedSSID = "";
        private bool isSpeedTestRunning = false;

        private DownloadManager manager;
        private UploadManager umanager;
        private SpeedTestResultData currentResult;
        private Server currentServer;
        private List<double> speedSamples = new List<double>();
        private System.Timers.Timer repeatTimer;
        private bool isListeningToNetworkChange = false;

        private ChartValues<double> downloadValues = new ChartValues<double>();
        private ChartValues<double> uploadValues = new ChartValues<double>();

        /// <summary>The one view model of the performance tab.</summary>
        public static SpeedTestViewModel Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SpeedTestViewModel();
                }
                return instance;
            }
        }

        /// <summary>Finished tests, oldest first; also the rows of the results grid.</summary>
        public ObservableCollection<SpeedTestResultData> SpeedTestResults { get; } = new ObservableCollection<SpeedTestResultData>();

        /// <summary>Download and upload speed of each result, in the order of SpeedTestResults.</summary>
        public SeriesCollection SpeedGraphSeries { get; }

        /// <summary>Top of the gauge scale in Mbps.</summary>
        public double GaugeToValue
        {
            get => gaugeToValue;
            set => Set(ref gaugeToValue, value, nameof(GaugeToValue));
        }

        /// <summary>Current speed in Mbps, where the gauge's first section ends.</summary>
        public double GaugeFirstSectionToValue
        {
            get => gaugeFirstSectionToValue;
            set => Set(ref gaugeFirstSectionToValue, value, nameof(GaugeFirstSectionToValue));
        }

        /// <summary>Connection delay text.</summary>
        public string DelayText
        {
            get => delayText;
            set => Set(ref delayText, value, nameof(DelayText));
        }

        /// <summary>Download speed text.</summary>
        public string DownloadText
        {
            get => downloadText;
            set => Set(ref downloadText, value, nameof(DownloadText));
        }

        /// <summary>Upload speed text.</summary>
        public string UploadText
        {
            get => uploadText;
            set => Set(ref uploadText, value, nameof(UploadText));
        }

        /// <summary>Name of the server of the running or last test.</summary>
        public string DataCenterName
        {
            get => dataCenterName;
            set => Set(ref dataCenterName, value, nameof(DataCenterName));
        }

        /// <summary>SSID of the network the test runs on.</summary>
        public string ConnectedSSID
        {
            get => connectedSSID;
            set => Set(ref connectedSSID, value, nameof(ConnectedSSID));
        }

        /// <summary>True while a test runs; the start button shows it.</summary>
        public bool IsSpeedTestRunning
        {
            get => isSpeedTestRunning;
            set => Set(ref isSpeedTestRunning, value, nameof(IsSpeedTestRunning));
        }

        private SpeedTestViewModel()
        {
            SpeedGraphSeries = new SeriesCollection
            {
                new SpeedTestLineSeries { Title = "Download", Values = downloadValues, ParentContext = this },
                new SpeedTestLineSeries { Title = "Upload", Values = uploadValues, ParentContext = this }
            };
            // The graph follows the results, also those a restored session adds, so point i is result i.
            SpeedTestResults.CollectionChanged += (s, e) =>
            {
                foreach (SpeedTestResultData added in e.NewItems ?? new List<SpeedTestResultData>())
                {
                    downloadValues.Add(added.DownloadSpeed);
                    uploadValues.Add(added.UploadSpeed);
                }
            };
            AutoExecuteSpeedTestSettingChanged();
            RunSpeedTestOnNetworkChangeSettingsChanged();
        }

        /// <summary>
        /// Starts a test unless one runs: on the server saved in PreviousHost, else the nearest.
        /// The work runs on a background task.
        /// </summary>
        public void StartSpeedTest()
        {
            if (IsSpeedTestRunning)
            {
                return;
            }
            IsSpeedTestRunning = true;
            DelayText = "";
            DownloadText = "";
            UploadText = "";
            GaugeFirstSectionToValue = 0;
            Task.Run(() =>
            {
                try
                {
                    currentServer = SelectServer();
                    if (currentServer == null)
                    {
                        FailSpeedTest("No speed test server found, please check Internet connection and try again.");
                        return;
                    }
                    DataCenterName = currentServer.Name;
                    currentResult = NewResult(currentServer);
                    ConnectedSSID = currentResult.SSID;

                    if (TestConfigSelector.isPreConfigDone() == false)
                    {
                        manager = new DownloadManager(currentServer, TestConfigSelector.getPreConfig());
                        manager.DonePreConfigTestEvent += Manager_DonePreConfigTestEvent;
                        manager.PreConfigTestFailedEvent += Manager_PreConfigTestFailedEvent;
                        manager.StartPreConfigTest();
                    }
                    else
                    {
                        StartDownloadTest();
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("Unable to start speed test", ex);
                    FailSpeedTest(ex.Message);
                }
            });
        }

        /// <summary>Cancels a running test; nothing is added to the results.</summary>
        public void StopSpeedTest()
        {
            if (manager != null)
            {
                manager.CancelTest();
            }
            if (umanager != null)
            {
                umanager.CancelTest();
            }
            manager = null;
            umanager = null;
            GaugeFirstSectionToValue = 0;
            IsSpeedTestRunning = false;
        }

        /// <summary>
        /// Applies AUTO_REPEAT_SPEED_TEST and AUTO_REPEAT_SPEED_TEST_INTERVAL (seconds): restarts
        /// or stops the repeat timer.
        /// </summary>
        public void AutoExecuteSpeedTestSettingChanged()
        {
            if (repeatTimer != null)
            {
                repeatTimer.Stop();
                repeatTimer.Dispose();
                repeatTimer = null;
            }
            int interval = Properties.Settings.Default.AUTO_REPEAT_SPEED_TEST_INTERVAL;
            if (Properties.Settings.Default.AUTO_REPEAT_SPEED_TEST && interval > 0)
            {
                repeatTimer = new System.Timers.Timer(interval * 1000.0);
                repeatTimer.Elapsed += (s, e) => StartUnattendedSpeedTest();
                repeatTimer.AutoReset = true;
                repeatTimer.Start();
                logger.Debug("Speed test repeats every " + interval + " seconds");
            }
        }

        /// <summary>
        /// Applies AUTO_EXECUTE_SPEED_TEST_ON_NETWORK_CHANGE: starts a test whenever the connected
        /// network changes, or stops doing so.
        /// </summary>
        public void RunSpeedTestOnNetworkChangeSettingsChanged()
        {
            bool wanted = Properties.Settings.Default.AUTO_EXECUTE_SPEED_TEST_ON_NETWORK_CHANGE;
            if (wanted && !isListeningToNetworkChange)
            {
                ConnectedWiFiNetworkTracker.Instance.ConnectedNetworkChangedEvent += ConnectedNetworkChangedEvent;
            }
            else if (!wanted && isListeningToNetworkChange)
            {
                ConnectedWiFiNetworkTracker.Instance.ConnectedNetworkChangedEvent -= ConnectedNetworkChangedEvent;
            }
            isListeningToNetworkChange = wanted;
        }

        private void ConnectedNetworkChangedEvent()
        {
            logger.Debug("Connected network changed, starting speed test...");
            StartUnattendedSpeedTest();
        }

        /// <summary>
        /// Starts a test the user did not start (timer, network change) only while the licence
        /// opens the Performance tab.
        /// </summary>
        private void StartUnattendedSpeedTest()
        {
            if (License.LexLicenseManager.Instance.IsTrialExpired)
            {
                logger.Info("License or trial is expired, speed test not started");
                return;
            }
            StartSpeedTest();
        }

        /// <summary>Shows the name of the server the next test would use.</summary>
        public void ShowSelectedServer()
        {
            Server server = SelectServer();
            DataCenterName = server != null ? server.Name : "";
        }

        /// <summary>The server saved in PreviousHost when it is still known, else the nearest.</summary>
        private static Server SelectServer()
        {
            string host = Properties.Settings.Default.PreviousHost;
            Server server = null;
            if (!string.IsNullOrEmpty(host))
            {
                server = SpeedTestNetManager.GetServerForHost(host);
            }
            if (server == null)
            {
                server = SpeedTestNetManager.GetNearestServers().FirstOrDefault();
            }
            return server;
        }

        /// <summary>A result row filled with the server, the connected network and this computer.</summary>
        private static SpeedTestResultData NewResult(Server server)
        {
            SpeedTestResultData result = new SpeedTestResultData();
            result.Server = server.Name;
            var network = Classes.Utils.ConnectedNetwork.GetConnectedNetworkDetails();
            if (network != null)
            {
                result.SSID = network.SSID;
                result.BSSID = network.BSSID;
                result.RSSI = network.RSSI;
                result.Channel = network.Channel;
                result.APName = network.APName;
            }
            LocalSystemInfo system = WFSUtils.GetLocalSystemInfo();
            result.PCName = system.PCName;
            result.PCMAC = system.PCMAC;
            result.PCIP = system.PCIP;
            return result;
        }

        private void Manager_DonePreConfigTestEvent()
        {
            if (manager != null)
            {
                manager.PerformCleanup();
            }
            StartDownloadTest();
        }

        private void Manager_PreConfigTestFailedEvent()
        {
            FailSpeedTest("Can't determine network details.");
        }

        private void StartDownloadTest()
        {
            lock (speedSamples)
            {
                speedSamples.Clear();
            }
            manager = new DownloadManager(currentServer, TestConfigSelector.getBestConfigForSpeedForDownload());
            manager.DidReceiveConnectionDelayEvent += Manager_DidReceiveConnectionDelayEvent;
            manager.UpdateSpeedometerWithNewSpeedEvent += Manager_UpdateSpeedometerWithNewSpeedEvent;
            manager.DownloadDidFailedWithReasonEvent += FailSpeedTest;
            manager.ReportFinalSpeedOfTestEvent += Manager_ReportFinalSpeedOfTestEvent;
            manager.DownloadDidFinishedEvent += Manager_DownloadDidFinishedEvent;
            manager.StartDownloadSpeedTest();
        }

        private void Manager_DidReceiveConnectionDelayEvent(float connectionDelay)
        {
            currentResult.ConDelay = connectionDelay;
            currentResult.MaxDelay = connectionDelay;
            DelayText = currentResult.Delay;
        }

        private void Manager_UpdateSpeedometerWithNewSpeedEvent(double newSpeed)
        {
            lock (speedSamples)
            {
                speedSamples.Add(newSpeed);
            }
            ShowSpeed(newSpeed);
            DownloadText = newSpeed.ToString("0.00") + " Mbps";
        }

        private void Manager_ReportFinalSpeedOfTestEvent(double finalSpeed)
        {
            currentResult.DownloadSpeed = finalSpeed;
            SetMinMaxAvg(out double min, out double max, out double avg);
            currentResult.MinDownloadSpeed = min;
            currentResult.MaxDownloadSpeed = max;
            currentResult.AvgDownloadSpeed = avg;
            DownloadText = currentResult.Download;
        }

        /// <summary>The upload runs on this (background) thread; UploadManager blocks until done.</summary>
        private void Manager_DownloadDidFinishedEvent()
        {
            if (!IsSpeedTestRunning)
            {
                return;
            }
            lock (speedSamples)
            {
                speedSamples.Clear();
            }
            GaugeFirstSectionToValue = 0;
            umanager = new UploadManager(currentServer, TestConfigSelector.getBestConfigForSpeedForUpload());
            umanager.UpdateSpeedometerWithNewSpeedForUploadEvent += Umanager_UpdateSpeedometerWithNewSpeedForUploadEvent;
            umanager.UploadDidFailedWithReasonEvent += FailSpeedTest;
            umanager.ReportFinalSpeedOfTestForUploadEvent += Umanager_ReportFinalSpeedOfTestForUploadEvent;
            umanager.StartUploadSpeedTest();
        }

        private void Umanager_UpdateSpeedometerWithNewSpeedForUploadEvent(double newSpeed)
        {
            lock (speedSamples)
            {
                speedSamples.Add(newSpeed);
            }
            ShowSpeed(newSpeed);
            UploadText = newSpeed.ToString("0.00") + " Mbps";
        }

        /// <summary>The upload's final speed completes the result, which is then added.</summary>
        private void Umanager_ReportFinalSpeedOfTestForUploadEvent(double finalSpeed)
        {
            SpeedTestResultData result = currentResult;
            result.UploadSpeed = finalSpeed;
            SetMinMaxAvg(out double min, out double max, out double avg);
            result.MinUploadSpeed = min;
            result.MaxUploadSpeed = max;
            result.AvgUploadSpeed = avg;
            result.CreatedDate = DateTime.Now;
            result.Time = result.CreatedDate.ToString("HH:mm:ss");
            UploadText = result.Upload;
            GaugeFirstSectionToValue = 0;
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                SpeedTestResults.Add(result);
            });
            manager = null;
            umanager = null;
            IsSpeedTestRunning = false;
            logger.Info("Speed test finished: download " + result.Download + ", upload " + result.Upload + ", delay " + result.Delay);
        }

        private void FailSpeedTest(string failedReason)
        {
            logger.Error("Speed test failed: " + failedReason);
            manager = null;
            umanager = null;
            GaugeFirstSectionToValue = 0;
            IsSpeedTestRunning = false;
            MainWindowViewModel.Instance.ShowFlyout("Speed test failed - " + failedReason, 0, 3);
        }

        /// <summary>Moves the gauge to the speed, raising its top in steps of 100 Mbps when passed.</summary>
        private void ShowSpeed(double speed)
        {
            if (speed > GaugeToValue)
            {
                GaugeToValue = Math.Ceiling(speed / GaugeMinimumTop) * GaugeMinimumTop;
            }
            GaugeFirstSectionToValue = speed;
        }

        private void SetMinMaxAvg(out double min, out double max, out double avg)
        {
            List<double> samples;
            lock (speedSamples)
            {
                samples = speedSamples.ToList();
            }
            min = samples.Count > 0 ? samples.Min() : 0;
            max = samples.Count > 0 ? samples.Max() : 0;
            avg = samples.Count > 0 ? samples.Average() : 0;
        }
    }
}
