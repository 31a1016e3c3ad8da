using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using WiFiScanner.Classes.Database.entity;
using WiFiScanner.Classes.Utils;

namespace WiFiScanner
{
    /// <summary>
    /// Writes the current scan and speed-test results to an SQLite session file (*.wifi-scanner),
    /// the format ImportSession reads back. The rows are written to the export database and that
    /// file is then copied to the chosen path.
    /// </summary>
    public class ExportSession
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ExportSession));

        private string LocationToExport = "";

        /// <summary>
        /// Keeps the path of the session file to write.
        /// </summary>
        public ExportSession(string targetPath)
        {
            LocationToExport = targetPath;
        }

        /// <summary>
        /// Saves the networks, speed tests and connected network the program holds now.
        /// </summary>
        public void StartExportingSession()
        {
            List<WirelessAPInfo> apInfos = MainWindowViewModel.Instance.ScanGridView.Context.AllResultsForExport;
            logger.Debug("Total networks to export are: " + apInfos.Count.ToString());
            List<SpeedTestResultData> speedTestResults = MainWindowViewModel.Instance.SpeedTestViewModel.SpeedTestResults.ToList();
            WirelessAPInfo connectedNetwork = MainWindowViewModel.Instance.ConnectedNetwork;
            ExportSessionData(apInfos, speedTestResults, connectedNetwork == null ? null : connectedNetwork.BSSID);
        }

        /// <summary>
        /// Writes the given networks, speed tests and connected BSSID with the device, network and
        /// local host information to the session file. Returns false when nothing was written.
        /// </summary>
        public bool ExportSessionData(List<WirelessAPInfo> apInfos, List<SpeedTestResultData> speedTestResults, string connectedBSSID)
        {
            if (string.IsNullOrEmpty(LocationToExport))
            {
                return false;
            }

            try
            {
                using (DBContext context = new DBContext(true))
                {
                    // The export database is reused, so the rows of the last export go first.
                    context.Database.ExecuteSqlCommand("delete from wifi_scan_data");
                    context.Database.ExecuteSqlCommand("delete from speed_test_data");
                    context.Database.ExecuteSqlCommand("delete from user_settings where PropName in (@p0, @p1, @p2, @p3)",
                        WFSConstant.CONNECTED_BSSID, WFSConstant.DEVICE_INFO, WFSConstant.NETWORK_INFO, WFSConstant.LOCALHOST_INFO);

                    foreach (WirelessAPInfo ap in apInfos)
                    {
                        context.WiFiScanDataModel.Add(new WiFiScanDataModel
                        {
                            SSID = ap.SSID,
                            BSSID = ap.BSSID,
                            Channel = ToInt(ap.Channel, ap.OriginalChannel),
                            ChannelWidth = ToInt(ap.ChannelWidth, ap.OriginalChannelWidth),
                            Band = ap.ChannelBand,
                            Radio = ap.Radio,
                            RSSI = ToInt(ap.RSSI, 0),
                            LastSeenInSeconds = ap.TimeInMillis / 1000,
                            TimeStamp = (long)ap.TimeStampAsLong,
                            CapabilityHex = ap.CapabilityHex,
                            BeaconInterval = ap.BeaconInterval,
                            BSSIDNote = ap.BSSIDNote,
                            IEData = ap.rawIEData
                        });
                    }

                    foreach (SpeedTestResultData result in speedTestResults)
                    {
                        context.SpeedTestDataModel.Add(new SpeedTestDataModel
                        {
                            SSID = result.SSID,
                            BSSID = result.BSSID,
                            Server = result.Server,
                            DownSpeed = result.DownloadSpeed,
                            UpSpeed = result.UploadSpeed,
                            Delay = result.ConDelay,
                            RSSI = ToInt(result.RSSI, 0),
                            CreatedDateInSeconds = WFSUtils.ToUnixTimestamp(result.CreatedDate)
                        });
                    }

                    if (!string.IsNullOrEmpty(connectedBSSID))
                    {
                        context.UserSettingsModel.Add(new UserSettingsModel { PropName = WFSConstant.CONNECTED_BSSID, PropValue = connectedBSSID });
                    }
                    AddInfoSetting(context, WFSConstant.DEVICE_INFO, () => WFSUtils.GetDeviceInformation());
                    AddInfoSetting(context, WFSConstant.NETWORK_INFO, () => WFSUtils.GetNetworkInformations());
                    AddInfoSetting(context, WFSConstant.LOCALHOST_INFO, () => WFSUtils.GetLocalSystemInfo().ToString());

                    context.SaveChanges();
                }

                File.Copy(CommonApplicationData.Instance.SQLiteExportSessionDBFilePath, LocationToExport, true);
                logger.Info("Session exported to " + LocationToExport);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("Unable to export session to " + LocationToExport, ex);
                return false;
            }
        }

        /// <summary>
        /// Adds one information text as raw bytes, the way ImportSession decodes it; a text that can't
        /// be had is logged and left out.
        /// </summary>
        private static void AddInfoSetting(DBContext context, string name, Func<string> getValue)
        {
            try
            {
                string value = getValue();
                if (!string.IsNullOrEmpty(value))
                {
                    context.UserSettingsModel.Add(new UserSettingsModel { PropName = name, RawValue = Encoding.Default.GetBytes(value) });
                }
            }
            catch (Exception ex)
            {
                logger.Error("Unable to read " + name + " for the session", ex);
            }
        }

        private static int ToInt(string text, int fallback)
        {
            int value;
            return int.TryParse(text, out value) ? value : fallback;
        }
    }
}
