/*
 * Shape of the downloaded vendor (OUI) JSON list: {"data": {"<prefix>": "<vendor>", ...}}.
 */
using System.Collections.Generic;

namespace WiFiScanner.Classes.OUI
{
    /// <summary>
    /// The downloaded OUI list as Newtonsoft.Json reads it.
    /// </summary>
    class OUIJSONFileWrapper
    {
        /// <summary>
        /// Hardware address prefix to vendor name.
        /// </summary>
        public Dictionary<string, string> data { get; set; }
    }
}
