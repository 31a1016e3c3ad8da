/*
 * Shared helpers: byte, MAC, SSID and hex text, time conversions, BSSID numbers, the MHz to channel
 * maps of the three bands, speed maths, file dialogs and the host queries (shell commands, adapter
 * and network details) that the About window and saved sessions show.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using log4net;
using Microsoft.Win32;

namespace WiFiScanner
{
    /// <summary>
    /// Static helpers used across the program.
    /// </summary>
    public static partial class WFSUtils
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(WFSUtils));

        /// <summary>
        /// Lowest centre frequency (MHz) of the 6 GHz band; channel 1 is 5955 MHz.
        /// </summary>
        public static int SIX_GHz_START_FREQUENCY = 5950;

        #region bytes, MAC and SSID

        /// <summary>
        /// The SSID bytes of a Native Wi-Fi SSID as text (UTF-8).
        /// </summary>
        public static string GetStringForSSID(Wlan.Dot11Ssid ssid)
        {
            if (ssid.SSID == null)
            {
                return "";
            }
            int length = (int)Math.Min(ssid.SSIDLength, (uint)ssid.SSID.Length);
            return Encoding.UTF8.GetString(ssid.SSID, 0, length);
        }

        /// <summary>
        /// Six bytes as a MAC address, e.g. "00:11:22:aa:bb:cc".
        /// </summary>
        public static string CovertBytesToMacAddress(byte[] bytes)
        {
            if (bytes == null)
            {
                return "";
            }
            return string.Join(":", bytes.Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// The bytes in reverse order as hex text with no separator, e.g. {0x01, 0x02} gives
        /// "0201": how a little-endian field reads as one number.
        /// </summary>
        public static string ReverseBytesAndGetString(byte[] bytes)
        {
            if (bytes == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            for (int i = bytes.Length - 1; i >= 0; i--)
            {
                sb.Append(bytes[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// True when bit bitIndex (0 = lowest) of b is set.
        /// </summary>
        public static bool IsBitSet(byte b, int bitIndex)
        {
            return (b & (1 << bitIndex)) != 0;
        }

        /// <summary>
        /// A BSSID text ("aa:bb:cc:dd:ee:ff", any separator) as one number.
        /// </summary>
        public static long getBssidNubmer(string bssid)
        {
            if (string.IsNullOrEmpty(bssid))
            {
                return 0;
            }
            string hex = Regex.Replace(bssid, "[^0-9a-fA-F]", "");
            if (hex.Length == 0)
            {
                return 0;
            }
            return Convert.ToInt64(hex, 16);
        }

        /// <summary>
        /// Two BSSIDs belong to one access point when they differ only in their last hex digit
        /// (the radios of one AP, e.g. "...:f1" and "...:f3").
        /// </summary>
        public static bool doesBSSIDBelongsToSameAP(long bssid1, long bssid2)
        {
            return (bssid1 >> 4) == (bssid2 >> 4);
        }

        /// <summary>
        /// Signal quality (0-100, as Windows reports it) in dBm: 0 is -100 dBm, 100 is -50 dBm.
        /// </summary>
        public static int SignalTypeQualityTodBm(int quality)
        {
            if (quality <= 0)
            {
                return -100;
            }
            if (quality >= 100)
            {
                return -50;
            }
            return (quality / 2) - 100;
        }

        #endregion

        #region text

        /// <summary>
        /// The text with HTML tags removed.
        /// </summary>
        public static string StripHTML(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            return Regex.Replace(input, "<.*?>", string.Empty);
        }

        /// <summary>
        /// The name with characters that a file name can't hold replaced by '_'.
        /// </summary>
        public static string MakeValidFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            StringBuilder sb = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                sb.Append(invalid.Contains(c) ? '_' : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The text with its first character in upper case.
        /// </summary>
        public static string FirstCharToUpper(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            return char.ToUpper(input[0]) + input.Substring(1);
        }

        #endregion

        #region time

        /// <summary>
        /// Milliseconds since 1 January 1970 (UTC).
        /// </summary>
        public static long CurrentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// An 802.11 TSF timestamp (microseconds) as a time span.
        /// </summary>
        public static TimeSpan getTimespanFromUlong(ulong microseconds)
        {
            return TimeSpan.FromTicks((long)(microseconds % (ulong)(TimeSpan.MaxValue.Ticks / 10)) * 10);
        }

        /// <summary>
        /// The span in seconds.
        /// </summary>
        public static double getTimeInSec(TimeSpan span)
        {
            return span.TotalSeconds;
        }

        /// <summary>
        /// Seconds since 1 January 1970 (UTC) as local time.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTimeStamp).ToLocalTime();
        }

        /// <summary>
        /// The date as seconds since 1 January 1970 (UTC).
        /// </summary>
        public static long ToUnixTimestamp(DateTime date)
        {
            return (long)(date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>
        /// A date text as milliseconds since 1 January 1970 (UTC); 0 when it can't be read.
        /// </summary>
        public static long ConvertDateToMiliSecond(string date)
        {
            DateTime parsed;
            if (!DateTime.TryParse(date, out parsed))
            {
                return 0;
            }
            return (long)(parsed.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        #endregion

        #region frequencies

        /// <summary>
        /// 2.4 GHz channel centres on the 2.4 GHz graph's own grid (WFSManager places channel n at
        /// 2406 + 5 x n) to channel: 2411 is 1, 5 MHz steps to 2476 (14).
        /// </summary>
        public static Dictionary<int, int> GetFrquencyToChannelMappingFor24()
        {
            Dictionary<int, int> mapping = new Dictionary<int, int>();
            for (int channel = 1; channel <= 14; channel++)
            {
                mapping[2406 + channel * 5] = channel;
            }
            return mapping;
        }

        /// <summary>
        /// 5 GHz centre frequency (MHz) to channel: 5000 + 5 x channel, channels 1 to 196 in 5 MHz
        /// steps so that every centre frequency the graphs step through has a key.
        /// </summary>
        public static Dictionary<int, int> Get5GHzFrequencyToChannelMapping()
        {
            Dictionary<int, int> mapping = new Dictionary<int, int>();
            for (int channel = 1; channel <= 196; channel++)
            {
                mapping[5000 + channel * 5] = channel;
            }
            return mapping;
        }

        /// <summary>
        /// 6 GHz centre frequency (MHz) to channel: 5950 + 5 x channel, channels 1 to 233; 5935 is
        /// channel 2.
        /// </summary>
        public static Dictionary<int, int> GetSixGHzFrequencyToChannelMappings()
        {
            Dictionary<int, int> mapping = new Dictionary<int, int>();
            mapping[5935] = 2;
            for (int channel = 1; channel <= 233; channel++)
            {
                mapping[SIX_GHz_START_FREQUENCY + channel * 5] = channel;
            }
            return mapping;
        }

        #endregion

        #region speed and memory

        /// <summary>
        /// Megabits per second for bytes moved in the given seconds; 0 when no time has passed.
        /// </summary>
        public static double caculateSpeedInMB(double seconds, long bytes)
        {
            if (seconds <= 0)
            {
                return 0;
            }
            return Math.Round((bytes * 8.0 / 1000000.0) / seconds, 2);
        }

        /// <summary>
        /// Asks the garbage collector to free what it can.
        /// </summary>
        public static void freeAppMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        #endregion

        #region program and host

        /// <summary>
        /// The program's version, e.g. "1.0.0.0".
        /// </summary>
        public static string GetAppVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Runs a command line through the system shell (cmd on Windows, sh elsewhere) and
        /// returns what it printed; "" when it can't run.
        /// </summary>
        public static string executeCommand(string command)
        {
            try
            {
                bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
                ProcessStartInfo info = new ProcessStartInfo
                {
                    FileName = windows ? "cmd.exe" : "/bin/sh",
                    Arguments = windows ? "/c " + command : "-c \"" + command.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(info))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output;
                }
            }
            catch (Exception e)
            {
                logger.Error("WFSUtils: can't run command [" + command + "]", e);
                return "";
            }
        }

        /// <summary>
        /// The Wi-Fi adapter's driver details, "key : value" lines (incl. "Radio types
        /// supported"), as the system reports them.
        /// </summary>
        public static string GetDeviceInformation()
        {
            return executeCommand("netsh wlan show drivers");
        }

        /// <summary>
        /// The Wi-Fi adapter's driver details with the adapter name and firmware the caller
        /// knows in front.
        /// </summary>
        public static string GetDeviceInformation(string adapterName, string adapterFirmware)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(adapterName))
            {
                sb.Append("Adapter : ").Append(adapterName).Append('\n');
            }
            if (!string.IsNullOrEmpty(adapterFirmware))
            {
                sb.Append("Firmware : ").Append(adapterFirmware).Append('\n');
            }
            sb.Append(GetDeviceInformation());
            return sb.ToString();
        }

        /// <summary>
        /// The Wi-Fi interfaces' state as the system reports it; its first two lines are a
        /// blank line and a heading.
        /// </summary>
        public static string GetNetworkInformations()
        {
            return executeCommand("netsh wlan show interfaces");
        }

        /// <summary>
        /// Name, addresses and adapter of this computer, from its active wireless (else first
        /// active) network interface.
        /// </summary>
        public static LocalSystemInfo GetLocalSystemInfo()
        {
            LocalSystemInfo info = new LocalSystemInfo();
            try
            {
                if (string.IsNullOrEmpty(info.PCName))
                {
                    info.PCName = Environment.MachineName;
                }
                // The driver query's version line, e.g. "    Version : 22.130.0.5".
                string versionLine = GetDeviceInformation().Split('\n').FirstOrDefault(l => l.Split(':')[0].Trim() == "Version");
                if (versionLine != null)
                {
                    info.DriverVersion = versionLine.Substring(versionLine.IndexOf(':') + 1).Trim();
                }
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToArray();
                NetworkInterface nic = nics.FirstOrDefault(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) ?? nics.FirstOrDefault();
                if (nic == null)
                {
                    return info;
                }
                info.AdapterName = nic.Description;
                info.PCMAC = CovertBytesToMacAddress(nic.GetPhysicalAddress().GetAddressBytes());
                IPInterfaceProperties props = nic.GetIPProperties();
                UnicastIPAddressInformation address = props.UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                if (address != null)
                {
                    info.PCIP = address.Address.ToString();
                    info.Subnet = address.IPv4Mask?.ToString() ?? "";
                }
                info.GatewayIP = string.Join(" ", props.GatewayAddresses.Select(g => g.Address.ToString()));
                info.DNS = string.Join(" ", props.DnsAddresses.Select(d => d.ToString()));
            }
            catch (Exception e)
            {
                logger.Error("WFSUtils: can't read the local system information", e);
            }
            return info;
        }

        /// <summary>
        /// True when the program's update server answers.
        /// </summary>
        public static bool IsInternetReachable()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(WFSConstant.APP_UPDATE_APPCAST_URL).GetLeftPart(UriPartial.Authority));
                request.Method = "HEAD";
                request.Timeout = 5000;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException e) when (e.Response != null)
            {
                // The server answered, even if with an error status.
                e.Response.Dispose();
                return true;
            }
            catch (Exception e)
            {
                logger.Debug("WFSUtils: internet not reachable - " + e.Message);
                return false;
            }
        }

        #endregion

        #region file dialogs

        private static string ShowSaveDialog(string title, string fileName, string filter)
        {
            SaveFileDialog dialog = new SaveFileDialog { Title = title, FileName = fileName, Filter = filter };
            return dialog.ShowDialog() == true ? dialog.FileName : "";
        }

        private static string ShowOpenDialog(string title, string filter)
        {
            OpenFileDialog dialog = new OpenFileDialog { Title = title, Filter = filter, Multiselect = false };
            return dialog.ShowDialog() == true ? dialog.FileName : "";
        }

        /// <summary>
        /// Asks where to save the scan session; "" when cancelled.
        /// </summary>
        public static string GetSaveSessionFilePath()
        {
            return ShowSaveDialog("Save Session", "wifiscanner-session", "WiFi Scanner session (*." + WFSConstant.WFS_EXTENSION + ")|*." + WFSConstant.WFS_EXTENSION);
        }

        /// <summary>
        /// Asks for a session file (session or CSV) to open, or a CSV file only when isCSV; ""
        /// when cancelled.
        /// </summary>
        public static string GetCSVFilePathToImport(string title, bool isCSV)
        {
            string filter = isCSV ? "CSV files (*.csv)|*.csv" : "WiFi Scanner session (*." + WFSConstant.WFS_EXTENSION + ";*.csv)|*." + WFSConstant.WFS_EXTENSION + ";*.csv";
            return ShowOpenDialog(title, filter);
        }

        /// <summary>
        /// Asks for a packet capture to open; "" when cancelled.
        /// </summary>
        public static string GetOpenPcapFilePath()
        {
            return ShowOpenDialog("Open Pcap", "Packet capture (*.pcap;*.pcapng;*.cap)|*.pcap;*.pcapng;*.cap|All files (*.*)|*.*");
        }

        /// <summary>
        /// Asks where to write a CSV export; "" when cancelled.
        /// </summary>
        public static string GetFilePathCSVExport(string fileName)
        {
            return ShowSaveDialog("Export as CSV", fileName, "CSV files (*.csv)|*.csv");
        }

        /// <summary>
        /// Asks where to save an image (PNG); "" when cancelled.
        /// </summary>
        public static string GetSaveFloorPlanAsImageFilePath(string fileName)
        {
            return ShowSaveDialog("Save as Image", fileName, "PNG image (*.png)|*.png");
        }

        /// <summary>
        /// Asks for a floor plan image; "" when cancelled.
        /// </summary>
        public static string GetFloorImageFilePath()
        {
            return ShowOpenDialog("Select Floor Plan", "Images (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp");
        }

        /// <summary>
        /// Asks for a survey project to import; "" when cancelled.
        /// </summary>
        public static string GetSurveyProjectFilePathForImport()
        {
            return ShowOpenDialog("Import Survey Project", "WiFi survey (*." + WFSConstant.WIFI_SURVEY_EXTENSION + ")|*." + WFSConstant.WIFI_SURVEY_EXTENSION);
        }

        /// <summary>
        /// Asks where to export a survey project; "" when cancelled.
        /// </summary>
        public static string GetExportWiFiSurveyFilePath(string projectName)
        {
            return ShowSaveDialog("Export Survey Project", MakeValidFileName(projectName), "WiFi survey (*." + WFSConstant.WIFI_SURVEY_EXTENSION + ")|*." + WFSConstant.WIFI_SURVEY_EXTENSION);
        }

        #endregion
    }
}
