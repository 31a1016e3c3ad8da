/*
 * Scans for nearby wireless access points through the computer's wireless adapters and reports
 * each result list through DidFinishPassiveScanEvent. One shared instance holds all state.
 * GetWiFiScanResults either replays cached data or calls PerformScan, and PerformScan gets its
 * list from GetNetworksFromNIC. StartContinuousScanning runs PerformScan in a loop every two
 * seconds and starts PlayBeep on its own thread; StopContinuousScanning ends both and empties the
 * cache. GetNetworksFromNIC applies the survey tab's SSID, BSSID and channel filters, fills the
 * ScannedData cache keyed by upper-case BSSID, and updates lastRSSIValue, which PlayBeep reads to
 * decide whether to beep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WiFiScanner.SurveyTab;
using WIFiScanner;

namespace WiFiScanner.Classes.wlan
{
    /// <summary>
    /// Class which will help us to run scanning in passive mode.
    /// </summary>
    public class PassiveWiFiScanningHelper
    {
        /// <summary>
        /// Log4NET logger
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger
           (typeof(PassiveWiFiScanningHelper));

        /// <summary>
        /// Instance of PassiveWiFiScanningHelper class, member is private.
        /// </summary>
        private static PassiveWiFiScanningHelper _instance;

        /// <summary>
        /// Member variable told us is continuous scanning is enabled or not.
        /// </summary>
        private bool ContinuousScanningEnabled = false;

        /// <summary>
        /// Flag which tell us that is scanning is in progress or not.
        /// </summary>
        private bool isScanning = false;

        /// <summary>
        /// Guards the check and set of isScanning.
        /// </summary>
        private readonly object scanLock = new object();

        /// <summary>
        /// Incremented on each start, so only the latest continuous loop keeps running.
        /// </summary>
        private int scanGeneration = 0;

        /// <summary>
        /// Initialize the BeepThread.
        /// </summary>
        Thread beepThread = null;

        /// <summary>
        /// Accessor method of PassiveWiFiScanningHelper class.
        /// </summary>
        public static PassiveWiFiScanningHelper Instance
        {
            get
            {
                //Create instance only if needed else return a existing instance.
                if (_instance == null)
                {
                    // Only the first read creates the instance; every later read returns the same
                    // object, so all callers share the cache, flags and event subscribers below.
                    _instance = new PassiveWiFiScanningHelper();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Private constructor. Singleton pattern will not allow us to create instance of this class
        /// from outside of Class.
        /// </summary>
        private PassiveWiFiScanningHelper()
        {

        }

        /// <summary>
        /// Delegate to get notified after WiFi scan is finish.
        /// </summary>
        /// <param name="aps">List of AP's found after scanning.</param>
        public delegate void DidFinishPassiveScan(LinkedList<WirelessAPInfo> aps);

        /// <summary>
        /// This event we will get called when passive scanning is finished and new updated
        /// results are found in scan.
        /// </summary>
        public event DidFinishPassiveScan DidFinishPassiveScanEvent = delegate
        {
            //New event is created for passive scanning, so we will get notified when scan is finished.
        };

        /// <summary>
        /// Cache for already scanned data (holds existing scanned data) 
        /// </summary>
        private Dictionary<string, WirelessAPInfo> ScannedData = new Dictionary<string, WirelessAPInfo>();

        /// <summary>
        /// Flag - to whether print cached result or with actual scanned results.
        /// </summary>
        private bool sendResults = true;

        /// <summary>
        /// Interval (milliseconds) between beeps.
        /// </summary>
        private int BeepInterval = 300;

        /// <summary>
        /// RSSI value of current network which is being tracked.
        /// </summary>
        private int lastRSSIValue = -1;

        /// <summary>
        /// This members holds the list of last scanned networks.
        /// </summary>
        private LinkedList<WirelessAPInfo> lastScannedNetworks = new LinkedList<WirelessAPInfo>();

        /// <summary>
        /// Selected scan device by user.
        /// </summary>
        public ScanDevice ScanDevice { get; set; }

        /// <summary>
        /// Private variable told us that is filtering enabled or not.
        /// </summary>
        private bool IsFilterApplied { get; set; }

        /// <summary>
        /// This method will be get wireless scan results, 
        /// if continuous scanning is not in progress then it will perform fresh scanning,
        /// if continuous scanning is in progress then it will return cached data.
        /// </summary>
        public void GetWiFiScanResults()
        {
            //Perform cached results if situation is useful.
            if (this.ContinuousScanningEnabled && ScannedData.Count > 0)
            {
                // With a filter on, lastScannedNetworks holds the filtered list from the most
                // recent PerformScan. Without one, the cache is replayed, which holds every access
                // point seen since continuous scanning started, each with the values from its
                // latest sighting.
                if (IsFilterApplied)
                {
                    //If filter is applied, display filtered results only.
                    DidFinishPassiveScanEvent(lastScannedNetworks);
                }
                else
                {
                    //Get all the scanned results.
                    List<WirelessAPInfo> lastScannedResult;
                    lock (ScannedData)
                    {
                        lastScannedResult = ScannedData.Values.ToList();
                    }

                    //Convert result type to LinkedList.
                    DidFinishPassiveScanEvent(new LinkedList<WirelessAPInfo>(lastScannedResult));
                }

                //Assign send results as false, so next time onwards we will use cached values only
                //untill passive scanning is finished.
                this.sendResults = false;
            }
            else
            {
                //Perform fresh scan, and update results along with cache.
                this.sendResults = true;
                // Reached when continuous scanning is off or nothing is cached yet. With
                // sendResults set, PerformScan raises the event once, unless a scan is already
                // running, in which case it returns without scanning or raising anything.
                this.PerformScan();
            }
        }

        /// <summary>
        /// This method will be called by UI layer when stop button for passive scanning
        /// is clicked. It will stop currently running thread to perform scanning.
        /// </summary>
        public void StopContinuousScanning()
        {
            //We no more required cached results.
            this.sendResults = false;

            //This flag will be used in a while loop to perform scanning.
            this.ContinuousScanningEnabled = false;

            //Clear all existing cached values.
            lock (ScannedData)
            {
                ScannedData.Clear();
            }

            //If any beep thread is already there, stop it.
            if (beepThread != null)
            {
                // Abort raises ThreadAbortException inside PlayBeep, where its catch logs it; any
                // exception from Abort itself is ignored here.
                try
                {
                    beepThread.Abort();
                }
                catch (System.Exception) { }
            }
            // Cleared so that the next StartContinuousScanning creates a fresh beep thread.
            beepThread = null;
        }

        /// <summary>
        /// This method will be called when passive scanning to be performed.
        /// </summary>
        public void StartContinuousScanning()
        {
            //Assign flag so, passive scans will continue to scan.
            this.ContinuousScanningEnabled = true;
            int generation = Interlocked.Increment(ref this.scanGeneration);

            //Create a task so, UI will not be hanged.
            Task.Delay(10).ContinueWith(t =>
            {
                // Runs on a thread-pool continuation after a 10 ms delay, so the caller returns at
                // once. Each pass sets sendResults so that PerformScan reports that pass's
                // results. The loop only sees ContinuousScanningEnabled turn false after the
                // current scan and sleep finish.
                try
                {
                    //Keep calling, till stop button is clicked.
                    while (this.ContinuousScanningEnabled && generation == Volatile.Read(ref this.scanGeneration))
                    {
                        //We need lastest result now.
                        this.sendResults = true;

                        //Perform scanning.
                        this.PerformScan();

                        try
                        {
                            // Each cycle lasts this 2000 ms pause plus the scan itself, which can
                            // wait up to about 2.9 s per adapter in GetNetworksFromNIC.
                            Thread.Sleep(2000);
                        }
                        catch
                        {
                            //Eat-up exception.
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Any exception that escapes PerformScan ends the loop here, and no further
                    // scans run from this task.
                    logger.Error("Continuous scanning aborted, reason is: " + ex);
                }
            });

            //Start a new thread.
            beepThread = new System.Threading.Thread(PlayBeep);
            // As a background thread it does not keep the process alive when the application
            // exits.
            beepThread.IsBackground = true;
            beepThread.Start();
        }

        /// <summary>
        /// This method will play beep sound, based on tracking BSSID's RSSI value.
        /// </summary>
        private void PlayBeep()
        {
            try
            {
                // The loop polls every 1000 ms while nothing is tracked, and every BeepInterval
                // (300 ms) while a BSSID is tracked.
                while (this.ContinuousScanningEnabled)
                {
                    //If BSSID of filter is empty, no need to play BIP sounds.
                    if (string.IsNullOrEmpty(SurveyTabViewModel.Instance.BSSIDOfFilter))
                    {
                        Thread.Sleep(1000);

                        continue;
                    }

                    // lastRSSIValue starts at -1 and changes only when GetNetworksFromNIC finds
                    // the tracked BSSID. Example: with a minimum of -70 and a last value of -80,
                    // it beeps at 800 Hz for 125 ms and then sleeps 300 ms, about one beep every
                    // 425 ms. At -60 it stays silent but still sleeps 300 ms.
                    if (lastRSSIValue < SurveyTabViewModel.Instance.MinimumRSSIForTracking)
                    {
                        if (SurveyTabViewModel.Instance.TrackBSSIDForPassive)
                            Console.Beep(800, 125);
                    }

                    // With tracking off, the check above never beeps and the loop idles at
                    // one-second intervals.
                    if (!SurveyTabViewModel.Instance.TrackBSSIDForPassive)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }

                    Thread.Sleep(BeepInterval);
                }
            }
            catch (Exception ex)
            {
                // The ThreadAbortException from StopContinuousScanning lands here and is logged.
                // The runtime rethrows it after the catch, so the thread ends.
                logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// In this method we will perform actual scanning and return the results.
        /// </summary>
        private void PerformScan()
        {
            // This guard makes a call that overlaps a running scan, such as one from
            // GetWiFiScanResults or ScanFilterStatusChanged during the loop, return with no scan
            // and no event.
            lock (scanLock)
            {
                if (isScanning)
                {
                    logger.Debug("Scanning is already in progress...");
                    return;
                }
                isScanning = true;
            }
            try
            {
                // When no device has been selected, the scan uses the computer's wireless adapters.
                var scanDeviceType = ScanDeviceType.NIC;

                if (this.ScanDevice != null)
                {
                    scanDeviceType = this.ScanDevice.DeviceType;
                }

                // For this device type nothing is scanned; lastScannedNetworks keeps its old contents
                // and no event is raised.
                if (scanDeviceType == ScanDeviceType.Linux)
                {
                    logger.Debug("Linux scanning support not yet implemented...");
                }
                else
                {
                    var foundNetworks = GetNetworksFromNIC();

                    logger.Debug("Finished wifi scanning for passive mode...");

                    // Replaced on every scan, so it holds the filtered list whenever filters are set,
                    // which is what GetWiFiScanResults replays.
                    lastScannedNetworks = foundNetworks;

                    // With a filter on, the event fires after every scan with a copy of the found
                    // list, whatever sendResults says. Otherwise it fires only when sendResults is
                    // set.
                    if (IsFilterApplied)
                    {
                        //If filter is applied, display filtered results only.
                        DidFinishPassiveScanEvent(new LinkedList<WirelessAPInfo>(foundNetworks));
                    }
                    else if (sendResults)
                    {
                        // Cleared so that a later PerformScan raises nothing until a caller sets the
                        // flag again; the continuous loop sets it again on every pass.
                        sendResults = false;

                        //Get all the scanned results.
                        List<WirelessAPInfo> lastScannedResult;
                        lock (ScannedData)
                        {
                            lastScannedResult = ScannedData.Values.ToList();
                        }

                        // The cache stays empty unless continuous scanning is on, because
                        // GetNetworksFromNIC fills it only then. A one-off scan therefore reports just
                        // what it found. During continuous scanning the cache, which already includes
                        // this scan's results, is reported instead.
                        if (ScannedData.Count == 0)
                        {
                            //Convert result type to LinkedList.
                            DidFinishPassiveScanEvent(new LinkedList<WirelessAPInfo>(foundNetworks));
                        }
                        else
                        {
                            //Convert result type to LinkedList.
                            DidFinishPassiveScanEvent(new LinkedList<WirelessAPInfo>(lastScannedResult));
                        }
                    }
                }
            }
            finally
            {
                // Reset once the results have been delivered, so the next call can scan.
                isScanning = false;
            }
        }

        /// <summary>
        /// Perform wifi scanning and returns results.
        /// </summary>
        /// <returns>List of APs found after scanning.</returns>
        private LinkedList<WirelessAPInfo> GetNetworksFromNIC()
        {
            //Initiate wlan client, so we can get list of NIC attached to computer.
            var wlanClient = new WlanClient();

            //Scanning timeout, as we can't wait indefinite, we will wait maximum for 3 seconds
            //To get results from scanning done by NIC.
            int SCANNING_TIME_OUT = 3000;//3 secs.

            //Prepare a list of found APs.
            LinkedList<WirelessAPInfo> foundNetworks = new LinkedList<WirelessAPInfo>();

            // A failure while listing the adapters is logged, and whatever was already gathered is
            // still returned.
            try
            {
                //Iterate through each NIC available on Computer.
                foreach (WlanClient.WlanInterface iface in wlanClient.Interfaces)
                {
                    // Each adapter has its own try, so a failure on one is logged and the
                    // remaining adapters are still scanned.
                    try
                    {
                        //No network connection available or NIC not device and having state down
                        //will be ignore.
                        if (iface.InterfaceState == Wlan.WlanInterfaceState.NotReady)
                            continue;

                        //If selected NIC (Scan Device) is not set, check with all sources.
                        if (this.ScanDevice != null &&
                            !ScanDevice.DeviceControlPanelName.Equals(iface.InterfaceName.ToString()))
                            continue;

                        //Initiate scanning,99% we could get results immediately and faster.
                        iface.Scan();

                        //Wait for scanning results.
                        int waitTime = 100;

                        // waitTime starts at 100 and grows by 100 after each 100 ms sleep. The
                        // wait ends when getDoneScanning reports true or when waitTime reaches
                        // 3000, after at most 29 sleeps (about 2.9 s). The lists below are read
                        // either way.
                        while (!wlanClient.getDoneScanning() && SCANNING_TIME_OUT > waitTime)
                        {
                            //We will wait for 0.1 second and check for results.
                            Thread.Sleep(100);
                            waitTime += 100;
                            if (SCANNING_TIME_OUT <= waitTime)
                                break;
                        }

                        //Get BSS List.
                        var networkBSSList = iface.GetNetworkBssList();

                        //Get available networks.
                        var availableNetworks = iface.GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags.IncludeAllManualHiddenProfiles);

                        // Logs the filter values once per adapter, before its entries are
                        // processed.
                        logger.Debug("SSID Filter: " + SurveyTabViewModel.Instance.SSIDOfFilter +
                            ", BSSID: " + SurveyTabViewModel.Instance.BSSIDOfFilter + ", Channel: " + SurveyTabViewModel.Instance.ChannelOfFilter);

                        //Iterate and find BSSID for each network found after scanning.
                        foreach (var network in networkBSSList)
                        {
                            // An entry that throws while being read is logged and skipped; the
                            // rest of the list is still processed.
                            try
                            {
                                WirelessAPInfo wlan = new WirelessAPInfo();
                                var result = WFSUtils.GetStringForSSID(network.BaseEntry.dot11Ssid);
                                // An empty SSID is shown as "[Hidden]". The SSID filter below
                                // tests this text, so a filter such as "hid" matches hidden
                                // networks.
                                if (String.IsNullOrEmpty(result))
                                {
                                    wlan.SSID = "[Hidden]";
                                }
                                else
                                {
                                    wlan.SSID = result;
                                }

                                //If SSID filter is set, ignore rest.
                                if (!string.IsNullOrEmpty(SurveyTabViewModel.Instance.SSIDOfFilter)
                                    && !wlan.SSID.ToLower().Contains(SurveyTabViewModel.Instance.SSIDOfFilter.ToLower()))
                                    continue;

                                // The address text is built from the raw BSSID bytes. The BSSID
                                // filter, the tracking check and the cache key all use this text.
                                byte[] macAddr = network.BaseEntry.dot11Bssid;
                                var bssid = WFSUtils.CovertBytesToMacAddress(macAddr);
                                wlan.BSSID = bssid;

                                //If BSSID filter is set, ignore rest.
                                if (!string.IsNullOrEmpty(SurveyTabViewModel.Instance.BSSIDOfFilter)
                                    && !SurveyTabViewModel.Instance.BSSIDOfFilter.ToLower().Contains(wlan.BSSID.ToLower()))
                                    continue;

                                // A positive reading is reported as 0, so the RSSI is never above
                                // zero.
                                if (network.BaseEntry.rssi > 0)
                                {
                                    wlan.RSSI = 0.ToString();
                                }
                                else
                                {
                                    wlan.RSSI = network.BaseEntry.rssi.ToString();
                                }

                                //This below flag (isBSSIDBeingTracked) is to find network which is being tracked for passive scanning.
                                bool isBSSIDBeingTracked = false;
                                // This test is the same as the BSSID filter above, so whenever a
                                // BSSID filter is set, every entry that reaches this point is the
                                // tracked one. Its RSSI is recorded before the channel filter
                                // runs, so the beep level updates even if the channel filter then
                                // drops the entry.
                                if (!string.IsNullOrEmpty(SurveyTabViewModel.Instance.BSSIDOfFilter)
                                    && SurveyTabViewModel.Instance.BSSIDOfFilter.ToLower().Contains
                                    (wlan.BSSID.ToLower()))
                                {
                                    lastRSSIValue = Convert.ToInt32(wlan.RSSI);
                                    isBSSIDBeingTracked = true;
                                }

                                //Let us find channel number.
                                wlan.Channel = WirelessInfo.ConvertToChannel(network.BaseEntry.chCenterFrequency);

                                //if channel filter is set, ignore rest.
                                if (!string.IsNullOrEmpty(SurveyTabViewModel.Instance.ChannelOfFilter))
                                {
                                    // The channel filter must equal the computed channel exactly
                                    // after lower-casing; a null channel is compared as an empty
                                    // string and never matches a non-empty filter.
                                    if (!SurveyTabViewModel.Instance.ChannelOfFilter.ToLower().Equals(wlan.Channel ?? ""))
                                        continue;
                                }
                                wlan.ChannelBand = WirelessInfo.GetChannelBand(network.BaseEntry.chCenterFrequency);
                                // LastSeen is local time as text, and TimeInMillis holds the same
                                // moment as a number.
                                wlan.LastSeen = System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                                wlan.TimeInMillis = WFSUtils.CurrentTimeMillis();
                                foundNetworks.AddLast(wlan);

                                // Writing under the upper-case BSSID overwrites the same access
                                // point on each scan instead of adding a new entry. Entries stay
                                // until StopContinuousScanning clears the cache, even after an
                                // access point stops appearing.
                                if (ContinuousScanningEnabled)
                                {
                                    //Cached this results.
                                    lock (ScannedData)
                                    {
                                        ScannedData[bssid.ToUpper()] = wlan;
                                    }
                                }

                                // Once the tracked BSSID has been recorded, the rest of this
                                // adapter's list is skipped.
                                if (isBSSIDBeingTracked)
                                {
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                                logger.Debug("Unable to get scanned network details, network will be ignored...");
                            }
                        }

                        logger.Debug("Scanning finished (isContinuous: " + ContinuousScanningEnabled + ")"
                            + " and total results are - " + foundNetworks.Count +
                            ", with CachedNetwork count is: " + ScannedData.Count);
                    }
                    catch (Exception ex)
                    {
                        logger.Debug("Unable to wifi perform scanning on default NIC: " + ex.Message);
                    }
                }
            }
            catch (Exception ex1)
            {
                logger.Debug("Unable to perform scanning on default NIC: " + ex1.Message);
            }
            // Reached after both catch blocks, so the client handle is closed whether or not
            // scanning succeeded.
            wlanClient.closeHandle();
            return foundNetworks;
        }

        /// <summary>
        /// Method which gets called when user changed the filter status.
        /// </summary>
        /// <param name="filterApplied">true/false</param>
        public void ScanFilterStatusChanged(bool filterApplied)
        {
            // When filtering is turned off, only the flag changes. The next results come from the
            // continuous loop or from GetWiFiScanResults.
            this.IsFilterApplied = filterApplied;

            // When filtering is turned on, PerformScan runs at once, and because IsFilterApplied
            // is now set, it raises the event with the filtered list.
            if (filterApplied)
            {
                logger.Debug("User has enabled filtering, clearing existing cached data...");
            }
            else
            {
                logger.Debug("User has disabled filtering...");
                return;
            }

            //Perform filter sanning.
            PerformScan();
        }
    }
}
