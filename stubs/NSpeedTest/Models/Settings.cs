/*
 * Stands in for the NSpeedTest library (not served here): the settings SpeedTestClient.GetSettings
 * returns, holding the server list sorted nearest first.
 */
using System.Collections.Generic;

namespace NSpeedTest.Models
{
    /// <summary>
    /// Speed-test settings: the servers, nearest first. Servers is never null once fetched.
    /// </summary>
    public class Settings
    {
        /// <summary>Servers sorted by distance from the client, nearest first.</summary>
        public List<Server> Servers { get; set; } = new List<Server>();
    }
}
