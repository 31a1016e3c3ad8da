/*
 * The network the system's Wi-Fi adapter is connected to, read through the Native Wi-Fi API:
 * the current connection of the first ready interface, joined with that BSS's entry of the BSS
 * list for its signal, channel and information elements.
 */
using System;
using log4net;

namespace WiFiScanner.Classes.Utils
{
    /// <summary>
    /// Looks up the connected network.
    /// </summary>
    public static class ConnectedNetwork
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ConnectedNetwork));

        /// <summary>
        /// The connected network, or null when no interface is connected or the API fails.
        /// </summary>
        public static WirelessAPInfo GetConnectedNetworkDetails()
        {
            // Declared outside the try so the finally block can close the handle after a failure
            // partway through; it stays null if the WlanClient constructor throws.
            WlanClient wlanClient = null;
            try
            {
                wlanClient = new WlanClient();
                foreach (WlanClient.WlanInterface wlanInterface in wlanClient.Interfaces)
                {
                    // Interfaces that are not connected are skipped, and the return below ends the
                    // loop, so the first connected interface in enumeration order is the one
                    // reported.
                    if (wlanInterface.InterfaceState != Wlan.WlanInterfaceState.Connected)
                    {
                        continue;
                    }

                    Wlan.WlanConnectionAttributes connection = wlanInterface.CurrentConnection;
                    Wlan.WlanAssociationAttributes association = connection.wlanAssociationAttributes;
                    // The BSSID is formatted with the same helper used on the BSS list entries, so
                    // the Equals check below compares like with like.
                    string bssid = WFSUtils.CovertBytesToMacAddress(association.Dot11Bssid.GetAddressBytes());

                    WirelessAPInfo ap = new WirelessAPInfo();
                    ap.SSID = WFSUtils.GetStringForSSID(association.dot11Ssid);
                    ap.BSSID = bssid;
                    ap.IsConnected = true;
                    ap.VendorOUI = OUIManager.GetSharedOUIManager().GetVendorName(bssid);
                    // Signal quality converted to dBm is only a fallback; a matching BSS entry
                    // replaces it with its own RSSI.
                    ap.RSSI = WFSUtils.SignalTypeQualityTodBm((int)association.wlanSignalQuality).ToString();
                    ap.Authentication = connection.wlanSecurityAttributes.dot11AuthAlgorithm.ToString();
                    ap.Encryption = connection.wlanSecurityAttributes.dot11CipherAlgorithm.ToString();
                    ap.TimeInMillis = WFSUtils.CurrentTimeMillis();
                    ap.LastSeen = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");

                    foreach (Wlan.WFSWlanBssSettings bss in wlanInterface.GetNetworkBssList())
                    {
                        if (!bssid.Equals(WFSUtils.CovertBytesToMacAddress(bss.BaseEntry.dot11Bssid)))
                        {
                            continue;
                        }
                        // Positive readings are clamped to 0: for example 5 becomes "0", while -60
                        // stays "-60".
                        ap.RSSI = Math.Min(bss.BaseEntry.rssi, 0).ToString();
                        ap.Channel = WIFiScanner.WirelessInfo.ConvertToChannel(bss.BaseEntry.chCenterFrequency);
                        ap.ChannelBand = WIFiScanner.WirelessInfo.GetChannelBand(bss.BaseEntry.chCenterFrequency);
                        // The beacon period counts units of 1024 microseconds, so multiplying
                        // gives milliseconds: 100 becomes 102.4.
                        ap.BeaconInterval = bss.BaseEntry.BeaconPeriod * 1.024;
                        ap.CapabilityHex = BitConverter.ToString(BitConverter.GetBytes(bss.BaseEntry.capabilityInformation)).Replace("-", "");
                        ap.ieData = BitConverter.ToString(bss.IEs).Replace("-", " ");
                        ap.rawIEData = bss.IEs;
                        break;
                    }
                    // The network is returned even when no BSS entry matched; Channel, band and IE
                    // fields then keep their defaults.
                    return ap;
                }
            }
            catch (Exception e)
            {
                // The error is only logged, and the method falls through to return null.
                logger.Error("ConnectedNetwork: can't read the connected network", e);
            }
            finally
            {
                if (wlanClient != null)
                {
                    wlanClient.closeHandle();
                }
            }
            // Reached when no interface is connected or the API call failed.
            return null;
        }
    }
}
