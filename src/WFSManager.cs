/*
 * Runs Wi-Fi scans through one shared manager and picks one of two paths by device type. A Linux
 * device is started directly and its events drive the scan: a connect event starts the timer,
 * packet events go to a PcapImporter whose found-networks event is raised again as
 * ScanDidFinishedEvent, and a scan-completed event restarts the timer. Other devices get a timer
 * that runs a BackgroundWorker on each tick, and the worker asks GetAPInfo for results, which are
 * forwarded the same way. The isScanning and isPaused flags are shared by all these handlers and
 * decide whether results are forwarded and whether the timer restarts. The same class also turns
 * channel, offset and width into four graph frequencies per access point and lists the available
 * scan devices.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using WiFiScanner.Classes;
using WiFiScanner.Classes.Database.entity;
using WiFiScanner.Classes.pcap;
using WiFiScanner.Classes.Utils;
using WiFiScanner.pcap;

namespace WiFiScanner
{
    /// <summary>
    /// Drives one scan device at a time. startScanWithInterval stops any earlier scan first. The
    /// timer is stopped at each worker run and restarted only when results come back, so ticks do
    /// not pile up on top of a scan that is still running.
    /// </summary>
    public class WFSManager
    {
        /// <summary>
        /// Stays null until StartTimer builds a timer, and StopScan sets it back to null; PauseScan
        /// and ResumeScan only toggle Enabled on the existing instance.
        /// </summary>
        private System.Timers.Timer scanTimer;
        private bool isPaused = false;
        private bool isScanning = false;
        /// <summary>
        /// Lazily created single instance handed out by sharedManager.
        /// </summary>
        private static WFSManager sharedWFSManager;
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private ScanDevice ScanDevice { get; set; }
        /// <summary>
        /// Set by startScanWithInterval and passed to the System.Timers.Timer constructor, which
        /// reads its interval in milliseconds.
        /// </summary>
        private int ScanInterval { get; set; }
        /// <summary>
        /// Replaced on each Linux worker run in sw_DoWork, with its two result events hooked to
        /// this manager again; SSH packet events are parsed by whichever importer is current.
        /// </summary>
        private PcapImporter packetImporter;
        public delegate void DidReceiveScanNotification(string message, ErrorLevel level, bool stopScanning);
        public delegate void ScanDidFinished(LinkedList<WirelessAPInfo> aps);
        public delegate void ScanDidStarted();

        /// <summary>
        /// Each event starts with an empty handler, so Invoke can be called without a null check
        /// even when no subscriber is attached.
        /// </summary>
        public event DidReceiveScanNotification DidReceiveScanNotificationEvent = new DidReceiveScanNotification((string a, ErrorLevel b, bool c) => { });
        public event ScanDidStarted ScanDidStartedEvent = new ScanDidStarted(() => { });
        public event ScanDidFinished ScanDidFinishedEvent = new ScanDidFinished((LinkedList<WirelessAPInfo> a) => { });
        public static WFSManager sharedManager()
        {
            if (sharedWFSManager == null)
            {
                sharedWFSManager = new WFSManager();
            }
            return sharedWFSManager;
        }


        /// <summary>
        /// Private, so instances come only from sharedManager. The worker's handlers are wired once
        /// here, because the same BackgroundWorker is reused for every tick.
        /// </summary>
        private WFSManager()
        {
            // The scanWorker field initializer runs before this constructor body, so the worker
            // already exists here even though it is declared further down.
            scanWorker.WorkerReportsProgress = true;
            scanWorker.WorkerSupportsCancellation = true;
            scanWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(sw_RunWorkerCompleted);
            scanWorker.ProgressChanged += new ProgressChangedEventHandler(sw_ProgressChanged);
            scanWorker.DoWork += new DoWorkEventHandler(sw_DoWork);
        }

        public ScanDevice GetCurrentScanDevice()
        {
            return ScanDevice;
        }

        /// <summary>
        /// Clears the scan table. A Linux device is then started directly, and its SSH connect
        /// event later starts the timer; any other device type starts the timer at once.
        /// </summary>
        public void startScanWithInterval(int intervalInSeconds, ScanDevice device)
        {
            // The previous device is stopped before the new one is set.
            StopScan();
            ScanDevice = device;
            ScanInterval = intervalInSeconds;
            _logger.Debug("Starting scan for a device as: " + ScanDevice.UserFriendlyName);

            // Called before the device starts, so it runs ahead of any result this scan produces.
            AlertsInfoDBHelper.Instance.CleanupScanTable();

            ScanDeviceType deviceType = ScanDevice.DeviceType;
            if (deviceType == ScanDeviceType.Linux)
            {
                _logger.Debug("Starting scan for a linux device...");
                // Each handler is removed before it is added, so repeated starts on the same
                // device never attach it twice; removing a delegate that is not attached has no
                // effect.
                ScanDevice.ShowScanNotificationEvent -= new ScanDevice.ShowScanNotification(ScanDevice_ShowScanNotificationEvent);
                ScanDevice.ShowScanNotificationEvent += new ScanDevice.ShowScanNotification(ScanDevice_ShowScanNotificationEvent);
                ScanDevice.PublishScanEventAlert -= new ScanDevice.PublishScanEvent(ScanDevice_PublishScanEventAlert);
                ScanDevice.PublishScanEventAlert += new ScanDevice.PublishScanEvent(ScanDevice_PublishScanEventAlert);
                ScanDevice.StartScan();
            }
            else
            {
                _logger.Debug("Starting scan for using: " + ScanDevice.UserFriendlyName);
                StartTimer();
            }
        }

        /// <summary>
        /// Importer results are dropped once StopScan has cleared isScanning; the list is copied
        /// into a LinkedList to fit the event's signature.
        /// </summary>
        private void PacketImporter_FoundNetworksFromPCAPEvent(List<WirelessAPInfo> loadedNetworks)
        {
            if (isScanning)
            {
                ScanDidFinishedEvent.Invoke(new LinkedList<WirelessAPInfo>(loadedNetworks));
            }
        }

        private void PacketImporter_FinishedLoadingNetworksFromPCAPEvent(int totalLoadedNetworks)
        {
            _logger.Debug("Total loaded packets are: " + totalLoadedNetworks);
        }

        /// <summary>
        /// Does nothing while a timer is already enabled, so a repeated SSH connect event does not
        /// build a second timer. Otherwise it builds a fresh timer, marks the scan active and fires
        /// one scan at once, because a System.Timers.Timer first raises Elapsed only after a full
        /// interval.
        /// </summary>
        private void StartTimer()
        {
            if (scanTimer != null && scanTimer.Enabled)
            {
                return;
            }

            // Each new Timer gets its own Elapsed subscription, so the handler is never attached
            // twice to one instance.
            scanTimer = new System.Timers.Timer(ScanInterval);
            scanTimer.Elapsed += new ElapsedEventHandler(scanTimerElapsed);
            isPaused = false;
            isScanning = true;
            scanTimer.Enabled = true;
            scanTimer.Start();

            // The immediate first scan; scanTimerElapsed does not read its sender or arguments, so
            // nulls are passed.
            scanTimerElapsed(null, null);
        }

        /// <summary>
        /// Acts only while the current device is Linux. A connect event starts the timer, a packet
        /// event hands a copy of the scanned packets to the importer, and scan completion restarts
        /// the timer that sw_DoWork stopped, unless the scan is paused or stopped.
        /// </summary>
        private void ScanDevice_PublishScanEventAlert(ScanEvent sevent, Dictionary<string, dynamic> eventData)
        {
            ScanDeviceType deviceType = ScanDevice.DeviceType;
            if (deviceType != ScanDeviceType.Linux)
            {
                return;
            }

            if (sevent == ScanEvent.SSHDevice_Connected)
            {
                _logger.Debug("SSH devices connected to remote host, starting timer...");
                StartTimer();
            }
            else if (sevent == ScanEvent.SSHDevice_PacketReceived)
            {
                if (eventData.ContainsKey("SCANNED_PACKETS") && isScanning)
                {
                    Dictionary<string, WFSPcapPacket> notificationPackets = (Dictionary<string, WFSPcapPacket>)eventData["SCANNED_PACKETS"];
                    // The importer parses a copy, so later changes to the dictionary held in the
                    // event data do not reach it.
                    Dictionary<string, WFSPcapPacket> eventPackets = new Dictionary<string, WFSPcapPacket>(notificationPackets);
                    packetImporter.ParseSSHDumpPackets(eventPackets);
                }
            }
            else if (sevent == ScanEvent.SSHDevice_ScanCompleted)
            {
                // Ticking resumes only for an active, unpaused scan; after StopScan the timer is
                // null and nothing restarts.
                if (scanTimer != null && !isPaused && isScanning)
                {
                    scanTimer.Start();
                }
            }
        }

        /// <summary>
        /// Every device notification is logged at error level whatever its ErrorLevel, then
        /// forwarded with the same arguments.
        /// </summary>
        private void ScanDevice_ShowScanNotificationEvent(string error, ErrorLevel level, bool stopScan)
        {
            _logger.Error("Scanning failed for device '" + ScanDevice.UserFriendlyName + "' with error as: " + error);
            DidReceiveScanNotificationEvent.Invoke(error, level, stopScan);
        }

        /// <summary>
        /// Each tick starts the shared worker. RunWorkerAsync throws when the worker is still busy;
        /// that exception is logged and the tick skipped. ScanDidStartedEvent is raised even then,
        /// on the timer's thread-pool thread.
        /// </summary>
        private void scanTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                scanWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                _logger.Error("Unable to submit to BackgroundWorker - ", ex);
            }

            ScanDidStartedEvent.Invoke();
        }

        /// <summary>
        /// Clears both flags first, so result handlers that are still running see isScanning false
        /// and drop their results. It then stops the device and discards the timer. It works with
        /// no device and no timer set, which lets startScanWithInterval call it before anything has
        /// started.
        /// </summary>
        public void StopScan()
        {
            try
            {
                isPaused = false;
                isScanning = false;
                if (ScanDevice != null)
                {
                    ScanDevice.StopScan();
                }

                if (scanTimer == null)
                {
                    return;
                }
                scanTimer.Enabled = false;
                scanTimer.Stop();
                scanTimer = null;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Needs ScanDevice to be set. The timer is disabled but kept, so ResumeScan can re-enable
        /// it. isPaused also makes sw_DoWork return early and stops the result handlers from
        /// restarting the timer.
        /// </summary>
        public void PauseScan()
        {
            ScanDevice.PauseScan();
            isPaused = true;
            if (scanTimer == null)
            {
                return;
            }
            scanTimer.Enabled = false;
        }

        /// <summary>
        /// Re-enables the timer and runs one scan right away instead of waiting a full interval.
        /// When no timer exists yet, as for a Linux device that has not connected, only the device
        /// is resumed.
        /// </summary>
        public void ResumeScan()
        {
            ScanDevice.ResumeScan();
            isPaused = false;
            if (scanTimer == null)
            {
                return;
            }
            scanTimer.Enabled = true;
            scanTimerElapsed(null, null);
        }

        #region BackgroundWorker
        /// <summary>
        /// One worker serves every tick, so only one DoWork runs at a time and overlapping ticks
        /// are refused by RunWorkerAsync.
        /// </summary>
        private BackgroundWorker scanWorker = new BackgroundWorker();

        /// <summary>
        /// Runs on a worker thread. It stops the timer first, so no tick fires while this scan is
        /// out; the timer is restarted by GetAps_DidCollectScanResultsEvent or by the SSH
        /// scan-completed event. When paused it returns early and leaves the timer stopped.
        /// </summary>
        private void sw_DoWork(object sender, DoWorkEventArgs e)
        {
            GetAPInfo getAps;
            try
            {
                scanTimer.Stop();
                if (isPaused)
                {
                    return;
                }

                ScanDeviceType deviceType = ScanDevice.DeviceType;
                if (deviceType == ScanDeviceType.Linux)
                {
                    // The previous importer's handlers are detached before it is replaced, so
                    // events it still raises no longer reach this manager.
                    if (packetImporter != null)
                    {
                        packetImporter.FinishedLoadingNetworksFromPCAPEvent -= new PcapImporter.FinishedLoadingNetworksFromPCAP(PacketImporter_FinishedLoadingNetworksFromPCAPEvent);
                        packetImporter.FoundNetworksFromPCAPEvent -= new PcapImporter.FoundNetworksFromPCAP(PacketImporter_FoundNetworksFromPCAPEvent);
                    }
                    packetImporter = new PcapImporter();
                    packetImporter.FinishedLoadingNetworksFromPCAPEvent += new PcapImporter.FinishedLoadingNetworksFromPCAP(PacketImporter_FinishedLoadingNetworksFromPCAPEvent);
                    packetImporter.FoundNetworksFromPCAPEvent += new PcapImporter.FoundNetworksFromPCAP(PacketImporter_FoundNetworksFromPCAPEvent);
                    // Results for this path reach the manager through the SSH packet events
                    // handled in ScanDevice_PublishScanEventAlert.
                    ScanDevice.Scan();
                }
                else
                {
                    // Each tick gets a new GetAPInfo with its results event hooked. The collection
                    // itself is queued on a task after a 10 ms delay, so DoWork returns and the
                    // worker completes before the results arrive.
                    getAps = new GetAPInfo();
                    getAps.DidCollectScanResultsEvent += new GetAPInfo.DidCollectScanResults(GetAps_DidCollectScanResultsEvent);
                    Task.Delay(10).ContinueWith(t => getAps.GetWirelessInfo(ScanDevice));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error at mainForm - In Method bw_dowork:" + ex.Message);
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Results that arrive after StopScan are dropped. Otherwise the timer stopped in sw_DoWork
        /// is restarted, unless the scan is paused, and the list is forwarded to subscribers.
        /// </summary>
        private void GetAps_DidCollectScanResultsEvent(LinkedList<WirelessAPInfo> aps)
        {
            if (isScanning)
            {
                if (scanTimer != null && !isPaused && isScanning)
                {
                    scanTimer.Start();
                }
                ScanDidFinishedEvent.Invoke(aps);
            }
        }

        private void sw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private void sw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ScanDeviceType deviceType = ScanDevice.DeviceType;
        }

        #endregion

        #region 2.4/5/6/ GHz

        /// <summary>
        /// Returns one edge of a 2.4 GHz network's span. The base is 2401 + 5 × (channel − 1), then
        /// shifted by point and width; points 0 and 1 form the lower pair and 2 and 3 the upper
        /// pair. Empty inputs default to channel 1, offset 0, width 20. Example: channel 6, offset
        /// 0, width 20 gives 2426 for point 0 and 2446 for point 2, and width 40 raises point 2 to
        /// 2466.
        /// </summary>
        public double dataCalculationForTwoPointFourGH(string channel, string channel_offset, string channel_width, int point)
        {
            if (string.IsNullOrEmpty(channel))
            {
                channel = "1";
            }
            if (string.IsNullOrEmpty(channel_offset))
            {
                channel_offset = "0";
            }
            if (string.IsNullOrEmpty(channel_width))
            {
                channel_width = "20";
            }
            // Convert.ToInt32 throws FormatException on text that is not a number; nothing here
            // catches it, so the exception reaches the caller.
            int num = Convert.ToInt32(channel);
            int num2 = Convert.ToInt32(channel_offset);
            int num3 = Convert.ToInt32(channel_width);
            int num4 = 2401;
            int num5 = -1;
            int num6 = num4 + 5 * (num + num5);
            // An offset of -1 lowers the lower points by a width-dependent amount and raises the
            // upper points by a fixed amount whatever the width. Example: channel 6, offset -1,
            // width 40 gives 2426 − 20 = 2406 for point 0 and 2446 for point 2. Any other offset
            // takes the later branches, where point 0 stays at the base and only the upper points
            // grow with width.
            if (num2 == -1)
            {
                if (point == 0)
                {
                    if (num3 == 40)
                    {
                        num6 -= 20;
                    }
                    if (num3 == 80)
                    {
                        num6 -= 44;
                    }
                }
                else if (point == 1)
                {
                    if (num3 == 40)
                    {
                        num6 -= 18;
                    }
                    if (num3 == 80)
                    {
                        num6 -= 40;
                    }
                }
                else if (point == 2)
                {
                    num6 += 20;
                }
                else if (point == 3)
                {
                    num6 += 22;
                }
            }
            else if (point == 0)
            {
                if (num3 == 40)
                {
                }
            }
            else if (point == 1)
            {
                num6 += 2;
            }
            else if (point == 2)
            {
                num6 += 20;
                if (num3 == 40)
                {
                    num6 += 20;
                }
                if (num3 == 80)
                {
                    num6 += 40;
                }
            }
            else if (point == 3)
            {
                num6 += 22;
                if (num3 == 40)
                {
                    num6 += 20;
                }
                if (num3 == 80)
                {
                    num6 += 44;
                }
            }
            // The result is always a whole number, returned as double.
            return Convert.ToDouble(num6);
        }

        /// <summary>
        /// Returns one edge of a 5 or 6 GHz network's span and, while FirstChannel is still -1 as
        /// SetupChannelFrequencies leaves it, fills FirstChannel, LastChannel, AllChannelsList and
        /// AllChannelsText on the WirelessAPInfo. Points 0 and 1 are the lower edge and 2 and 3 the
        /// upper edge. Any exception is logged and num is returned, which is 0 unless the final
        /// branch already set it.
        /// </summary>
        public double dataCalculationForFiveGHz(WirelessAPInfo ap, int point)
        {
            double num = 0.0;
            try
            {
                // Picks the channel number that anchors the span. With no segments and width 40,
                // the channel moves two toward the offset; with no segments and any other width,
                // the channel itself is used; when both segments are set, the smaller one is used.
                // Example: channel 36, offset 1, width 40 gives 38.
                int channelSegmentZero = ap.ChannelSegmentZero;
                if (ap.ChannelSegmentZero == 0 && ap.ChannelSegmentOne == 0 && ap.ChannelWidth.Equals("40"))
                {
                    channelSegmentZero = Convert.ToInt32(ap.Channel);
                    if (ap.ChannelOffset.Equals("1"))
                        channelSegmentZero += 2;
                    else if (ap.ChannelOffset.Equals("-1"))
                        channelSegmentZero -= 2;
                }
                else if (ap.ChannelSegmentZero == 0 && ap.ChannelSegmentOne == 0)
                {
                    channelSegmentZero = Convert.ToInt32(ap.Channel);
                }
                else if (ap.ChannelSegmentZero > ap.ChannelSegmentOne && ap.ChannelSegmentOne != 0)
                {
                    channelSegmentZero = ap.ChannelSegmentOne;
                }

                int num2 = channelSegmentZero;
                int num3 = Convert.ToInt32(ap.ChannelWidth);
                int startFrequency = 5000;
                Dictionary<int, int> frequencyToChannelMapping = new Dictionary<int, int>();

                // A ChannelBand above 5 switches to the 6 GHz start frequency and channel table
                // from WFSUtils; otherwise the base is 5000 with the 5 GHz table.
                if (ap.ChannelBand > 5)
                {
                    startFrequency = WFSUtils.SIX_GHz_START_FREQUENCY;
                    frequencyToChannelMapping = WFSUtils.GetSixGHzFrequencyToChannelMappings();
                }
                else
                {
                    frequencyToChannelMapping = WFSUtils.Get5GHzFrequencyToChannelMapping();
                }

                // Centre used by the final path; for the example above, 5000 + 5 × 38 = 5190.
                int num4 = startFrequency + 5 * num2;

                // Handles 6GHz - two segments at least 160 or at most 320
                if (ap.ChannelBand == 6 &&
                    ap.ChannelSegmentZero != 0 &&
                    ap.ChannelSegmentOne != 0 &&
                    (ap.OriginalChannelWidth == 160 || ap.OriginalChannelWidth == 320))
                {
                    _logger.Debug("For network 6GHz: " + ap.SSID + "/" + ap.ChannelWidth + "MHz ChannelSegmentZero: " + ap.ChannelSegmentZero + ", ChannelSegmentOne: " + ap.ChannelSegmentOne + " oriCh: " + ap.OriginalChannel + ", origChWid: " + ap.OriginalChannelWidth);
                    // Centres the span on ChannelSegmentOne and extends OriginalChannelWidth / 2
                    // on each side. Point 0 is the lower edge and point 1 one above it; point 3 is
                    // the upper edge and point 2 one below it.
                    num2 = ap.ChannelSegmentOne;
                    if (point == 0 || point == 1)
                    {
                        int startFreq = startFrequency + 5 * num2;
                        int channel160WidthStartFrequency = startFreq - ap.OriginalChannelWidth / 2;
                        int channel160WidthEndFrequency = startFreq + ap.OriginalChannelWidth / 2;

                        num4 = channel160WidthStartFrequency;

                        if (ap.FirstChannel == -1)
                        {
                            List<int> set1 = getBeforeChannelsList(frequencyToChannelMapping, channel160WidthStartFrequency, startFreq);
                            List<int> set2 = getBeforeChannelsList(frequencyToChannelMapping, startFreq, channel160WidthEndFrequency);

                            // First and Last throw on an empty list, and the outer catch then
                            // returns 0; LastChannel is capped at OriginalChannel.
                            ap.FirstChannel = set1.First();
                            ap.LastChannel = set2.Last();
                            if (ap.LastChannel > ap.OriginalChannel)
                            {
                                ap.LastChannel = ap.OriginalChannel;
                            }

                            set1.AddRange(set2);
                            ap.AllChannelsList = set1;
                            ap.AllChannelsText = string.Join(", ", set1);
                            FormatAllChannelsText(ap);
                        }

                        if (point == 1)
                        {
                            num4 += 1;
                        }
                        return (double)num4;
                    }
                    else if (point == 2 || point == 3)
                    {
                        num4 = startFrequency + 5 * num2 + ap.OriginalChannelWidth / 2;
                        if (point == 2)
                        {
                            num4 -= 1;
                        }
                        return (double)num4;
                    }
                }
                // Handles 160MHz on 5GHz - two segments at least 80 and at most 160
                else if (ap.ChannelBand == 5 && ap.ChannelSegmentZero != 0 && ap.ChannelSegmentOne != 0
                        && ap.OriginalChannelWidth == 160)
                {
                    // Orders the two segments so num2 is the smaller. It first tries the 80 below
                    // that segment's frequency and, if that does not hold exactly four table
                    // channels, retries with the larger segment. Example: segments 50 and 42 give
                    // num2 = 42, searching 5130 up to but not including 5210.
                    num2 = ap.ChannelSegmentZero;
                    int sequenceTwo = ap.ChannelSegmentOne;
                    if (ap.ChannelSegmentZero > ap.ChannelSegmentOne)
                    {
                        num2 = ap.ChannelSegmentOne;
                        sequenceTwo = ap.ChannelSegmentZero;
                    }

                    int start = startFrequency + 5 * num2 - 80;
                    int end = startFrequency + 5 * num2;
                    List<int> set1 = new List<int>();
                    if (ap.FirstChannel == -1)
                    {
                        // 2 iterations, first one for 1st seg.
                        for (int i = 0; i <= 1; i++)
                        {
                            set1 = getBeforeChannelsList(frequencyToChannelMapping, start, end);
                            // If number of channels are not 4, try the other segment
                            if (set1.Count != 4)
                            {
                                _logger.Debug("Can't find valid channels using segment: " + num2 + " going to try - " + sequenceTwo);
                                ap.FirstChannel = -1;
                                set1 = new List<int>();
                                num2 = sequenceTwo;
                                start = startFrequency + 5 * num2 - 80;
                                end = startFrequency + 5 * num2;
                            }
                            else
                            {
                                ap.FirstChannel = set1.First();
                                // With four lower channels found, the 80 above the same segment
                                // are searched, for example 5210 up to 5290, and appended.
                                start = startFrequency + 5 * num2;
                                end = startFrequency + 5 * num2 + 80;
                                List<int> set2 = getBeforeChannelsList(frequencyToChannelMapping, start, end);
                                if (ap.LastChannel == -1)
                                {
                                    ap.LastChannel = set2.Last();
                                    // On this path LastChannel is raised to at least
                                    // OriginalChannel.
                                    if (ap.LastChannel < ap.OriginalChannel)
                                    {
                                        ap.LastChannel = ap.OriginalChannel;
                                    }
                                }

                                set1.AddRange(set2);
                                ap.AllChannelsList = set1;
                                ap.AllChannelsText = string.Join(", ", set1);
                                FormatAllChannelsText(ap);
                            }
                            _logger.Debug("Found channels are - " + ap.AllChannelsText + ", firstChannel: " + ap.FirstChannel + "(" + (startFrequency + 5 * ap.FirstChannel) + "), lastChannel: " + ap.LastChannel + "(" + (startFrequency + 5 * ap.LastChannel) + ")");
                            // Stops after the first segment that produced channels, so the second
                            // pass runs only when the first failed.
                            if (ap.FirstChannel != -1)
                            {
                                break;
                            }
                        }
                    }

                    // Edges are the first and last channel frequencies widened by 10. Example:
                    // FirstChannel 36 gives 5170 for point 0 and 5169 for point 1; LastChannel 64
                    // gives 5330 for point 3 and 5329 for point 2.
                    if (point == 0 || point == 1)
                    {
                        num4 = startFrequency + 5 * ap.FirstChannel - 10;
                        if (point == 1)
                        {
                            num4 -= 1;
                        }
                        return (double)num4;
                    }
                    else
                    {
                        num4 = startFrequency + 5 * ap.LastChannel + 10;
                        if (point == 2)
                        {
                            num4 -= 1;
                        }
                        return (double)num4;
                    }

                }

                // Either 20 or 40Mhz, or a 5GHz single channel starting from bw / 2 before.

                if (point == 0 || point == 1)
                {
                    // The lower edge is the centre minus half the width: channel 36 at width 20
                    // gives 5180 − 10 = 5170, and 5171 for point 1.
                    int b = num4;
                    num4 -= num3 / 2;
                    num = (double)num4;
                    if (point == 1)
                    {
                        num += 1.0;
                    }

                    // A 20-wide channel covers only itself; setting FirstChannel here makes the
                    // list search below skip.
                    if (num3 == 20)
                    {
                        ap.FirstChannel = ap.OriginalChannel;
                        ap.AllChannelsText = ap.OriginalChannel + "";
                    }

                    if (ap.FirstChannel == -1)
                    {
                        // Searches the lower half, from the edge up to the centre, and the upper
                        // half, from the centre up to centre + half width. When the lower half
                        // finds nothing, the first upper channel becomes FirstChannel. Example:
                        // centre 5190 and width 40 search 5170–5185 and 5190–5205.
                        List<int> set1 = getBeforeChannelsList(frequencyToChannelMapping, num4, b);
                        List<int> set2 = getBeforeChannelsList(frequencyToChannelMapping, b, b + num3 / 2);
                        if (set1.Count > 0)
                        {
                            ap.FirstChannel = set1.First();
                        }
                        if (set2.Count > 0)
                        {
                            ap.LastChannel = set2.Last();
                        }

                        if (ap.FirstChannel == -1 && set2.Count > 0)
                        {
                            ap.FirstChannel = set2.First();
                        }

                        // LastChannel is capped at OriginalChannel on this path.
                        if (ap.LastChannel > ap.OriginalChannel)
                        {
                            ap.LastChannel = ap.OriginalChannel;
                        }

                        set1.AddRange(set2);
                        ap.AllChannelsList = set1;
                        ap.AllChannelsText = string.Join(", ", set1);
                        FormatAllChannelsText(ap);
                    }

                }
                else if (point == 3 || point == 2)
                {
                    // The upper edge is the centre plus half the width, minus 1 for point 2: 5190
                    // + 20 gives 5210 for point 3 and 5209 for point 2. This branch leaves the
                    // channel fields as they are.
                    num4 += num3 / 2;
                    num = (double)num4;
                    if (point == 2)
                    {
                        num -= 1.0;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            return num;
        }

        /// <summary>
        /// Wraps the first textual match of OriginalChannel in AllChannelsText in double quotes;
        /// Regex.Escape makes the number match literally. Example: OriginalChannel 40 turns 36, 40,
        /// 44 into 36, "40", 44.
        /// </summary>
        private static void FormatAllChannelsText(WirelessAPInfo ap)
        {
            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape(ap.OriginalChannel + ""));
            string replaced = rgx.Replace(ap.AllChannelsText, "\"" + ap.OriginalChannel + "\"", 1);
            ap.AllChannelsText = replaced;
        }

        /// <summary>
        /// Resets the graph points and channel range, then asks the band's calculator for the lower
        /// edge (point 0) and upper edge (point 2), adding 1 to each to make four points. Bands
        /// below 3 use the 2.4 GHz formula. Resetting FirstChannel and LastChannel to -1 is what
        /// lets dataCalculationForFiveGHz rebuild the channel lists on its point 0 call. Example:
        /// channel 36 at width 20 yields 5170, 5171, 5209, 5210.
        /// </summary>
        public void SetupChannelFrequencies(WirelessAPInfo info)
        {
            info.AllGraphPoints.Clear();
            info.FirstChannel = -1;
            info.LastChannel = -1;
            if (info.ChannelBand < 3)
            {
                //Calc_Data_2_4GHz
                double num5 = dataCalculationForTwoPointFourGH(info.Channel, info.ChannelOffset, info.ChannelWidth, 0);
                double num6 = num5 + 1.0;
                double num7 = dataCalculationForTwoPointFourGH(info.Channel, info.ChannelOffset, info.ChannelWidth, 2);
                double num8 = num7 + 1.0;
                info.AllGraphPoints.Add((int)num5);
                info.AllGraphPoints.Add((int)num6);
                info.AllGraphPoints.Add((int)num7);
                info.AllGraphPoints.Add((int)num8);
            }
            else
            {
                //Calc_Data_5GHz_6GHz
                double num9 = dataCalculationForFiveGHz(info, 0);
                double num10 = num9 + 1.0;
                double num11 = dataCalculationForFiveGHz(info, 2);
                double num12 = num11 + 1.0;
                info.AllGraphPoints.Add((int)num9);
                info.AllGraphPoints.Add((int)num10);
                info.AllGraphPoints.Add((int)num11);
                info.AllGraphPoints.Add((int)num12);
            }
            // Start and end are the outer two of the four points.
            info.StartFrequency = info.AllGraphPoints[0];
            info.EndFrequency = info.AllGraphPoints[3];
        }

        /// <summary>
        /// Steps from startFreq up to but not including endFreq in steps of 5 and collects the
        /// channel for each frequency found in the map, so the list comes out in ascending
        /// frequency order. Returns an empty list when startFreq is not below endFreq or when
        /// nothing matches.
        /// </summary>
        public List<int> getBeforeChannelsList(Dictionary<int, int> frquencyToChannelMapping, int startFreq, int endFreq)
        {
            List<int> list = new List<int>();
            while (startFreq < endFreq)
            {
                if (frquencyToChannelMapping.ContainsKey(startFreq))
                {
                    list.Add(frquencyToChannelMapping[startFreq]);
                }
                startFreq += 5;
            }
            return list;
        }
        #endregion

        /// <summary>
        /// Builds the device list from each local WLAN interface, followed by the SSH devices
        /// stored in the database. An interface that throws while being converted is logged and
        /// left out, and the rest are still added. The WLAN handle is closed and database cleanup
        /// runs before the list is returned.
        /// </summary>
        public List<ScanDevice> GetAllScanDevices()
        {
            WiFiScanner.Classes.Database.DBUtils dBUtils = new WiFiScanner.Classes.Database.DBUtils(WiFiScanner.Classes.Utils.CommonApplicationData.Instance.DatabaseFilePath);
            List<ScanDevice> list = new List<ScanDevice>();
            List<ScanDevice> allSSHDevices = dBUtils.GetAllSSHDevices();
            WlanClient wlanClient = new WlanClient();
            foreach (WlanClient.WlanInterface wlanInterface in wlanClient.Interfaces)
            {
                try
                {
                    // Each local adapter becomes a ScanDevice whose friendly and control-panel
                    // names both come from its interface name.
                    ScanDevice scanDevice = new ScanDevice("System WiFi Interface");
                    scanDevice.UserFriendlyName = wlanInterface.InterfaceName.ToString();
                    scanDevice.DeviceControlPanelName = wlanInterface.InterfaceName.ToString();
                    scanDevice.Description = wlanInterface.InterfaceDescription.ToString();

                    list.Add(scanDevice);
                    _logger.Debug("Adapter is: " + wlanInterface.InterfaceName + " , State: " + wlanInterface.InterfaceState + " description: " + wlanInterface.InterfaceDescription + " , " + wlanInterface.GetType());
                }
                catch (Exception exc)
                {
                    _logger.Error("Can't add system adapter to scan devices list: ", exc);
                }
            }
            wlanClient.closeHandle();
            list.AddRange(allSSHDevices);
            dBUtils.PerformCleanup();
            return list;
        }
    }
}
