/*
 * Evaluates the access point that is selected, or else the connected one, against the scanned
 * ap_info table, the scan grid's results and the AP's parsed information elements, and returns a
 * list of advice alerts. Each rule that matches asks GetAlertObject for the text stored under the
 * alert type's name in SuggestionsCache, with tokens such as $ssid filled in from the AP.
 * ProcessJSONContent fills that cache, first from the saved or embedded JSON on a background task
 * started 500 ms after Instance is first read, and again after each downloaded copy replaces the
 * saved file. Speed-test alerts are kept per BSSID in a static map and are appended at the end of
 * every evaluation.
 */
using System;
using log4net;
using System.Linq;
using System.Collections.Generic;
using WiFiScanner.Classes.models;
using System.Data.Entity;
using System.Data.SQLite;
using WiFiScanner.Classes.Utils;
using System.Text;
using Newtonsoft.Json;
using System.Net;

namespace WiFiScanner.Classes.Database.entity
{
    /// <summary>
    /// Process-wide singleton that holds the parsed suggestion texts, priorities and categories,
    /// runs the alert rules and keeps the speed-test alerts; the only way to get it is the Instance
    /// property.
    /// </summary>
    public class AlertsInfoDBHelper
    {
        /// <summary>
        /// Shared logger for rule counts, timing, download progress and parse failures.
        /// </summary>
        static readonly ILog logger = LogManager.GetLogger(typeof(AlertsInfoDBHelper));

        /// <summary>
        /// Base address of the online suggestions file; DownloadFileFromServer appends a random
        /// number after the v= parameter on every request, so no two requests use the same address.
        /// </summary>
        static string SUGGESTIONS_JSON_URL = "https://miretor.com/hubfs/downloads/json/suggestions.json?v=";

        /// <summary>
        /// Name of the saved suggestions file inside the application folder; it is joined to that
        /// folder to form suggestionsFilePath.
        /// </summary>
        static string filename = "suggestions.json";
        /// <summary>
        /// Placeholders that ReplaceTokensInText swaps for AP values, processed in this list order;
        /// a suggestion subtitle may contain any of them any number of times.
        /// </summary>
        static List<string> TokensList = new List<string>() { "$ssid", "$bssid", "$channel", "$width", "$band" };

        /// <summary>
        /// Temporary target of the download; the completion handler moves it over
        /// suggestionsFilePath, so the saved file only changes after a download finishes without
        /// error.
        /// </summary>
        private string downloadFilePath;
        /// <summary>
        /// Saved suggestions file; if it exists at start it is read in preference to the embedded
        /// resource.
        /// </summary>
        private string suggestionsFilePath;
        /// <summary>
        /// Backing field for Instance, set on first access and never reset.
        /// </summary>
        static private AlertsInfoDBHelper _instance;
        /// <summary>
        /// Suggestions keyed by their ID, which must equal an AlertTypes name because
        /// GetAlertObject looks alerts up by alertType.ToString(); null until the first parse, and
        /// replaced with a new dictionary on every parse.
        /// </summary>
        static Dictionary<string, Suggestion> SuggestionsCache;

        /// <summary>
        /// Guards SuggestionsCache and the other parsed caches while they are rebuilt or read.
        /// </summary>
        static readonly object SuggestionsLock = new object();

        /// <summary>
        /// Speed-test alerts keyed by BSSID, then by alert type, so each access point holds at most
        /// one alert of each type; the map is static and lasts for the life of the process.
        /// </summary>
        static Dictionary<string, Dictionary<AlertTypes, WFSAlert>> SpeedTestAlerts = new Dictionary<string, Dictionary<AlertTypes, WFSAlert>>();

        /// <summary>
        /// Signature of the handler that runs when a parse of suggestion JSON ends, whether it
        /// succeeded or not.
        /// </summary>
        public delegate void DidFinishSuggestionFileParsing();

        /// <summary>
        /// Lazy accessor; the first read runs the private constructor, and that schedules the
        /// delayed JSON load, so the texts are not ready at the moment the instance is returned.
        /// </summary>
        public static AlertsInfoDBHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AlertsInfoDBHelper();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Priority name to Priority, rebuilt from the suggestions' priority names on every parse.
        /// </summary>
        private Dictionary<string, Priority> PrioritesCache = new Dictionary<string, Priority>();
        /// <summary>
        /// Category filter list: "All" first, then each distinct non-blank suggestion category in
        /// the order first seen in the JSON.
        /// </summary>
        private List<string> AllCategories = new List<string>();
        /// <summary>
        /// Priority filter list: an "All" entry first, then the file's priorities in file order,
        /// skipping unnamed ones and repeated names.
        /// </summary>
        private List<Priority> AllPrioritiesListAsReceived = new List<Priority>();

        /// <summary>
        /// Starts with an empty handler, so the event can be raised without checking for
        /// subscribers; it is raised on whichever thread ran the parse, which can be a pool thread
        /// rather than the UI thread.
        /// </summary>
        public event DidFinishSuggestionFileParsing DidFinishSuggestionFileParsingEvent = () => { };
        /// <summary>
        /// Builds both file paths under the application folder, then loads the JSON on a pool task
        /// after a 500 ms delay, so construction returns at once and the getters return empty lists
        /// until that load runs.
        /// </summary>
        private AlertsInfoDBHelper()
        {
            downloadFilePath = CommonApplicationData.Instance.ApplicationFolderPath + "/suggestions_downloaded.json";
            suggestionsFilePath = CommonApplicationData.Instance.ApplicationFolderPath + "/" + filename;
            
            System.Threading.Tasks.Task.Delay(500).ContinueWith(x =>
            {
                LoadAndInitSuggestionsFromJSON();                
            });
        }

        /// <summary>
        /// Returns the current list object; each parse assigns a new list, so a reference taken
        /// earlier keeps the old contents and does not see later updates.
        /// </summary>
        public List<Priority> getAllPriorities()
        {
            return AllPrioritiesListAsReceived;
        }

        /// <summary>
        /// Returns the current category list object; like the priorities, it is replaced and not
        /// cleared on each parse, so callers should fetch it again after the parse event.
        /// </summary>
        public List<string> getAllCategories()
        {
            return AllCategories;
        }

        /// <summary>
        /// Empties ap_info, the table that the BandSteering, BSSID-block, LoadBalancing, channel,
        /// DFS and coverage rules in ExecuteFilter count rows from.
        /// </summary>
        public void CleanupScanTable()
        {
            string sql = "delete from ap_info";
            ExecuteBatchSQLs(sql);
        }

