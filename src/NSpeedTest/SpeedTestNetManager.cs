/*
 * Fetches speedtest.net settings once through SpeedTestClient, takes the first
 * NUMBER_OF_SERVERS_TO_USE servers and caches both in static fields for the rest of the process.
 * The chosen servers are also saved to the NearestServers setting as CSV lines. When a later fetch
 * fails or returns an empty server list, those saved lines are parsed back instead. GetSpeedTestNetSettings
 * and GetNearestServers call each other, and the null checks on settings and serversToUse end that
 * loop after one round.
 */
namespace NSpeedTest {
    using log4net;
    using NSpeedTest.Models;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    public class SpeedTestNetManager {
        private static readonly ILog logger = LogManager.GetLogger ( typeof ( SpeedTestNetManager ) );

        /// <summary>
        /// Read only when the cached list is first built; changing it afterwards does not resize
        /// serversToUse.
        /// </summary>
        public static int NUMBER_OF_SERVERS_TO_USE = 3;

        /// <summary>
        /// Null until the first successful fetch; once set, it is never fetched again.
        /// </summary>
        private static Settings settings = null;

        /// <summary>
        /// Null until SelectServers runs once; every later call returns this same list, unless it
        /// came out empty, in which case the next call selects again.
        /// </summary>
        private static List<Server> serversToUse = null;

        public static void LoadAndSetNearestSpeedTestServer ( ) {
            SpeedTestNetManager.GetSpeedTestNetSettings ( );

            // The settings call already built the cached list, so this returns it without
            // selecting again, and its first entry becomes PreviousHost.
            var servers = GetNearestServers();
            if (servers!=null && servers.Count > 0) {
                Server _serverToUse = servers [ 0 ];
                WiFiScanner.Properties.Settings.Default.PreviousHost = _serverToUse.Host;
                WiFiScanner.Properties.Settings.Default.Save ( );
                logger.Info ( "SetNearestSpeedTestServer: nearest server is.." + _serverToUse.Name );
            }            
        }

        public static Settings GetSpeedTestNetSettings ( ) {

            try {
                Log ( "loading speedtest settings..." );
                // On the first call this loads settings, and GetNearestServers then builds the
                // list; a failure in either step is only logged, so settings may still be null on
                // return.
                if (settings==null) {
                    SpeedTestNetManager.LoadSpeedTestNetSettings ( );
                }
                Log ( "loaded speedtest settings" );
                SpeedTestNetManager.GetNearestServers ( );
            } catch ( Exception ex ) {
                logger.Error ( ex );

            }
            

            return settings;
        }

        /// <summary>
        /// Method which helps to fetch Server matching given host name
        /// </summary>
        /// <param name="host">host to look for in server list</param>
        /// <returns>returns server object on match with given host</returns>
        public static Server GetServerForHost(String host)
        {
            // Hosts are compared without regard to case, first in the cached nearest list and then
            // across every server in the settings; null means no match in either.
            List<Server> cachedServers = SpeedTestNetManager.GetNearestServers();
            host = host.ToLower();
            foreach (Server sr in cachedServers)
            {
                if (sr.Host.ToLower().Equals(host))
                {
                    return sr;
                }
            }
            cachedServers = settings != null ? settings.Servers : new List<Server> ( );
            foreach (Server sr in cachedServers)
            {
                if (sr.Host.ToLower().Equals(host))
                {
                    return sr;
                }
            }
            return null;
        }

        /// <summary>
        /// Cold start trace: settings is null, so GetSpeedTestNetSettings loads it and re-enters
        /// here to build serversToUse. Back in the outer call, serversToUse is no longer null, so
        /// selection and saving happen only once.
        /// </summary>
        public static List<Server> GetNearestServers ( ) {
            if ( settings == null ) {
                SpeedTestNetManager.GetSpeedTestNetSettings ( );
            }
            if (serversToUse==null || serversToUse.Count==0) {
                serversToUse = SelectServers ( ).ToList ( );
                // Each chosen server is saved as one CSV line so SelectServers can rebuild the
                // list when a later fetch has no servers.
                StringCollection lines = new StringCollection ( );
                Log ( "Loaded all servers and saving for use..." );
                foreach ( var server in serversToUse ) {
                    var line = server.GetCSVLine ( );
                    lines.Add ( line );
                    Log ( " - Adding server: " + line );
                }
                WiFiScanner.Properties.Settings.Default.NearestServers = lines;
                WiFiScanner.Properties.Settings.Default.Save ( );
            }

            return serversToUse;

        }

        private static void LoadSpeedTestNetSettings ( ) {
            SpeedTestClient client = new SpeedTestClient ( );
            SpeedTestNetManager.settings = client.GetSettings ( );
        }


        /// <summary>
        /// Settings that could not be fetched (null) or an empty server list switch to the saved
        /// CSV lines, skipping blank lines and lines LoadFromCSVLine rejects. Otherwise the first
        /// servers in fetched order are taken, e.g. 3 of 50.
        /// </summary>
        private static List<Server> SelectServers ( ) {

            Log ( "Selecting best server by distance..." );
            if (settings==null || settings.Servers==null || settings.Servers.Count==0) {
                StringCollection lines = WiFiScanner.Properties.Settings.Default.NearestServers;
                List<Server> servers = new List<Server>();

                if (lines!=null) {
                    string[] arr = new string[lines.Count];
                    lines.CopyTo ( arr, 0 );
                    foreach ( string line in lines ) {
                        if ( !string.IsNullOrEmpty ( line ) ) {
                            Server server = new Server ( );
                            bool b = server.LoadFromCSVLine ( line );
                            if (b) {
                                servers.Add ( server );
                            }
                        }
                    }
                }

                return servers;
            }

            var _serversToUse = settings.Servers.Take ( NUMBER_OF_SERVERS_TO_USE );

            foreach ( var server in _serversToUse ) {
                SpeedTestNetManager.PrintServerDetails ( server );
            }

            return _serversToUse.ToList ( );
        }

        private static void PrintServerDetails ( Server server ) {
            logger.Debug ( server.ToString ( ) );
        }

        private static void Log ( String tolog ) {
            logger.Debug ( "SpeedTestManager: " + tolog );
        }
    }
}
