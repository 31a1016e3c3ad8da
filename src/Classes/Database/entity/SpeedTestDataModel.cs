using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WiFiScanner.Classes.Database.entity
{
    /// <summary>
    /// One speed test result of a saved session in the speed_test_data table. Property names are the
    /// column names, because ImportSession reads the rows with "select *".
    /// </summary>
    [Table("speed_test_data")]
    public class SpeedTestDataModel
    {
        /// <summary>Row id.</summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        /// <summary>Network name.</summary>
        public string SSID { get; set; }
        /// <summary>Access point MAC address.</summary>
        public string BSSID { get; set; }
        /// <summary>Speed test server.</summary>
        public string Server { get; set; }
        /// <summary>Download speed.</summary>
        public double DownSpeed { get; set; }
        /// <summary>Upload speed.</summary>
        public double UpSpeed { get; set; }
        /// <summary>Connection delay in ms.</summary>
        public double Delay { get; set; }
        /// <summary>Signal in dBm.</summary>
        public int RSSI { get; set; }
        /// <summary>When the test ran, seconds since the Unix epoch.</summary>
        public long CreatedDateInSeconds { get; set; }
    }
}
