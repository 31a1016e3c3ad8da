using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WiFiScanner.Classes.Database.entity
{
    /// <summary>
    /// One network of a saved session in the wifi_scan_data table. Property names are the column
    /// names, because ImportSession reads the rows with "select *".
    /// </summary>
    [Table("wifi_scan_data")]
    public class WiFiScanDataModel
    {
        /// <summary>Row id.</summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        /// <summary>Network name.</summary>
        public string SSID { get; set; }
        /// <summary>Access point MAC address.</summary>
        public string BSSID { get; set; }
        /// <summary>Primary channel number.</summary>
        public int Channel { get; set; }
        /// <summary>Channel width in MHz.</summary>
        public int ChannelWidth { get; set; }
        /// <summary>Band in GHz.</summary>
        public double Band { get; set; }
        /// <summary>Radio type text.</summary>
        public string Radio { get; set; }
        /// <summary>Signal in dBm.</summary>
        public int RSSI { get; set; }
        /// <summary>Last seen, seconds since the Unix epoch.</summary>
        public long LastSeenInSeconds { get; set; }
        /// <summary>Access point uptime from the beacon timestamp, in microseconds.</summary>
        public long? TimeStamp { get; set; }
        /// <summary>Capability field in hex.</summary>
        public string CapabilityHex { get; set; }
        /// <summary>Beacon interval in ms.</summary>
        public double BeaconInterval { get; set; }
        /// <summary>The user's note on this BSSID.</summary>
        public string BSSIDNote { get; set; }
        /// <summary>Raw information elements.</summary>
        public byte[] IEData { get; set; }

        /// <summary>
        /// BSSID and SSID, for the log.
        /// </summary>
        public override string ToString()
        {
            return BSSID + " (" + SSID + ")";
        }
    }
}
