/*
 * Plain data record for one device found by a network scan: text fields for its name, addresses,
 * vendor, icon name and first/last-seen times, plus new and ping flags.
 */
namespace WiFiScanner.NetworkScan
{
    public class NetworkScanResult
    {
        public int id { get; set; }
        public string deviceName { get; set; }
        public string ipAddress { get; set; }
        public string firstFound { get; set; }
        public string lastSeen { get; set; }
        public string macAddress { get; set; }
        public string imageName { get; set; }
        public string vendor { get; set; }
        public bool isNew { get; set; }
        public bool wasPingSuccess { get; set; }

        /// <summary>
        /// Leaves out id, times and flags.
        /// </summary>
        public override string ToString()
        {
            return "deviceName: " + this.deviceName + " ipAddress " + this.ipAddress +
                " macAddress " + this.macAddress + " imageName " + this.imageName + " vendor " + this.vendor;
        }
    }
}