        /// <summary>
        /// Runs the given SQL text as a raw command in a fresh DBContext; any exception is logged
        /// and swallowed, so the caller gets no sign that the command failed.
        /// </summary>
        public void ExecuteBatchSQLs(string sqls)
        {
            try
            {
                var st = WFSUtils.CurrentTimeMillis();
                using (var p = new DBContext())
                {
                    p.Database.ExecuteSqlCommand(sqls);
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// Runs every rule in a fixed order against one AP, so the order of the returned alerts
        /// follows the order of the rules; each rule adds an alert only when GetAlertObject finds a
        /// suggestion for it. Rules wrapped in their own try blocks are skipped quietly on error,
        /// while an exception in an unwrapped rule ends the pass and the alerts gathered so far are
        /// returned.
        /// </summary>
        public List<WFSAlert> ExecuteFilter()
        {
            // SSIDs that have rows on both 2.4 and 5.0 GHz in ap_info, filled by the query below.
            List<string> multiBandSSIDs = new List<string>(); // ssid with more than 1 band
            List<WFSAlert> alertsList = new List<WFSAlert> {};
            string ssidToUse = "";
            long bssidNumber = 0;
            WirelessAPInfo network = null;
            Suggestion suggestionObject = null;

            try
            {
                // Returns the SSID of every 2.4 GHz row whose SSID also has at least one 5.0 GHz
                // row; an SSID can appear several times, which is harmless because it is only
                // tested with Contains.
                string execSql = "select ssid from ap_info where ssid in (select DISTINCT(ssid) from ap_info as ap where ap.ChannelBand=5.0) and ChannelBand = 2.4";

                // A selected network takes precedence over the connected one; if neither is set,
                // network stays null and ssidToUse stays empty.
                if (MainWindowViewModel.Instance.SelectedNetwork != null)
                {
                    network = MainWindowViewModel.Instance.SelectedNetwork;
                    ssidToUse = MainWindowViewModel.Instance.SelectedNetwork.SSID;
                    // The numeric BSSID feeds the block-range query in the BSSID-block rule below;
                    // that rule runs only when this value is above zero.
                    bssidNumber = MainWindowViewModel.Instance.SelectedNetwork.getBssidNubmer();

                }
                else if (MainWindowViewModel.Instance.ConnectedNetwork != null)
                {
                    network = MainWindowViewModel.Instance.ConnectedNetwork;
                    ssidToUse = MainWindowViewModel.Instance.ConnectedNetwork.SSID;
                    bssidNumber = MainWindowViewModel.Instance.ConnectedNetwork.getBssidNubmer();
                }


                // Start time for the total processing time logged at the end of the pass.
                var st = WFSUtils.CurrentTimeMillis();

                using (var ctx = new DBContext())
                {
                    multiBandSSIDs = ctx.Database.SqlQuery<string>(execSql).ToList();
                }

                /*
                 * BandSteering
                 */
                AlertTypes alertType = AlertTypes.BandSteering;
                // Band steering advice when the AP's SSID is also broadcast on 5 GHz somewhere in
                // the scan; an empty SSID never matches.
                if ((!string.IsNullOrEmpty(ssidToUse)) && multiBandSSIDs.Contains(ssidToUse))
                {
                    var alertObject = GetAlertObject(alertType, network);
                    if (alertObject != null)
                    {
                        alertsList.Add(alertObject);
                    }
                }

                /*
                 * BeaconOverhead
                 */
                var TaggedParam = network.IElements.Find(item =>
                {
                    return item.IEName.Equals("Tagged Parameters");
                });

                alertType = AlertTypes.BeaconOverhead;

                // Groups BSSIDs into blocks of 16 that start on a multiple of 16. For example, a
                // BSSID number of 1000 gives remainder 8, start 992 and end 1007, and the query
                // counts same-SSID rows whose numbers fall from 992 to 1007 inclusive.
                if (bssidNumber > 0)
                {
                    long lastValue = bssidNumber;
                    long remainder = lastValue % 16;
                    long startRange = lastValue - remainder;
                    long endRange = startRange + 15;
                    using (var ctx = new DBContext())
                    {
                        // Both bounds are inclusive, so the range covers 16 values, and the AP's
                        // own row counts too if it is in ap_info.
                        int count = ctx.APInfoModel.Where(item => item.BssidAsNumber >= startRange && item.BssidAsNumber <= endRange && item.SSID.Equals(ssidToUse)).Count();

                        logger.Debug("Overload count is: " + count);

                        // Five or more BSSIDs with this SSID in the same block of numbers trigger
                        // the beacon overhead advice.
                        if (count >= 5)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                        else
                        {
                            // overlaps
                            int startRssi = Convert.ToInt32(network.RSSI) + 3;
                            int endRssi = Convert.ToInt32(network.RSSI) - 3;

                            count = ctx.APInfoModel.Where(item => item.Channel == network.OriginalChannel && item.VendorOUI.Equals(network.VendorOUI) && item.SSID.Equals(ssidToUse) && item.RSSI >= endRssi && item.RSSI <= startRssi).Count();

                        }
                    }

                }

                /*
                 * HiddenNetwork
                 */
                alertType = AlertTypes.HiddenNetworks;
                // Hidden network when the SSID is empty or equals "[hidden]" in any letter case.
                if (network != null)
                {
                    if (string.IsNullOrEmpty(network.SSID) || network.SSID.ToLower().Equals("[hidden]"))
                    {
                        var alertObject = GetAlertObject(alertType, network);
                        if (alertObject != null)
                        {
                            alertsList.Add(alertObject);
                        }
                    }
                }

                /*
                 * MBR-LR
                 */
                alertType = AlertTypes.LRAndMBR;
                // Low basic rate check: reads the first child named like "Supported Rate" under
                // Supported Rates and strips the spaces and the "(B)" basic-rate marker before
                // parsing it as an integer. For example, "6 (B)" becomes 6, which is below 12, so
                // the alert is added.
                if (network != null && TaggedParam != null)
                {

                    IEElement SuppRatesParam = TaggedParam.ChildElements.ToList().Find(item =>
                    {
                        return item.IEName.Equals("Supported Rates");
                    });
                    if (SuppRatesParam != null)
                    {
                        var TotalSuppRates = SuppRatesParam.ChildElements.ToList();
                        if (TotalSuppRates.Count > 0)
                        {
                            var dataRates = TotalSuppRates.FindAll(item =>
                            {
                                return item.IEName.Contains("Supported Rate");
                            });

                            if (dataRates.Count > 0)
                            {
                                var first = dataRates.First();
                                if (first != null)
                                {
                                    var detail = first.IEDetails;
                                    if (!string.IsNullOrEmpty(detail))
                                    {
                                        detail = detail.Replace(" ", "");
                                        detail = detail.Replace("(B)", "");
                                        // Only the first listed rate is compared with 12; the
                                        // later rates in the element are not examined.
                                        if (Convert.ToInt32(detail) < 12)
                                        {
                                            var alertObject = GetAlertObject(alertType, network);
                                            if (alertObject != null)
                                            {
                                                alertsList.Add(alertObject);
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }

                }


                /*
                 * LoadBalancing
                 */
                alertType = AlertTypes.LoadBalancing;

                // Load balancing advice when more than four ap_info rows share this SSID and have
                // a signal within 4 dB either way. For example, an RSSI of -60 counts rows from
                // -64 to -56 inclusive; the AP's own row is part of the count if it is stored.
                if (!string.IsNullOrEmpty(ssidToUse))
                {
                    using (var ctx = new DBContext())
                    {
                        int startRssi = Convert.ToInt32(network.RSSI) + 4;
                        int endRssi = Convert.ToInt32(network.RSSI) - 4;
                        int count = ctx.APInfoModel.Where(item => item.SSID.Equals(ssidToUse) && item.RSSI >= endRssi && item.RSSI <= startRssi).Count();

                        logger.Debug("LoadBalancing count is: " + count);

                        if (count > 4)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }

                        }
                    }

                }


                /*
                 * RSSIPer Radio
                 */

                alertType = AlertTypes.RSSIPerBand;
                // Weak signal thresholds depend on the band: above 3 GHz the RSSI must be below
                // -65, and below 3 GHz it must be below -67. So -66 alerts on 5 GHz but not on 2.4
                // GHz.
                if (network != null)
                {
                    if (Convert.ToInt32(network.RSSI) < -65 && network.ChannelBand > 3)
                    {

                        var alertObject = GetAlertObject(alertType, network);
                        if (alertObject != null)
                        {
                            alertsList.Add(alertObject);
                        }

                    }
                    else if (Convert.ToInt32(network.RSSI) < -67 && network.ChannelBand < 3)
                    {
                        var alertObject = GetAlertObject(alertType, network);
                        if (alertObject != null)
                        {
                            alertsList.Add(alertObject);
                        }
                    }
                }

                /*
                 * Client Per Radio / Number of Clients
                 */
                alertType = AlertTypes.ClientPerRadio;

                // Needs both channel utilization over 50 and more than 30 connected clients; the
                // empty-string test comes first, so a missing utilization is never parsed.
                if (network != null && !string.IsNullOrEmpty(network.ChannelUtilization) && Convert.ToInt32(network.ChannelUtilization) > 50 && network.ConnectedClients > 30)
                {
                    var alertObject = GetAlertObject(alertType, network);
                    if (alertObject != null)
                    {
                        alertsList.Add(alertObject);
                    }

                }


                /*
                 * IBFR
                 */
                alertType = AlertTypes.TransmitBeamforming;
                // Follows HT Capabilities Info, then the TxBF Capabilities element, then its
                // Transmit Beamforming field, and adds the alert when that field reads "supported"
                // in any letter case; any missing level skips the check.
                if (network != null && TaggedParam != null)
                {
                    IEElement HTCaps = TaggedParam.ChildElements.ToList().Find(item =>
                    {
                        return item.IEName.Equals("HT Capabilities Info");
                    });
                    if (HTCaps != null && HTCaps.ChildElements.Count > 0)
                    {
                        IEElement TxBeamForming = HTCaps.ChildElements.ToList().Find(item =>
                        {
                            return item.IEName.Equals("Transmit Beam Forming (TxBF) Capabilities");
                        });
                        if (TxBeamForming != null && TxBeamForming.ChildElements.Count > 0)
                        {
                            IEElement TransmitBeamform = TxBeamForming.ChildElements.ToList().Find(item =>
                            {
                                return item.IEName.Equals("Transmit Beamforming");
                            });
                            if (TransmitBeamform != null && TransmitBeamform.IEDetails.ToLower().Equals("supported"))
                            {
                                var alertObject = GetAlertObject(alertType, network);
                                if (alertObject != null)
                                {
                                    alertsList.Add(alertObject);
                                }
                            }
                        }
                    }

                }

                /*
                 * Primary/Secondary - OBSS Interference
                 */
                alertType = AlertTypes.PrimarySecondaryOBSSInterference;
                // Overlapping BSS advice when more than one other BSSID in ap_info sits on any of
                // the channels in the AP's AllChannelsList; its own try block keeps a failure here
                // from stopping the later rules.
                if (network != null)
                {
                    try
                    {
                        var secondaryChannels = network.AllChannelsList;
                        if (secondaryChannels.Count > 0)
                        {
                            using (var ctx = new DBContext())
                            {
                                int currentCh = Convert.ToInt32(network.Channel);
                                // The AP's own BSSID is excluded, so only other access points
                                // count toward the threshold.
                                int count = ctx.APInfoModel.Where(item => secondaryChannels.Contains(item.Channel) && !item.BSSID.Equals(network.BSSID)).Count();
                                if (count > 1)
                                {
                                    var alertObject = GetAlertObject(alertType, network);
                                    if (alertObject != null)
                                    {
                                        alertsList.Add(alertObject);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error(e);
                    }
                }


                /*
                 * CO-Channel Interference
                 */
                alertType = AlertTypes.CoChannelInterference;
                // Counts every ap_info row on the same channel number, of any SSID and including
                // the AP itself if stored, so two or more rows are needed to alert.
                if (network != null)
                {
                    using (var ctx = new DBContext())
                    {
                        int currentCh = Convert.ToInt32(network.Channel);
                        int count = ctx.APInfoModel.Where(item => item.Channel == currentCh).Count();
                        if (count > 1)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }
                }

                /*
                 * Overlapping Channels 2.4 Ghz
                 */
                alertType = AlertTypes.OverlappingChannels;
                // On 2.4 GHz, any channel other than 1, 6 or 11, compared as text, gets the
                // overlapping channel advice.
                if (network != null && !network.Channel.Equals("1") && !network.Channel.Equals("6") && !network.Channel.Equals("11") && network.ChannelBand < 3)
                {
                    var alertObject = GetAlertObject(alertType, network);
                    if (alertObject != null)
                    {
                        alertsList.Add(alertObject);
                    }
                }

                /*
                 * Overlapping Channels - Adjacent Channel Interference
                 */
                alertType = AlertTypes.AdjacentChannelInterference;
                // Counts 2.4 GHz neighbours within four channels each way, with the window clamped
                // to 1 through 14. For example, channel 2 gives 1 to 6, and channel 12 gives 8 to
                // 14.
                if (network != null && network.ChannelBand < 3)
                {
                    int currentCh = Convert.ToInt32(network.Channel);
                    int endCh = currentCh + 4;
                    while (endCh > 14)
                    {
                        endCh--;
                    }

                    int startCh = currentCh - 4;

                    while (startCh <= 0)
                    {
                        startCh++;
                    }

                    using (var ctx = new DBContext())
                    {
                        // The window holds only channel numbers from 1 to 14, so 5 GHz rows with
                        // higher channel numbers never fall inside it, while the AP's own row is
                        // counted when stored.
                        int count = ctx.APInfoModel.Where(item => item.Channel >= startCh && item.Channel <= endCh).Count();
                        if (count > 1)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }
                }

                /*
                 * Primary/Secondary - Coverage
                 */
                alertType = AlertTypes.PrimarySecondaryCoverage;
                // For an AP on 5 GHz or above, counts every ap_info row with RSSI of -70 or
                // stronger, whatever its SSID, and alerts when there are more than one.
                if (network != null && network.ChannelBand > 3)
                {
                    using (var ctx = new DBContext())
                    {
                        int count = ctx.APInfoModel.Where(item => item.RSSI >= -70).Count();
                        if (count > 1)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }
                }

                /*
                 * Channel 144
                 */
                alertType = AlertTypes.Channel144;
                // Applies only when the AP itself is on channel 144 above 3 GHz and more than one
                // row with the same SSID uses channel 144.
                if (network != null && network.ChannelBand > 3 && network.Channel.Equals("144"))
                {
                    using (var ctx = new DBContext())
                    {
                        int count = ctx.APInfoModel.Where(item => item.SSID.Equals(network.SSID) && item.Channel == 144).Count();
                        if (count > 1)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }
                }

                /*
                 * DFS Channels in use
                 */
                alertType = AlertTypes.DFSChannelsInUse;
                // DFS range is taken as channels 52 through 144 inclusive; more than one same-SSID
                // row in that range adds the in-use advice.
                if (network != null && network.ChannelBand > 3)
                {
                    using (var ctx = new DBContext())
                    {
                        int count = ctx.APInfoModel.Where(item => item.SSID.Equals(network.SSID) && item.Channel >= 52 && item.Channel <= 144).Count();
                        if (count > 1)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }
                }

                /*
                 * DFS Channels not in use
                 */

                alertType = AlertTypes.DFSChannelsNotInUse;
                // The opposite test: more than one same-SSID row below 52 or above 144 adds the
                // not-in-use advice, so both DFS alerts can appear together.
                if (network != null && network.ChannelBand > 3)
                {
                    using (var ctx = new DBContext())
                    {
                        int count = ctx.APInfoModel.Where(item => item.SSID.Equals(network.SSID) && (item.Channel < 52 || item.Channel > 144)).Count();
                        if (count > 1)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }
                }

                /*
                 * Wide Channels
                 */

                alertType = AlertTypes.WideChannels;
                if (network != null)
                {
                    try
                    {
                        // A width that is not a plain integer throws, and the empty catch drops
                        // this rule without an alert; any width above 20 alerts.
                        int width = Convert.ToInt32(network.ChannelWidth);
                        if (width > 20)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }
                    catch { }
                }

                /*
                 * Country Code
                 */

                alertType = AlertTypes.CountryCode;
                if (network != null)
                {
                    // A missing country code alerts at once; otherwise the same alert type is used
                    // when more than one scan result has an empty or different code.
                    if (string.IsNullOrEmpty(network.CountryCode))
                    {
                        var alertObject = GetAlertObject(alertType, network);
                        if (alertObject != null)
                        {
                            alertsList.Add(alertObject);
                        }
                    }
                    else
                    {
                        //Country Code Mismatch

                        string lcc = network.CountryCode.ToLower();
                        // Compared in lower case against the scan grid's results and not ap_info,
                        // so it reflects what is currently listed in the grid.
                        int count = ScanTab.ScanGridView.ScanResultsViewModel.Instance.ScanResults.Where(item => string.IsNullOrEmpty(item.CountryCode) || !lcc.Equals(item.CountryCode.ToLower())).Count();
                        if (count > 1)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }
                }

                /*
                 * Low Side Band Secondary Channels
                 */

                alertType = AlertTypes.LowSideSecondaryChannels;
                if (network != null)
                {
                    try
                    {
                        // A negative channel offset means the secondary channel lies below the
                        // primary; a value that does not parse is ignored.
                        int offset = Convert.ToInt32(network.ChannelOffset);
                        if (offset < 0)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }
                    catch { }
                }

                /*
                 * Missing BSSLoad IE
                 */
                alertType = AlertTypes.BSSLoadIE;
                if (network != null && TaggedParam != null)
                {

                    try
                    {
                        IEElement bssLoad = TaggedParam.ChildElements.ToList().Find(item =>
                        {
                            return item.IEName.Equals("BSS Load Element");
                        });

                        // Because && binds tighter than ||, this alerts when the BSS Load element
                        // is missing, or when it is present but the AP reports zero clients and no
                        // utilization.
                        if (bssLoad == null || network.ConnectedClients == 0 && string.IsNullOrEmpty(network.ChannelUtilization))
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }
                    catch { }

                }

                /*
                 * TKIP/WEP Cipher Suites
                 */
                alertType = AlertTypes.CipherSuites;
                if (network != null && TaggedParam != null)
                {
                    IEElement rsn = TaggedParam.ChildElements.ToList().Find(item =>
                    {
                        return item.IEName.Equals("RSN Information");
                    });

                    if (rsn != null)
                    {
                        // Plain substring test on the RSN element's detail text; any mention of
                        // TKIP or WEP adds the cipher advice.
                        if (rsn.IEDetails.Contains("TKIP") || rsn.IEDetails.Contains("WEP"))
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }
                }

                /*
                 * Max AMPDU Length
                 */
                alertType = AlertTypes.MaxAMPDULength;
                if (network != null && TaggedParam != null)
                {
                    IEElement htCap = TaggedParam.ChildElements.ToList().Find(item =>
                    {
                        return item.IEName.Equals("HT Capabilities (802.11n D1.10)");
                    });

                    // Tracks whether the A-MPDU check on the HT element added an alert, so that
                    // the VHT element is checked only when it did not.
                    bool alertAlreadyAdded = false;

                    if (htCap != null)
                    {
                        IEElement ampduParam = htCap.ChildElements.ToList().Find(item => item.IEName.Equals("A - MPDU Parameters"));
                        if (ampduParam != null && ampduParam.ChildElements.Count > 0)
                        {
                            var val = ampduParam.ChildElements.First();
                            if (!string.IsNullOrEmpty(val.Value) && !"65536".Equals(val.Value))
                            {
                                var alertObject = GetAlertObject(alertType, network);
                                if (alertObject != null)
                                {
                                    alertAlreadyAdded = true;
                                    alertsList.Add(alertObject);
                                }
                            }
                        }

                        if (htCap.IEDetails.Contains("TKIP") || htCap.IEDetails.Contains("WEP"))
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }

                    // if still not found we check for VHT
                    if (!alertAlreadyAdded && TaggedParam != null)
                    {
                        // Reuses htCap for the VHT Capabilities element and looks for "65 535" in
                        // the first child of VHT Capabilities Info.
                        htCap = TaggedParam.ChildElements.ToList().Find(item =>
                        {
                            return item.IEName.Equals("VHT Capabilities");
                        });

                        if (htCap != null && htCap.ChildElements.Count > 0)
                        {
                            var vhtCap = htCap.ChildElements.ToList().Find(item =>
                            {
                                return item.IEName.Equals("VHT Capabilities Info");
                            });

                            var veCap = vhtCap != null ? vhtCap.ChildElements.First() : null;
                            if (veCap != null && veCap.IEDetails.Contains("65 535"))
                            {
                                var alertObject = GetAlertObject(alertType, network);
                                if (alertObject != null)
                                {
                                    alertsList.Add(alertObject);
                                }
                            }
                        }

                    }

                }

                /*
                 * DTIM Period
                 */
                alertType = AlertTypes.DTIMPeriod;
                if (network != null && TaggedParam != null)
                {
                    IEElement tim = TaggedParam.ChildElements.ToList().Find(item =>
                    {
                        return item.IEName.Equals("Traffic Indication Map (TIM)");
                    });

                    if (tim != null && tim.ChildElements.Count > 0)
                    {
                        var timChildEle = tim.ChildElements.ToList().Find(item => item.IEName.Equals("DTIM Period"));
                        if (timChildEle != null && !timChildEle.IEDetails.Equals("1") && !timChildEle.IEDetails.Equals("2") && !timChildEle.IEDetails.Equals("10"))
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }
                }

                /*
                 * .11k not supported
                 */
                alertType = AlertTypes.K80211K;
                if (network != null && network.Amendments != null)
                {
                    try
                    {
                        // Amendments is searched for the letter in both cases; an AP that lists no
                        // "k" gets the not-supported advice, and a null Amendments skips the rule.
                        if (!network.Amendments.Contains("k") && !network.Amendments.Contains("K"))
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }
                    catch { }
                }

                /*
                 * 802.11r
                 */
                alertType = AlertTypes.R80211R;
                if (network != null && network.Amendments != null)
                {
                    try
                    {
                        // Unlike the k, v and e rules, this one alerts when 802.11r is present
                        // rather than absent.
                        if (network.Amendments.Contains("r") || network.Amendments.Contains("R"))
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }
                    catch { }
                }

                /*
                 * .11v not supported
                 */
                alertType = AlertTypes.V80211V;
                if (network != null && network.Amendments != null)
                {
                    try
                    {
                        // Same absence test as the .11k rule, applied to the letter v.
                        if (!network.Amendments.Contains("v") && !network.Amendments.Contains("V"))
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }
                    catch { }
                }

                /*
                 * .11e not supported
                 */
                alertType = AlertTypes.E80211E;
                if (network != null && network.Amendments != null)
                {
                    try
                    {
                        // Same absence test as the .11k rule, applied to the letter e.
                        if (!network.Amendments.Contains("e") && !network.Amendments.Contains("E"))
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }
                    catch { }
                }

                /*
                 * Same SSID on Multiple Radios
                 */
                alertType = AlertTypes.SameSSIDMultipleBands;

                if (network != null)
                {
                    try
                    {
                        string ssid = network.SSID;
                        // Skips empty SSIDs and the exact text "[Hidden]", then counts grid
                        // results with the same SSID, ignoring case, on a different band; more
                        // than one is needed to alert.
                        if (!string.IsNullOrEmpty(ssid) && !"[Hidden]".Equals(ssid))
                        {
                            ssid = ssid.ToLower();
                            int count = ScanTab.ScanGridView.ScanResultsViewModel.Instance.ScanResults.Where(item => ssid.Equals(item.SSID.ToLower()) && !network.ChannelBand.Equals(item.ChannelBand)).Count();
                            if (count > 1)
                            {
                                var alertObject = GetAlertObject(alertType, network);
                                if (alertObject != null)
                                {
                                    alertsList.Add(alertObject);
                                }
                            }
                        }
                    }
                    catch { }
                }

                /*
                 * Long Guard Interval
                 */

                alertType = AlertTypes.LongGuardInterval;
                if (network != null)
                {
                    try
                    {
                        // An exact "No" for the 20 MHz short guard interval means the long
                        // interval is in use; any other value, including null, adds nothing.
                        if ("No".Equals(network.SGI20))
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }
                    catch { }
                }

                /*
               * Beacon Overhead
               */
                alertType = AlertTypes.BeaconOverhead;
                if (network != null)
                {
                    try
                    {
                        // Independent of the BSSID-block rule above; a beacon interval below 105
                        // adds its own BeaconOverhead alert.
                        if (network.BeaconInterval < 105)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error(e.Message);
                    }
                }

                /*
                 * Channel Width Mixed
                 */

                alertType = AlertTypes.ChannelWidthMixed;
                if (network != null)
                {
                    try
                    {
                        string ssid = network.SSID;
                        if (!string.IsNullOrEmpty(ssid) && !"[Hidden]".Equals(ssid))
                        {
                            ssid = ssid.ToLower();
                            // Counts grid results with the same SSID, ignoring case, on the same
                            // band but with a different original channel width; more than one
                            // triggers the mixed width advice.
                            int count = ScanTab.ScanGridView.ScanResultsViewModel.Instance.ScanResults.Where(item => ssid.Equals(item.SSID.ToLower()) && network.ChannelBand.Equals(item.ChannelBand) && !network.OriginalChannelWidth.Equals(item.OriginalChannelWidth)).Count();
                            if (count > 1)
                            {
                                var alertObject = GetAlertObject(alertType, network);
                                if (alertObject != null)
                                {
                                    alertsList.Add(alertObject);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error(e.Message);
                    }
                }

                /*
                 * Meraki Mesh Network
                 * */
                alertType = AlertTypes.MerakiMesh;
                if (network != null)
                {
                    try
                    {
                        string ssid = network.SSID;
                        // Mesh advice only for a hidden or empty SSID whose vendor OUI equals one
                        // specific vendor name, ignoring case.
                        if (string.IsNullOrEmpty(ssid) || "[Hidden]".Equals(ssid))
                        {
                            if (network.VendorOUI.Equals("meraki", StringComparison.OrdinalIgnoreCase))
                            {
                                var alertObject = GetAlertObject(alertType, network);
                                if (alertObject != null)
                                {
                                    alertsList.Add(alertObject);
                                }
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        logger.Error(e.Message);
                    }
                }

                /*
                 * 802.11r over the DS
                 * */
                alertType = AlertTypes.R80211ROTD;
                if (network != null)
                {
                    try
                    {
                        string val = network.R80211r;
                        // Alerts when the 802.11r mode text equals "otd" in any letter case.
                        if (!string.IsNullOrEmpty(val) && val.Equals("otd", StringComparison.OrdinalIgnoreCase))
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        logger.Error(e.Message);
                    }
                }

                /*
                 * < 1 Week Uptime
                 * */
                alertType = AlertTypes.LowAPUptime;
                if (network != null)
                {
                    try
                    {
                        double val = network.TimeStampAsLong / 1000ul;
                        long uptimeForAWeek = 604800000L;
                        if (val<uptimeForAWeek)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        logger.Error(e.Message);
                    }
                }

                /*
                 *  High AP Transmit Power
                 * */
                alertType = AlertTypes.HIGHTPC;
                if (network != null)
                {
                    try
                    {
                        // Transmit power control values above 21 count as high.
                        if (network.TPC > 21)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        logger.Error(e.Message);
                    }
                }

                /*
                 * No 802.11h
                 * */
                alertType = AlertTypes.No80211h;
                if (network != null)
                {
                    try
                    {
                        // A TPC value of exactly -1 selects the No80211h advice.
                        if (network.TPC == -1)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        logger.Error(e.Message);
                    }
                }

                /*
                 * STBC Enabled
                 * */
                alertType = AlertTypes.STBC;
                // STBC advice applies only below 3 GHz.
                if (network != null && network.ChannelBand<3 && network.IsSTBCEnabled)
                {                    
                        var alertObject = GetAlertObject(alertType, network);
                        if (alertObject != null)
                        {
                            alertsList.Add(alertObject);
                        }                    
                }

                /*
                 * Protected Management Frames Required
                 * */
                alertType = AlertTypes.MFPRequired;
                // Management frame protection must read "required" in any letter case; a null or
                // empty value skips the rule.
                if (network != null && !string.IsNullOrEmpty(network.MFP) && network.MFP.ToLower().Equals("required"))
                {
                    var alertObject = GetAlertObject(alertType, network);
                    if (alertObject != null)
                    {
                        alertsList.Add(alertObject);
                    }
                }

                /*
                 * ERP Protection Used
                 * */
                alertType = AlertTypes.ERPProtectionDetected;
                if (network != null)
                {
                    try
                    {
                        // ERP protection is a 2.4 GHz concern, so the band is checked before the
                        // flag.
                        if (network.ChannelBand < 3 && network.isERPProtectionDetected)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }

                        }

                    }
                    catch (Exception e)
                    {
                        logger.Error(e.Message);
                    }
                }

                /*
                 * WMM WFA IEEE 802.11 Changes
                 * */
                alertType = AlertTypes.WMMWFAIEEE;
                if (network != null)
                {
                    try
                    {
                        // The flag comes ready-made on the AP object; this rule only turns it into
                        // an alert.
                        if (network.isACIWMMChangesSuggested)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }

                        }

                    }
                    catch (Exception e)
                    {
                        logger.Error(e.Message);
                    }
                }

                /*
                 * No WMM
                 * */
                alertType = AlertTypes.NoWMM;
                if (network != null)
                {
                    try
                    {
                        // Alerts when the AP does not report WMM as enabled.
                        if (!network.isWMMEnabled)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }

                        }

                    }
                    catch (Exception e)
                    {
                        logger.Error(e.Message);
                    }
                }

               
                /*
                 * 40 MHz Intolerant
                 * */
                alertType = AlertTypes.FoutryMHzIntolerant;
                if (network != null)
                {
                    try
                    {
                        // The 40 MHz intolerant flag is acted on only for APs below 3 GHz.
                        if (network.is40MHzIntolerant && network.ChannelBand < 3)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }

                        }

                    }
                    catch (Exception e)
                    {
                        logger.Error(e.Message);
                    }
                }

                /*
                 * High-stream capable AP detected
                 * */
                alertType = AlertTypes.HighStreamCapableAPDetected;
                if (network != null)
                {
                    try
                    {
                        // Needs four or more spatial streams and a radio string containing "ax"; a
                        // stream count that does not parse is logged and the rule is skipped.
                        if (Convert.ToInt32(network.NumberOfStreams) >= 4 && network.Radio.Contains("ax"))
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }

                        }

                    }
                    catch (Exception e)
                    {
                        logger.Error(e.Message);
                    }
                }

                /*
                 * WPA3-SAE detected
                 * */
                alertType = AlertTypes.WPA3SAEDetected;
                if(network!=null)
                {
                    try
                    {
                        string enc = network.Encryption;
                        string sec = network.Security;
                        if(enc!=null&&sec!=null)
                        {
                            // All three must hold: security contains "wpa3", encryption contains
                            // "sae", and MFP reads "required", each compared in lower case.
                            if(sec.ToLower().Contains("wpa3")&&enc.ToLower().Contains("sae")&&network.MFP.ToLower().Equals("required"))
                            {
                                var alertObject = GetAlertObject(alertType, network);
                                if (alertObject != null)
                                {
                                    alertsList.Add(alertObject);
                                }
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        logger.Error(e.Message);
                    }
                }

                /*
                 * 6Ghz-AP-detected
                 * */
                alertType = AlertTypes.SixGHzAPDetected;

                if (network != null)
                {
                    try
                    {
                        // Alerts when a reduced neighbour report was detected on an AP below 6
                        // GHz.
                        if (network.isRNRDetected && network.ChannelBand<6)
                        {
                            var alertObject = GetAlertObject(alertType, network);
                            if (alertObject != null)
                            {
                                alertsList.Add(alertObject);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error(e.Message);
                    }
                }

                // speed test alerts
                if (SpeedTestAlerts.ContainsKey(network.BSSID))
                {
                    Dictionary<AlertTypes, WFSAlert> testAlerts = SpeedTestAlerts[network.BSSID];
                    if (testAlerts.Count > 0)
                    {
                        alertsList.AddRange(testAlerts.Values);
                    }
                }

                // Elapsed time since st, logged once every rule has run.
                logger.Info("Total time taken for alerts processing is: " + (WFSUtils.CurrentTimeMillis() - st) + " milliseconds ************* ");
            }
            catch (Exception e)
            {
                logger.Error(e);
            }

            return alertsList;
        }

        /// <summary>
        /// Stores at most one speed-test alert per type for the AP's BSSID; a repeat request is
        /// ignored. The alert text comes from GetAlertObject, so nothing is stored when the
        /// suggestions are not loaded or the type has no entry in them.
        /// </summary>
        public void AddSpeedTestAlertFor(WirelessAPInfo network, AlertTypes alertType)
        {
            bool shouldAdd = true;

            logger.Debug("requested to add speedtest alert of type - " + alertType.ToString());

            if (SpeedTestAlerts.ContainsKey(network.BSSID))
            {
                Dictionary<AlertTypes, WFSAlert> testAlerts = SpeedTestAlerts[network.BSSID];

                if (testAlerts.ContainsKey(alertType))
                {
                    shouldAdd = false;
                }
            }

            if (shouldAdd)
            {
                var alertObject = GetAlertObject(alertType, network);
                if (alertObject != null)
                {
                    // The inner dictionary is created and registered only on the first alert for a
                    // BSSID; after that the existing one is updated in place.
                    Dictionary<AlertTypes, WFSAlert> testAlerts = new Dictionary<AlertTypes, WFSAlert>();

                    if (SpeedTestAlerts.ContainsKey(network.BSSID))
                    {
                        testAlerts = SpeedTestAlerts[network.BSSID];
                    }
                    else
                    {
                        SpeedTestAlerts[network.BSSID] = testAlerts;
                    }

                    testAlerts[alertType] = alertObject;

                    logger.Debug("Added speedtest alert...");
                }
                else
                {
                    logger.Debug("unable to add speedtest alert of type - " + alertType.ToString());
                }
            }
        }

        /// <summary>
        /// Removes one stored alert type for the BSSID; the inner dictionary stays even when it
        /// becomes empty, and ExecuteFilter then adds nothing for it.
        /// </summary>
        public void RemoveSpeedTestAlertFor(WirelessAPInfo network, AlertTypes alertType)
        {
            if (SpeedTestAlerts.ContainsKey(network.BSSID))
            {
                Dictionary<AlertTypes, WFSAlert> testAlerts = SpeedTestAlerts[network.BSSID];

                if (testAlerts.ContainsKey(alertType))
                {
                    testAlerts.Remove(alertType);
                }
            }
        }

        /// <summary>
        /// Builds an alert from the suggestion whose ID equals the enum name, filling tokens only
        /// in the subtitle. The message is the theme-wrapped Text at call time, and the Priority
        /// object is shared with the cache, not copied. Returns null, with an error logged, when no
        /// suggestion matches.
        /// </summary>
        private WFSAlert GetAlertObject(AlertTypes alertType, WirelessAPInfo network)
        {
            Suggestion suggestion = null;
            lock (SuggestionsLock)
            {
                if (SuggestionsCache != null)
                {
                    SuggestionsCache.TryGetValue(alertType.ToString(), out suggestion);
                }
            }

            if (suggestion != null)
            {
                WFSAlert alert = new WFSAlert
                {
                    AlertType = alertType,
                    AlertSubTitle = ReplaceTokensInText(suggestion.SubTitle, network),
                    AlertMessage = suggestion.Text,
                    AlertTitle = suggestion.Title,
                    Priority = suggestion.PriorityObject,
                    Category = suggestion.Category,
                    SupportArticle = suggestion.SupportArticle
                };

                return alert;
            }
            else
            {
                logger.Error("Suggestion not found in JSON for - " + alertType.ToString());
            }

            return null;
        }

        /// <summary>
        /// Replaces each token in TokensList order with the matching AP field. For example, "$ssid
        /// on $band" with SSID "Home" and band 5 gives "Home on 5 GHz". A null field removes the
        /// token, as String.Replace does with a null replacement, and an exception returns the text
        /// as far as it had been replaced.
        /// </summary>
        private string ReplaceTokensInText(string text, WirelessAPInfo ap)
        {
            string suggestionText = text;

            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            try
            {
                foreach (string token in TokensList)
                {

                    switch (token)
                    {
                        case "$ssid":
                            suggestionText = suggestionText.Replace(token, ap.SSID);
                            break;

                        case "$bssid":
                            suggestionText = suggestionText.Replace(token, ap.BSSID);
                            break;

                        case "$width":
                            suggestionText = suggestionText.Replace(token, ap.ChannelWidth);
                            break;

                        case "$channel":
                            suggestionText = suggestionText.Replace(token, ap.Channel);
                            break;

                        case "$band":
                            suggestionText = suggestionText.Replace(token, ap.ChannelBand + " GHz");
                            break;

                        default:
                            suggestionText = suggestionText.Replace(token, "");
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("Token replacement failed - ", e);
            }

            return suggestionText;
        }

        /// <summary>
        /// Prefers the saved file, then falls back to the embedded resource, so parsed suggestions
        /// exist before any network access; a download is then always started to refresh them.
        /// </summary>
        private void LoadAndInitSuggestionsFromJSON()
        {
            logger.Debug("SuggestionHelper: Target path is - " + suggestionsFilePath);

            if (System.IO.File.Exists(suggestionsFilePath))
            {
                ProcessJSONContent(System.IO.File.ReadAllText(suggestionsFilePath));
            }
            else
            {
                ProcessJSONContent(Encoding.UTF8.GetString(Properties.Resources.suggestions));
            }

            DownloadFileFromServer();
        }

        /// <summary>
        /// Starts an asynchronous download into the temporary path; completion is handled by
        /// wc_DownloadFileCompleted1.
        /// </summary>
        private void DownloadFileFromServer()
        {

            Random r = new Random();
            // Random value from 1 to 9999 appended to the version query, so each request uses a
            // different address.
            int random = r.Next(1, 10000);

            string suggestionsUrl = SUGGESTIONS_JSON_URL + random;

            using (var client = new WebClient())
            {
                // Sets TLS 1.2 for the whole process through ServicePointManager, not only for
                // this client.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                client.DownloadProgressChanged += wc_DownloadProgressChanged;
                client.DownloadFileCompleted += wc_DownloadFileCompleted1;
                client.DownloadFileAsync(new System.Uri(suggestionsUrl), downloadFilePath);
            }
        }

        /// <summary>
        /// On cancellation or error the current cache and saved file are left as they are; on
        /// success the saved file is replaced by the download and parsed again.
        /// </summary>
        void wc_DownloadFileCompleted1(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                logger.Debug("SuggestionsHelper: updated failed, may be no Internet..");

                if (e.Error != null)
                {
                    logger.Debug("SuggestionsHelper: Error - " + e.Error.Message);
                }
                else
                {
                    logger.Debug("SuggestionsHelper: error object is null so looks like it is canceled...");
                }


                return;
            }

            logger.Debug("SuggestionsHelper: File successfully downloaded..");

            try
            {
                // Delete and Move failures are ignored; if the saved file ends up missing,
                // ReadAllText below throws, the error is logged, and the previously parsed
                // suggestions stay in use.
                System.IO.File.Delete(suggestionsFilePath);
            }
            catch
            {

            }

            try
            {
                System.IO.File.Move(downloadFilePath, suggestionsFilePath);
            }
            catch
            {

            }

            try
            {
                ProcessJSONContent(System.IO.File.ReadAllText(suggestionsFilePath));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Writes each progress percentage to the console only.
        /// </summary>
        void wc_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            Console.WriteLine(e.ProgressPercentage);
        }

        /// <summary>
        /// Resets every cache before parsing, so a JSON that fails to parse or deserializes to null
        /// leaves only the "All" entries and an empty suggestion map; the finish event is raised in
        /// every case, after the try block.
        /// </summary>
        private void ProcessJSONContent(string content)
        {
            lock (SuggestionsLock)
            {
                try
                {
                    SuggestionsCache = new Dictionary<string, Suggestion>();
                    PrioritesCache = new Dictionary<string, Priority>();
                    AllPrioritiesListAsReceived = new List<Priority>();
                    // Index 0 is the "All" filter entry, added before any real priority.
                    AllPrioritiesListAsReceived.Insert(0, new Priority() { Name = "All" });
                    AllCategories = new List<string>();
                    AllCategories.Insert(0, "All");

                    SuggestionJSONWrapper wrapperObject = JsonConvert.DeserializeObject<SuggestionJSONWrapper>(content);

                    if (wrapperObject == null)
                    {
                        return;
                    }

                    Dictionary<string, Priority> allPrioritiesDictionary = new Dictionary<string, Priority>();

                    foreach (Priority priority in wrapperObject.priorities)
                    {
                        // Duplicate and unnamed priorities are skipped; the first occurrence wins, and
                        // a missing font color gets the default "#FFFFFFFF".
                        if (!string.IsNullOrEmpty(priority.Name) && !allPrioritiesDictionary.ContainsKey(priority.Name))
                        {
                            allPrioritiesDictionary.Add(priority.Name, priority);
                            if (string.IsNullOrEmpty(priority.FontColorCode))
                            {
                                priority.FontColorCode = "#FFFFFFFF";
                            }
                            AllPrioritiesListAsReceived.Add(priority);
                        }
                    }

                    List<string> tempArray = new List<string>();

                    logger.Debug("Total loaded suggestions are : " + wrapperObject.suggestions.Count);

                    // Each suggestion is handled in its own try block, so one that fails is logged and
                    // left out while the rest still load.
                    foreach (Suggestion suggestion in wrapperObject.suggestions)
                    {
                        try
                        {
                            // OriginalText keeps the raw text so the theme wrapper can be rebuilt
                            // later; Text gets a gray span for the Light theme and a white span for
                            // any other theme.
                            suggestion.OriginalText = suggestion.Text;
                            if (MainWindowViewModel.Instance.CurrentTheme.Equals("Light"))
                            {
                                suggestion.Text = "<span style='color:gray'>" + suggestion.OriginalText + "</span>";

                            }
                            else
                            {
                                suggestion.Text = "<span style='color:white'>" + suggestion.OriginalText + "</span>";
                            }

                            Priority priority = null;

                            // Links the suggestion to its Priority object by name; if the name is not
                            // in the priorities list, PriorityObject ends up null.
                            if (allPrioritiesDictionary.ContainsKey(suggestion.Priority))
                            {
                                priority = allPrioritiesDictionary[suggestion.Priority];
                            }

                            if (!string.IsNullOrEmpty(suggestion.Priority))
                            {
                                if (priority != null && !PrioritesCache.ContainsKey(suggestion.Priority))
                                {
                                    PrioritesCache.Add(priority.Name, priority);
                                }
                                else
                                {
                                    if (!tempArray.Contains(suggestion.Priority))
                                    {
                                        tempArray.Add(suggestion.Priority);
                                    }
                                }

                            }

                            suggestion.PriorityObject = priority;

                            if (!AllCategories.Contains(suggestion.Category) && !string.IsNullOrWhiteSpace(suggestion.Category))
                            {
                                AllCategories.Add(suggestion.Category);
                            }

                            // Indexer assignment, so a later suggestion with the same ID replaces an
                            // earlier one.
                            SuggestionsCache[suggestion.ID] = suggestion;
                        }
                        catch (Exception e)
                        {
                            logger.Error("Can't add alert to list, ignoring this one - " + e.Message);
                            logger.Error(suggestion.ToString());
                        }
                    }

                    foreach (var temp in tempArray)
                    {
                        if (!PrioritesCache.ContainsKey(temp))
                        {
                            Priority priority1 = new Priority()
                            {
                                Name = temp,
                                ColorCode = "#c1c1c1"
                            };

                            PrioritesCache.Add(priority1.Name, priority1);
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Error("Unable to parse suggestions JSON content - ", e);
                }
            }

            logger.Debug("Finished suggestions file parsing..." + string.Join(",", AllCategories));
            DidFinishSuggestionFileParsingEvent();
        }

        /// <summary>
        /// Rewraps every cached suggestion's Text from OriginalText for the new theme, using an
        /// exact "Light" match. Alerts already built keep the string they copied, so only alerts
        /// built after this call show the new color.
        /// </summary>
        public void ChangeSuggestionsForegroundColorOnAppThemeChange(string theme)
        {
            if (SuggestionsCache==null || SuggestionsCache.Count==0)
            {
                return;
            }

            lock (SuggestionsLock)
            {
                foreach (Suggestion suggestion in SuggestionsCache.Values)
                {
                    if (theme.Equals("Light"))
                    {
                        suggestion.Text = "<span style='color:gray'>" + suggestion.OriginalText + "</span>";

                    }
                    else
                    {
                        suggestion.Text = "<span style='color:white'>" + suggestion.OriginalText + "</span>";
                    }
                }
            }
        }
    }
}
