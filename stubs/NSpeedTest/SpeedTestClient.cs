/*
 * Stands in for the NSpeedTest library (not served here): fetches the speed-test configuration
 * (client position) and the server list over HTTP, both as XML, and returns the servers sorted
 * nearest first. Distances are worked out here (haversine), since Mono has no System.Device.
 * The addresses are built from BaseUrl, a static field, so tests point it at a loopback server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using log4net;
using NSpeedTest.Models;

namespace NSpeedTest
{
    /// <summary>
    /// Speed-test client. Only GetSettings is used by the program; the measuring members of the
    /// interface are done by the program's own SpeedTestNet classes instead.
    /// </summary>
    public class SpeedTestClient : ISpeedTestClient
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SpeedTestClient));

        /// <summary>
        /// Base address of the configuration and server list; "speedtest-config.php" and
        /// "speedtest-servers.php" are appended to it.
        /// </summary>
        public static string BaseUrl = "http://www.speedtest.net/";

        private const double EarthRadiusKm = 6371.0;

        /// <summary>
        /// Downloads the client position and the server list and returns the servers sorted by
        /// distance, nearest first. Throws when either download or its XML fails.
        /// </summary>
        public Settings GetSettings()
        {
            string stamp = "?x=" + DateTime.Now.ToFileTime();
            XElement client;
            List<Server> servers;
            using (WebClient web = new WebClient())
            {
                XDocument config = XDocument.Parse(web.DownloadString(BaseUrl + "speedtest-config.php" + stamp));
                client = config.Root.Element("client");
                XDocument list = XDocument.Parse(web.DownloadString(BaseUrl + "speedtest-servers.php" + stamp));
                servers = list.Root.Descendants("server").Select(ReadServer).ToList();
            }

            double lat = ReadDouble(client, "lat");
            double lon = ReadDouble(client, "lon");
            foreach (Server server in servers)
            {
                server.Distance = DistanceKm(lat, lon, server.Latitude, server.Longitude);
            }

            Settings settings = new Settings();
            settings.Servers = servers.OrderBy(s => s.Distance).ToList();
            logger.Debug("GetSettings: " + settings.Servers.Count + " servers");
            return settings;
        }

        /// <summary>Not used by the program.</summary>
        public int TestServerLatency(Server server, int retryCount = 3)
        {
            throw new NotSupportedException("Latency is measured by SpeedTestNet.DownloadManager.");
        }

        /// <summary>Not used by the program.</summary>
        public double TestDownloadSpeed(Server server, int simultaniousDownloads = 2, int retryCount = 2)
        {
            throw new NotSupportedException("Download speed is measured by SpeedTestNet.DownloadManager.");
        }

        /// <summary>Not used by the program.</summary>
        public double TestUploadSpeed(Server server, int simultaniousUploads = 2, int retryCount = 2)
        {
            throw new NotSupportedException("Upload speed is measured by SpeedTestNet.UploadManager.");
        }

        private static Server ReadServer(XElement e)
        {
            Server server = new Server();
            server.Id = (int)ReadDouble(e, "id");
            server.Name = (string)e.Attribute("name");
            server.Country = (string)e.Attribute("country");
            server.Sponsor = (string)e.Attribute("sponsor");
            server.Host = (string)e.Attribute("host");
            server.Url = (string)e.Attribute("url");
            server.Latitude = ReadDouble(e, "lat");
            server.Longitude = ReadDouble(e, "lon");
            return server;
        }

        private static double ReadDouble(XElement e, string name)
        {
            return double.Parse((string)e.Attribute(name), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>Great-circle distance in km between two positions given in degrees.</summary>
        private static double DistanceKm(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = ToRadians(lat2 - lat1);
            double dLon = ToRadians(lon2 - lon1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}
