/*
 * Imports a saved survey file into memory and into the application's own database.
 * StartImportSession checks the file header. SQLite files are read through ImportDBContext with
 * raw queries on wifi_scan_data and speed_test_data. Any other file is read either as a CSV,
 * chosen by extension, or through DBUtils. Rows become WirelessAPInfo and SpeedTestResultData
 * objects flagged as loaded from file, so callers read LoadedAPs and LoadedSpeedTestResults only
 * after StartImportSession returns. Both database paths then copy the localhost, network and
 * device info settings into the local database, inserting a key it lacks and updating one it has.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using WiFiScanner.Classes;
using WiFiScanner.Classes.Database;
using WiFiScanner.Classes.Database.entity;
using WiFiScanner.Classes.Utils;
using log4net;

namespace WiFiScanner
{
    class ImportSession
    {

        private static readonly ILog _logger = LogManager.GetLogger(typeof(ImportSession));

        /// <summary>
        /// Set by the constructor and read by every import path and by the header check.
        /// </summary>
        public String LocationToImport = "";

        /// <summary>
        /// Each import path replaces this list as a whole, so it holds only the networks from the
        /// last import.
        /// </summary>
        public List<WirelessAPInfo> LoadedAPs = new List<WirelessAPInfo>();

        /// <summary>
        /// The SQLite path appends to this list and the CSV path leaves it untouched, so earlier
        /// results remain unless a file read through DBUtils replaces it.
        /// </summary>
        public List<SpeedTestResultData> LoadedSpeedTestResults = new List<SpeedTestResultData>();

        public ImportSession(String inputFilePath)
        {
            LocationToImport = inputFilePath;
        }

        /// <summary>
        /// Dispatches on file content, not extension. A missing file also fails the SQLite check
        /// and goes to ImportMDBSessionFile, which then picks CSV or DBUtils by extension.
        /// </summary>
        public void StartImportSession()
        {
            _logger.Debug("Starting import from file - " + LocationToImport);
            
            if (isSQLiteDatabase(LocationToImport))
            {
                _logger.Debug("Import file is an SQLite session file.");
                ImportSQLiteSessionFile();
                _logger.Debug("Import finished...");
            }
            else
            {
                _logger.Debug("Import file is an MDB session file.");
                try
                {
                    ImportMDBSessionFile();
                }
                catch (Exception ex)
                {
                    // A file that can't be opened as a session leaves LoadedAPs null, so the
                    // caller reports the failure.
                    _logger.Error(ex);
                    LoadedAPs = null;
                }
            }
        }

        /// <summary>
        /// Everything runs inside one try, so a failure outside the per-row conversion is logged
        /// and swallowed. Rows already loaded stay in the lists, and the later steps, including the
        /// settings copy, are skipped. LoadedAPs stays null when the networks could not be read.
        /// </summary>
        private void ImportSQLiteSessionFile()
        {
            try
            {
                LoadedAPs = null;
                using (ImportDBContext dBContext = new ImportDBContext(LocationToImport!))
                {
                    // Holds the BSSID that was connected when the file was saved. It stays null
                    // when the import file has no such setting, and then no network is flagged as
                    // connected.
                    UserSettingsModel? connectedBSSIDModel = dBContext.UserSettingsModel.Where(item => item.PropName.Equals(WFSConstant.CONNECTED_BSSID)).FirstOrDefault();
                    string? connedtedBSSID = null;
                    if (connectedBSSIDModel != null)
                    {
                        connedtedBSSID = connectedBSSIDModel.PropValue;
                    }
                    // Raw SQL maps the result columns onto WiFiScanDataModel by name, instead of
                    // going through a DbSet on the context.
                    List<WiFiScanDataModel> models = dBContext.Database.SqlQuery<WiFiScanDataModel>("select * from wifi_scan_data").ToList();
                    List<WirelessAPInfo> converted = new List<WirelessAPInfo>();
                    models.ForEach(network =>
                    {
                        // Each row converts inside its own try, so a row that throws is logged and
                        // skipped while the rest still load.
                        try
                        {
                            WirelessAPInfo wiFiInfo = new WirelessAPInfo();
                            wiFiInfo.SSID = network.SSID;
                            wiFiInfo.BSSID = network.BSSID!;
                            if (!string.IsNullOrEmpty(wiFiInfo.BSSID))
                            {
                                // BSSIDs are stored upper-case, the same as the speed test rows
                                // below, so both lists agree on letter case.
                                wiFiInfo.BSSID = wiFiInfo.BSSID.ToUpper();
                            }
                            wiFiInfo.Channel = network.Channel!.ToString() ?? "";
                            wiFiInfo.OriginalChannel = network.Channel;
                            wiFiInfo.ChannelWidth = network.ChannelWidth.ToString() ?? "";
                            wiFiInfo.OriginalChannelWidth = network.ChannelWidth;
                            wiFiInfo.ChannelBand = network.Band;
                            wiFiInfo.Radio = network.Radio;
                            // Seconds become milliseconds, e.g. 1,234 s gives 1,234,000 ms. The
                            // 1000L literal keeps the product in 64-bit arithmetic.
                            wiFiInfo.TimeInMillis = network.LastSeenInSeconds * 1000L;
                            wiFiInfo.LastSeen = WFSUtils.UnixTimeStampToDateTime(network.LastSeenInSeconds).ToString();
                            wiFiInfo.rawIEData = network.IEData;
                            wiFiInfo.RSSI = network.RSSI.ToString() ?? "";
                            // Uses a TimeSpan format with days first, e.g. 1 day, 2 h, 3 min, 4 s
                            // renders as "1d 02:03:04". The raw value is kept alongside in
                            // TimeStampAsLong.
                            wiFiInfo.TimeStamp = WFSUtils.getTimespanFromUlong((ulong)network.TimeStamp!).ToString(@"d\d\ hh\:mm\:ss");
                            wiFiInfo.TimeStampAsLong = (ulong)network.TimeStamp!;
                            wiFiInfo.CapabilityHex = network.CapabilityHex;
                            wiFiInfo.BeaconInterval = network.BeaconInterval;
                            wiFiInfo.BSSIDNote = network.BSSIDNote;
                            converted.Add(wiFiInfo);

                            // The comparison ignores case. When several rows share the connected
                            // BSSID, each is flagged and the view model ends up pointing at the
                            // last one.
                            if (wiFiInfo.BSSID.Equals(connedtedBSSID, StringComparison.OrdinalIgnoreCase))
                            {
                                wiFiInfo.IsConnected = true;
                                MainWindowViewModel.Instance.ConnectedNetwork = wiFiInfo;
                                _logger.Debug("Connected network is all set...");
                            }

                        }
                        catch (Exception)
                        {
                            _logger.Error("Can't import network - " + network);
                        }
                    });
                    // Assigned only after every row has been tried, so LoadedAPs is never left
                    // half replaced by the loop.
                    LoadedAPs = converted;

                    LoadedAPs.ForEach(item =>
                    {

                        item.IsLoadedFromFile = true;
                    });

                    // Speed test rows have no per-row try. One row that throws ends the whole
                    // method through the outer catch, keeping the rows added before it and
                    // skipping the settings copy.
                    List<SpeedTestDataModel> speedTestModels = dBContext.Database.SqlQuery<SpeedTestDataModel>("select * from speed_test_data").ToList();

                    speedTestModels.ForEach(str =>
                    {
                        SpeedTestResultData str2 = new SpeedTestResultData();

                        str2.SSID = str.SSID;
                        str2.BSSID = str.BSSID;
                        if (!string.IsNullOrEmpty(str2.BSSID))
                        {
                            str2.BSSID = str2.BSSID.ToUpper();
                        }
                        str2.Server = str.Server;
                        str2.DownloadSpeed = str.DownSpeed;
                        str2.UploadSpeed = str.UpSpeed;
                        str2.ConDelay = (float)str.Delay;
                        str2.RSSI = str.RSSI.ToString() ?? "";
                        str2.CreatedDate = WFSUtils.UnixTimeStampToDateTime(str.CreatedDateInSeconds);
                        // The display text is 24-hour time, then full month name, day and
                        // four-digit year; month names follow the current culture.
                        str2.Time = str2.CreatedDate.ToString("HH:mm:ss MMMM dd, yyyy");
                        LoadedSpeedTestResults.Add(str2);
                    });

                    _logger.Info("Loaded " + LoadedAPs.Count + " networks and " + LoadedSpeedTestResults.Count + " speed test results...");

                    _logger.Debug("DB File path: " + WiFiScanner.Classes.Utils.CommonApplicationData.Instance.DatabaseFilePath);
                    
                    // Opens the application's own database, which receives the three settings
                    // copied below.
                    WiFiScanner.Classes.Database.DBUtils localDBUtils = new WiFiScanner.Classes.Database.DBUtils(WiFiScanner.Classes.Utils.CommonApplicationData.Instance.DatabaseFilePath);
                    try
                    {


                        //DB should have following user settings,
                        //1. Local host info
                        //2. Network info
                        //3. Device info

                        var localhostSetting = localDBUtils.GetUserSettings(WFSConstant.LOCALHOST_INFO, true);

                        // Settings are found by exact PropName in the import file's user settings
                        // table.
                        UserSettingsModel? uSettingsModel = dBContext.UserSettingsModel.Where(item => item.
                        PropName.Equals(WFSConstant.LOCALHOST_INFO)).FirstOrDefault();

                        string? localhostInfoSettings = null;
                        if (uSettingsModel != null && uSettingsModel.RawValue != null && uSettingsModel.RawValue.Length > 0)
                        {
                            // The raw bytes are decoded with Encoding.Default, the system ANSI code
                            // page on .NET Framework. The setting is inserted when the local database
                            // lacks it and updated otherwise. A missing or empty value in the import
                            // file leaves the local setting unchanged.
                            localhostInfoSettings = Encoding.Default.GetString(uSettingsModel.RawValue);
                            if (localhostSetting == null)
                            {
                                localDBUtils.InsertUserSettings(WFSConstant.LOCALHOST_INFO, localhostInfoSettings, true);
                            }
                            else
                            {
                                localDBUtils.UpdateUserSettings(WFSConstant.LOCALHOST_INFO, localhostInfoSettings, true);
                            }
                        }

                        // The same variables are reused for network info, with the same
                        // insert-or-update rule.
                        localhostSetting = localDBUtils.GetUserSettings(WFSConstant.NETWORK_INFO, true);
                        uSettingsModel = dBContext.UserSettingsModel.Where(item => item.PropName.Equals(WFSConstant.NETWORK_INFO)).FirstOrDefault();
                        if (uSettingsModel != null && uSettingsModel.RawValue != null && uSettingsModel.RawValue.Length > 0)
                        {
                            localhostInfoSettings = Encoding.Default.GetString(uSettingsModel.RawValue);
                            if (localhostSetting == null)
                            {
                                localDBUtils.InsertUserSettings(WFSConstant.NETWORK_INFO, localhostInfoSettings, true);
                            }
                            else
                            {
                                localDBUtils.UpdateUserSettings(WFSConstant.NETWORK_INFO, localhostInfoSettings, true);
                            }
                        }

                        // Device info follows the same rule as the two settings above.
                        localhostSetting = localDBUtils.GetUserSettings(WFSConstant.DEVICE_INFO, true);
                        uSettingsModel = dBContext.UserSettingsModel.Where(item => item.PropName.Equals(WFSConstant.DEVICE_INFO)).FirstOrDefault();
                        if (uSettingsModel != null && uSettingsModel.RawValue != null && uSettingsModel.RawValue.Length > 0)
                        {
                            localhostInfoSettings = Encoding.Default.GetString(uSettingsModel.RawValue);
                            if (localhostSetting == null)
                            {
                                localDBUtils.InsertUserSettings(WFSConstant.DEVICE_INFO, localhostInfoSettings, true);
                            }
                            else
                            {
                                localDBUtils.UpdateUserSettings(WFSConstant.DEVICE_INFO, localhostInfoSettings, true);
                            }
                        }
                    }
                    finally
                    {
                        localDBUtils.PerformCleanup();
                    }

                }

            }
            catch (Exception ex)
            {
                // The error is only logged, so StartImportSession returns normally and callers see
                // whatever the lists hold: LoadedAPs is null if the networks were not read.
                _logger.Error(ex);
            }
        }//ImportSQLiteSessionFile
        
        /// <summary>
        /// A path ending in ".csv" or ".CSV" is read as CSV; mixed case such as ".Csv" goes to the
        /// database branch. Only the database branch loads speed tests and copies settings.
        /// </summary>
        private void ImportMDBSessionFile()
        {
            if (LocationToImport.EndsWith(".csv") || LocationToImport.EndsWith(".CSV"))
            {
                _logger.Info("Received file is a CSV, CSV loader will be used...");
                try
                {
                    // Cleared so networks from an earlier import do not remain.
                    LoadedAPs = new List<WirelessAPInfo>();
                    using (StreamReader sr = new StreamReader(LocationToImport))
                    {
                        // Counts lines only to skip the first one, which is a header.
                        int i = 0;
                        Dictionary<string, WirelessAPInfo> uniqueBSSIDMAP = new Dictionary<string, WirelessAPInfo>();
                        while (!sr.EndOfStream)
                        {
                            try
                            {
                                string dataLine = sr.ReadLine();
                                if (i == 0)
                                {
                                    i++;
                                    continue;
                                }

                                i++;
                                // Columns are expected in the order SSID, BSSID, RSSI, channel,
                                // timestamp. A line with fewer than five fields throws
                                // IndexOutOfRangeException, which the per-line catch logs before
                                // moving on.
                                string[] columns = CSVUtils.SmartSplit(dataLine, ',');
                                WirelessAPInfo newItem = new WirelessAPInfo();
                                newItem.SSID = columns[0];

                                if (string.IsNullOrEmpty(newItem.SSID))
                                {
                                    newItem.SSID = "[Hidden]";
                                }
                                newItem.BSSID = trim(columns[1]);
                                newItem.RSSI = trim(columns[2]);
                                newItem.Channel = trim(columns[3]);
                                newItem.TimeStamp = trim(columns[4]);
                                newItem.BSSIDNote = "";
                                newItem.IsLoadedFromFile = true;
                                // The first line for a BSSID wins and later duplicates are
                                // skipped. The key is the exact trimmed text, so the same BSSID in
                                // another letter case counts as new.
                                if (uniqueBSSIDMAP.ContainsKey(newItem.BSSID))
                                {
                                    continue;
                                }

                                LoadedAPs.Add(newItem);
                                uniqueBSSIDMAP[newItem.BSSID] = newItem;
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex);
                            }
                        }
                        _logger.Info("Loaded " + LoadedAPs.Count + " networks from a csv file...");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    LoadedAPs = null;
                }
            }
            else
            {
                // Any other file is treated as a session database read through DBUtils at the
                // given path.
                WiFiScanner.Classes.Database.DBUtils tempDBUtils = new WiFiScanner.Classes.Database.DBUtils(LocationToImport);
                try
                {
                    // Networks and speed tests load in separate try blocks: without the networks
                    // the import fails, while a speed test failure still keeps the networks.
                    LoadedAPs = tempDBUtils.GetNetworks();
                    LoadedAPs.ForEach(item =>
                    {
                        item.IsLoadedFromFile = true;
                    });

                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    // The networks could not be read, so the import has failed.
                    LoadedAPs = null;
                    return;
                }


                try
                {
                    LoadedSpeedTestResults = tempDBUtils.GetSpeedTestResults();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
                _logger.Info("Loaded " + LoadedAPs.Count + " networks and " + LoadedSpeedTestResults.Count + " speed test results...");

                WiFiScanner.Classes.Database.DBUtils localDBUtils = new WiFiScanner.Classes.Database.DBUtils(WiFiScanner.Classes.Utils.CommonApplicationData.Instance.DatabaseFilePath);
                try
                {

                    //DB should have following user settings,
                    //1. Local host info
                    //2. Network info
                    //3. Device info

                    var localhostSetting = localDBUtils.GetUserSettings(WFSConstant.LOCALHOST_INFO, true);
                    // Unlike the SQLite path, whatever GetUserSettings returns for the import file is
                    // written, with no check for an empty value. These calls sit outside any try, so
                    // their errors reach the caller of StartImportSession.
                    var importSetting = tempDBUtils.GetUserSettings(WFSConstant.LOCALHOST_INFO, true);

                    if (localhostSetting == null)
                    {
                        localDBUtils.InsertUserSettings(WFSConstant.LOCALHOST_INFO, importSetting, true);
                    }
                    else
                    {
                        localDBUtils.UpdateUserSettings(WFSConstant.LOCALHOST_INFO, importSetting, true);
                    }

                    localhostSetting = localDBUtils.GetUserSettings(WFSConstant.NETWORK_INFO, true);
                    importSetting = tempDBUtils.GetUserSettings(WFSConstant.NETWORK_INFO, true);
                    if (localhostSetting == null)
                    {
                        localDBUtils.InsertUserSettings(WFSConstant.NETWORK_INFO, importSetting, true);
                    }
                    else
                    {
                        localDBUtils.UpdateUserSettings(WFSConstant.NETWORK_INFO, importSetting, true);
                    }

                    localhostSetting = localDBUtils.GetUserSettings(WFSConstant.DEVICE_INFO, true);
                    importSetting = tempDBUtils.GetUserSettings(WFSConstant.DEVICE_INFO, true);
                    if (localhostSetting == null)
                    {
                        localDBUtils.InsertUserSettings(WFSConstant.DEVICE_INFO, importSetting, true);
                    }
                    else
                    {
                        localDBUtils.UpdateUserSettings(WFSConstant.DEVICE_INFO, importSetting, true);
                    }

                }
                finally
                {
                    // Both DBUtils instances get PerformCleanup once the settings are copied, also
                    // when the copy throws.
                    localDBUtils.PerformCleanup();
                    tempDBUtils.PerformCleanup();
                }
            }
        }//ImportMDBSessionFile

        /// <summary>
        /// Null and empty strings come back unchanged instead of throwing.
        /// </summary>
        private string trim(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            return input.Trim();
        }//trim

        /// <summary>
        /// Reads the first 16 bytes and looks for "SQLite format", the text SQLite database files
        /// start with. A missing file returns false. In a file shorter than 16 bytes, ReadByte
        /// gives -1, stored as 0xFF, so the text is not found and the result is also false.
        /// </summary>
        public static bool isSQLiteDatabase(String pathToFile)
        {
            bool rspValue = false;
            if (File.Exists(pathToFile))
            {
                using (FileStream fs = new FileStream(pathToFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] rawBytes = new byte[16];
                    for (int i = 0; i < 16; i++)
                        rawBytes[i] = (byte)fs.ReadByte();
                    //rawBytes now contains the first 16 chars from the database file
                    
                    string rsp = Encoding.UTF8.GetString(rawBytes);
                    rspValue = rsp.Contains("SQLite format");

                    fs.Close();
                }
            }

            return rspValue;
        }//isSQLiteDatabase


    }//ImportSession
}
