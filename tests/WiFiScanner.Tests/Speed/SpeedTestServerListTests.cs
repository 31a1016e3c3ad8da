/*
 * Tests the start-up lookup of the nearest speed-test servers against a loopback server whose
 * client position and server list are set by the test. The process-wide manager cache is cleared
 * before each lookup, so each call fetches again as on a fresh start. An online run must sort by
 * distance, keep three servers, and save them as CSV lines plus the nearest host in settings. A
 * second start from another position changes the saved host. When the list cannot be fetched, the
 * saved lines are read back instead. The finally block restores the client base URL and clears the
 * cache for other tests.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using NSpeedTest;
using NSpeedTest.Models;
using SpeedTestServer;
using Xunit;

namespace WiFiScanner.Tests.Speed
{
    /// <summary>
    /// Start-up server lookup (App -> SpeedTestNetManager.LoadAndSetNearestSpeedTestServer) against
    /// the loopback speed-test server, then the same lookup offline.
    /// </summary>
    public class SpeedTestServerListTests
    {
        /// <summary>Forgets the process-wide cached settings and servers, as at a new start.</summary>
        private static void ResetManagerCache()
        {
            foreach (string name in new[] { "settings", "serversToUse" })
            {
                // GetField returns null if a field of that name is missing, so a renamed field
                // makes SetValue throw here.
                typeof(SpeedTestNetManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        /// <summary>A loopback port with nothing listening on it.</summary>
        internal static int ClosedPort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped again, so nothing
            // listens there.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void NearestServersAreSortedSavedAndReadBackOffline()
        {
            Properties.Settings settings = Properties.Settings.Default;
            string oldBaseUrl = SpeedTestClient.BaseUrl;
            try
            {
                using (LoopbackSpeedTestServer server = new LoopbackSpeedTestServer())
                {
                    server.Start();
                    // From client (48,11), Near at (48.1,11.1) is about 0.14 away, Second about
                    // 1.1, Middle about 4.5 and Far far more. Only the three nearest are kept, in
                    // that order.
                    server.ClientLatitude = 48.0;
                    server.ClientLongitude = 11.0;
                    server.AddServer(1, "Far", 10.0, 70.0, "127.0.0.1:1");
                    server.AddServer(2, "Near, \"quoted\"", 48.1, 11.1);
                    server.AddServer(3, "Middle", 52.0, 13.0, "127.0.0.1:3");
                    server.AddServer(4, "Second", 47.5, 10.0, "127.0.0.1:4");
                    SpeedTestClient.BaseUrl = server.BaseUrl;
                    ResetManagerCache();
                    // Clears the saved host and lines, so the asserts below see only what this
                    // lookup writes.
                    settings.PreviousHost = "";
                    settings.NearestServers = new StringCollection();

                    SpeedTestNetManager.LoadAndSetNearestSpeedTestServer();

                    Assert.Equal(new[] { "Near, \"quoted\"", "Second", "Middle" },
                        SpeedTestNetManager.GetNearestServers().Select(s => s.Name).ToArray());
                    // Near was added without a host, and the saved host equals the stub's own, as
                    // the IP and port checks below confirm.
                    Assert.Equal(server.Host, settings.PreviousHost);
                    Assert.Equal(3, settings.NearestServers.Count);
                    Server nearest = new Server();
                    // The name holds a comma and quotes, and it must survive the CSV round trip.
                    Assert.True(nearest.LoadFromCSVLine(settings.NearestServers[0]));
                    Assert.Equal("Near, \"quoted\"", nearest.Name);
                    Assert.Equal("127.0.0.1", nearest.ipAddress());
                    Assert.Equal(server.Port, nearest.Port());
                    // A line with only two fields is rejected.
                    Assert.False(new Server().LoadFromCSVLine("\"1\",\"only two fields\""));

                    // A later start from elsewhere uses that start's nearest server.
                    server.ClientLatitude = 52.0;
                    // From (52,13) Middle is at distance 0, so it becomes the nearest and its host
                    // is saved.
                    server.ClientLongitude = 13.0;
                    ResetManagerCache();
                    SpeedTestNetManager.LoadAndSetNearestSpeedTestServer();
                    Assert.Equal("127.0.0.1:3", settings.PreviousHost);
                    Assert.Equal("Middle", SpeedTestNetManager.GetServerForHost("127.0.0.1:3").Name);
                }

                // Offline: the list cannot be fetched, so the saved lines are used.
                SpeedTestClient.BaseUrl = "http://127.0.0.1:" + ClosedPort() + "/";
                // With the cache cleared and the list unreachable, the lookup falls back to the
                // lines saved by the second start.
                ResetManagerCache();
                // Saved from (52,13): Middle 0, Near about 4.3 and Second about 5.4, nearest
                // first.
                Assert.Equal(new[] { "Middle", "Near, \"quoted\"", "Second" },
                    SpeedTestNetManager.GetNearestServers().Select(s => s.Name).ToArray());
                // A host not among the saved servers finds nothing.
                Assert.Null(SpeedTestNetManager.GetServerForHost("127.0.0.1:9"));
            }
            finally
            {
                SpeedTestClient.BaseUrl = oldBaseUrl;
                ResetManagerCache();
            }
        }
    }
}
