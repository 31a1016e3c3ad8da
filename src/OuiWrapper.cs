/*
 * Keeps OUI prefixes mapped to vendor names in a Hashtable, plus the same keys in insertion order
 * in a list for prefix searches. setBSSIDInfo is the only place that adds keys and keeps the two
 * in step.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using log4net;

namespace WiFiScanner
{
    internal class OuiWrapper
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(OuiWrapper));

        public Hashtable assignedCodes;

        /// <summary>
        /// Used to search for valid code when there is no match found for the assigned codes
        /// </summary>
        public List<String> ouiList;

        private String key;

        public OuiWrapper()
        {
            ouiList = new List<String>();
            assignedCodes = new Hashtable();
        }

        /// <summary>
        /// A new key is added to both collections; a known key only gets its vendor replaced and
        /// keeps its place in the list.
        /// </summary>
        public void setBSSIDInfo(string bssid, string vendor)
        {
            if (assignedCodes.ContainsKey(bssid))
            {
                assignedCodes[bssid] = vendor;
            }
            else
            {
                assignedCodes.Add(bssid, vendor);
                ouiList.Add(bssid);
            }
        }

        /// <summary>
        /// Finds a known OUI that is a prefix of the given BSSID, since OUIs come in multiple lengths.
        /// </summary>
        public String? TryFindOUIUsingLengthMatch(String bssid)
        {
            // Returns the first key, in insertion order, that equals the start of bssid of the
            // same length; with keys "aabb" then "aabbcc", "aabbcc1234" matches "aabb". A null
            // vendor comes back as an empty string.
            String? key = ouiList.Find((item) => item.Equals(bssid.Remove(item.Length)));
            if (!String.IsNullOrEmpty(key) && assignedCodes.ContainsKey(key))
            {
                var result = (assignedCodes[key] == null ? "" : assignedCodes[key].ToString());
                return result;
            }
            return null;
        }//TryFindOUIUsingLengthMatch

    }//class
}//nam
