/*
 * Stands in for the NSpeedTest library (not served here): the server entry of the speed-test
 * server list, as SpeedTestClient reads it from the list's <server> elements. The program's own
 * members of this class (CSV line, host and port parts) are in src/NSpeedTest/Server.cs.
 * Compiled into the program, because SpeedTestClient implements the program's ISpeedTestClient.
 */
namespace NSpeedTest.Models
{
    /// <summary>
    /// One speed-test server. Host is "host:port" of its TCP test service; Distance is the
    /// great-circle distance in km from the client position given by the configuration.
    /// </summary>
    public partial class Server
    {
        /// <summary>Server id in the list.</summary>
        public int Id { get; set; }

        /// <summary>Server name, usually its city.</summary>
        public string Name { get; set; }

        /// <summary>Country of the server.</summary>
        public string Country { get; set; }

        /// <summary>Who runs the server.</summary>
        public string Sponsor { get; set; }

        /// <summary>"host:port" of the TCP test service.</summary>
        public string Host { get; set; }

        /// <summary>HTTP address of the server's upload page.</summary>
        public string Url { get; set; }

        /// <summary>Latitude in degrees.</summary>
        public double Latitude { get; set; }

        /// <summary>Longitude in degrees.</summary>
        public double Longitude { get; set; }

        /// <summary>Distance from the client in km.</summary>
        public double Distance { get; set; }

        /// <summary>Text used in logs.</summary>
        public override string ToString()
        {
            return "Server: id=" + Id + ", name=" + Name + ", country=" + Country + ", sponsor=" + Sponsor
                + ", host=" + Host + ", distance=" + Distance.ToString("0.0") + " km";
        }
    }
}
