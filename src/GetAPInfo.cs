/*
 * Scans for Wi-Fi access points and turns each BSS entry into a WirelessAPInfo. It scans each
 * ready WLAN interface, or only the one whose name matches the given device. It waits for the scan
 * to finish or time out, then reads the BSS list and the available-network list. The two lists are
 * matched by SSID to fill in security details. Per-AP delete and insert statements for the ap_info
 * table are run in the background. The results are raised through DidCollectScanResultsEvent and
 * then returned. The WlanClient handle is closed in the finally block whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Documents;
using log4net;
using WiFiScanner.Classes.Database.entity;
using WiFiScanner.Properties;
using static WiFiScanner.Wlan;

namespace WiFiScanner
{
    class GetAPInfo
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(GetAPInfo));

        public delegate void DidCollectScanResults(LinkedList<WirelessAPInfo> aps);
        
        /// <summary>
        /// Starting with a no-op handler lets the event be invoked without a null check.
        /// </summary>
        public event DidCollectScanResults DidCollectScanResultsEvent = (a) => { };

        /// <summary>
        /// A null device means every interface that is not NotReady gets scanned and its results
        /// merged into one list.
        /// </summary>
        public LinkedList<WirelessAPInfo> GetWirelessInfo(Classes.ScanDevice device)
        {
            WlanClient wlanClient = new WlanClient();
            int scanTimeout = 5000;//milliseconds
            try
            {
                WIFiScanner.WirelessInfo wirelessInfo = new WIFiScanner.WirelessInfo();
                LinkedList<WirelessAPInfo> apInfoList = new LinkedList<WirelessAPInfo>();

                int scanRetiesCount = 0;

                string connectedBSSID = "";

                List<string> dbQueries = new List<string>();

                List<string> currentlyFoundBSSIDs = new List<string>();

                // An exception for one interface is logged and the loop moves on, so partial
                // results are still returned.
                foreach (WlanClient.WlanInterface wlanInterface in wlanClient.Interfaces)
                {
                    try
                    {
                        if (wlanInterface.InterfaceState == Wlan.WlanInterfaceState.NotReady)
                        {
                            continue;
                        }
                        if (device != null)
                        {
                            if (!device.DeviceControlPanelName.Equals(wlanInterface.InterfaceName.ToString()))
                            {
                                continue;
                            }
                        }

                        wlanInterface.Scan();

                        // passedTime starts at 100 and only passedTime is reset for each
                        // interface. The loop below therefore sleeps at most 49 times, about 4.9 s
                        // per interface, and the lists are read whether or not getDoneScanning
                        // became true.
                        int sleepingTime = 100;
                        int passedTime = 100;
                        while (!wlanClient.getDoneScanning() && scanTimeout > passedTime)
                        {
                            scanRetiesCount++;
                            Thread.Sleep(sleepingTime);
                            passedTime += sleepingTime;

                            if (scanTimeout <= passedTime)
                            {
                                //enough waiting...
                                break;
                            }
                        }

                        try
                        {
                            // The connected BSSID is read again for each interface, so each
                            // interface's own connection is used.
                            connectedBSSID = "";
                            if (string.IsNullOrEmpty(connectedBSSID))
                            {
                                //we need these values at two places, so just get it once per Wlan interface
                                //for Connected Bssid
                                Wlan.WlanConnectionAttributes connectionAttributes = wlanInterface.CurrentConnection;
                                PhysicalAddress bssid = connectionAttributes.wlanAssociationAttributes.Dot11Bssid;
                                connectedBSSID = convertInForm(bssid);
                            }
                        }catch(Exception ex)
                        {
                            _logger.Error("GetAPIInfo::Exception at GetWirelessInfo", ex);
                        }

                        //list all network BSSID information
                        Wlan.WFSWlanBssSettings[] networkBssList = wlanInterface.GetNetworkBssList();

                        //This gets SSID, WEP_Enabled, PHY_Type flags, RSSI
                        Wlan.WlanAvailableNetwork[] networks = wlanInterface.GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags.IncludeAllManualHiddenProfiles);
                        // The first network seen for each SSID wins, and empty SSIDs are skipped,
                        // so hidden entries never get details from this map.
                        Dictionary<string, Wlan.WlanAvailableNetwork> networkNames = new Dictionary<string, Wlan.WlanAvailableNetwork>();
                        foreach (Wlan.WlanAvailableNetwork network in networks)
                        {
                            String temp = WFSUtils.GetStringForSSID(network.dot11Ssid);
                            if (!string.IsNullOrEmpty(temp))
                            {
                                if (!networkNames.ContainsKey(temp))
                                {
                                    networkNames.Add(temp, network);
                                }
                            }
                        }

                        foreach (Wlan.WFSWlanBssSettings bssSettings in networkBssList)
                        {
                            // A failure while building one entry is logged and only that entry is
                            // skipped.
                            try
                            {
                                WirelessAPInfo apInfo = new WirelessAPInfo();

                                string tempSSIDStr = WFSUtils.GetStringForSSID(bssSettings.BaseEntry.dot11Ssid);

                                if (string.IsNullOrEmpty(tempSSIDStr))
                                    apInfo.SSID = "[Hidden]";
                                else
                                    apInfo.SSID = tempSSIDStr;


                                //BSSID information: http://en.wikipedia.org/wiki/BSSID
                                byte[] bssidBytes = bssSettings.BaseEntry.dot11Bssid;
                                string macAddress = WFSUtils.CovertBytesToMacAddress(bssidBytes);
                                apInfo.BSSID = macAddress;
                                apInfo.VendorOUI = OUIManager.GetSharedOUIManager().GetVendorName(macAddress);

                                // Both strings come from WFSUtils.CovertBytesToMacAddress, so
                                // plain string equality matches them.
                                if (connectedBSSID.Equals(apInfo.BSSID))
                                    apInfo.IsConnected = true;
                                else
                                    apInfo.IsConnected = false;

                                // Positive RSSI readings are reported as "0".
                                if (bssSettings.BaseEntry.rssi > 0)
                                    apInfo.RSSI = "0";
                                else
                                    apInfo.RSSI = bssSettings.BaseEntry.rssi.ToString();

                                try
                                {
                                    // Formats as days plus time, for example "3d 04:05:06"; on
                                    // failure these three fields keep their defaults.
                                    apInfo.TimeStamp = WFSUtils.getTimespanFromUlong(bssSettings.BaseEntry.timestamp).ToString("d'd 'hh':'mm':'ss");
                                    apInfo.TimeStampAsLong = bssSettings.BaseEntry.timestamp;
                                    apInfo.CapabilityHex = System.BitConverter.ToString(System.BitConverter.GetBytes(bssSettings.BaseEntry.capabilityInformation)).Replace("-", "");
                                }
                                catch (Exception e)
                                {
                                    _logger.Error(e);
                                }


                                // The beacon period is in 802.11 time units of 1024 microseconds,
                                // so 100 becomes 102.4 ms.
                                apInfo.BeaconInterval = bssSettings.BaseEntry.BeaconPeriod * 1.024;
                                apInfo.Channel = WIFiScanner.WirelessInfo.ConvertToChannel(bssSettings.BaseEntry.chCenterFrequency);
                                apInfo.ChannelBand = WIFiScanner.WirelessInfo.GetChannelBand(bssSettings.BaseEntry.chCenterFrequency);

                                // These start blank and may be filled by
                                // PopulateDetailsFromWlanNetworkObject below.
                                apInfo.Authentication = "";
                                apInfo.Encryption = "";
                                apInfo.NetworkType = "";
                                apInfo.IBSS = "";
                                apInfo.rawIEData = bssSettings.IEs;
                                apInfo.TimeInMillis = WFSUtils.CurrentTimeMillis();

                                // Hex bytes separated by spaces, for example {0x00, 0x05} becomes
                                // "00 05".
                                apInfo.ieData = System.BitConverter.ToString(bssSettings.IEs).Replace("-", " ");
                                if (networkNames.ContainsKey(tempSSIDStr))
                                {
                                    var wlanAvailableNetwork = networkNames[tempSSIDStr];
                                    
                                    wirelessInfo.PopulateDetailsFromWlanNetworkObject(
                                        new Wlan.WlanAvailableNetwork[] { wlanAvailableNetwork },
                                        apInfo, bssSettings, connectedBSSID);
                                    // When no Security value was set, Authentication is used in
                                    // its place.
                                    if (string.IsNullOrEmpty(apInfo.Security))
                                    {
                                        apInfo.Security = apInfo.Authentication;
                                    }
                                }

                                currentlyFoundBSSIDs.Add(apInfo.BSSID);//collect BSSIDs for deletion
                                // Text fields go through SqlQuote; Channel, RSSI and the numeric
                                // BSSID are appended unquoted, and Mode is always written as an
                                // empty string.
                                string apInfoInsertSql = "insert into ap_info (BSSID,SSID,BssidAsNumber,Channel,ChannelBand,ChannelWidth,RSSI,Mode,VendorOUI,Security,LastSeen,CountryCode) values ("
                                    + SqlQuote(apInfo.BSSID) + "," + SqlQuote(apInfo.SSID) + "," + apInfo.getBssidNubmer().ToString() + "," + apInfo.Channel + "," + SqlQuote(apInfo.ChannelBand.ToString(System.Globalization.CultureInfo.InvariantCulture)) + "," + SqlQuote(apInfo.ChannelWidth) + "," + apInfo.RSSI +",''," + SqlQuote(apInfo.VendorOUI) + "," + SqlQuote(apInfo.Security) + "," + apInfo.TimeInMillis.ToString()+ "," + SqlQuote(apInfo.CountryCode) + ")";
                                dbQueries.Add(apInfoInsertSql);

                                apInfoList.AddLast(apInfo);
                            }
                            catch (Exception eoo)
                            {
                                _logger.Error("GetAPIInfo::Exception at GetWirelessInfo - " + eoo.Message);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Unable to finish scan - " + e.Message);
                    }
                }

                // Runs only when at least one entry was built; older rows for BSSIDs missing from
                // this scan are left in the table.
                if(dbQueries.Count > 0)
                {
                    List<string> quotedBssids = new List<string>();
                    foreach (string foundBssid in currentlyFoundBSSIDs)
                    {
                        quotedBssids.Add(SqlQuote(foundBssid));
                    }
                    string bssidsToDelete = string.Join(",", quotedBssids);
                    // Removes earlier rows for every BSSID found now, so the inserts that follow
                    // replace them in the same batch.
                    string deleteOldsql = "delete from ap_info where BSSID in (" + bssidsToDelete + ");";
                    string allsql = string.Join(";", dbQueries);

                    // The continuation runs the batch on a thread-pool thread, and the task is
                    // never awaited. The method returns without waiting for the database, and an
                    // exception from ExecuteBatchSQLs never reaches the caller.
                    Task t = Task.Delay(1).ContinueWith((cw) => {
                        AlertsInfoDBHelper.Instance.ExecuteBatchSQLs(deleteOldsql + ";" + allsql);
                    });
                }

                // Raised synchronously on the calling thread before returning, even when the list
                // is empty.
                DidCollectScanResultsEvent(apInfoList);
                return apInfoList;
            }
            catch (Exception exArg)
            {
                throw exArg;
            }
            finally
            {
                wlanClient.closeHandle();
            }
        }

        /// <summary>
        /// Doubles embedded single quotes and wraps the result, so it's becomes 'it''s' and null
        /// becomes ''.
        /// </summary>
        private static string SqlQuote(string value)
        {
            if (value == null)
            {
                return "''";
            }
            return "'" + value.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Uses the same MAC formatting as the BSS entries so the connected check can compare
        /// strings.
        /// </summary>
        private string convertInForm(PhysicalAddress address)
        {
            byte[] bssidBytes = address.GetAddressBytes();
            string macAddress = WFSUtils.CovertBytesToMacAddress(bssidBytes);
            return macAddress;
        }
    }
}
