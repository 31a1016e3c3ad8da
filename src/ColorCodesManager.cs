/*
 * Gives each access point a color code string, picked from a per-channel-range list that is loaded
 * from the ColorCodesMapping resource plist. The constructor parses that plist and builds one
 * ColorCodesWrapper for each non-empty key. getColorCode turns a channel string into a range key
 * with constructKey, looks up that key's wrapper, and lets the wrapper pick the code. The wrapper
 * hands codes out round-robin and remembers each BSSID's code, so an access point keeps its color
 * on later lookups through the same manager instance.
 */
using System;
using System.Collections;
using log4net;
using WiFiScanner;
using WiFiScanner.Properties;

namespace WiFiScanner
{
    class ColorCodesManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ColorCodesManager));
        #region Singleton
        /// <summary>
        /// Created lazily on the first getColorCodeManager call and reused afterwards; the public
        /// constructor still allows separate instances with their own assignments.
        /// </summary>
        private static ColorCodesManager ccManager = null;
        public static ColorCodesManager getColorCodeManager()
        {
            if(ccManager == null)
            {
                ccManager = new ColorCodesManager();
            }
            return ccManager;
        }
        #endregion
        public parsePList PPlist = new parsePList();
        /// <summary>
        /// Maps a range key such as "5-8" to the ColorCodesWrapper that holds that range's codes
        /// and assignments.
        /// </summary>
        private Hashtable colorCodeWrapper = new Hashtable();

        public ColorCodesManager()
        {
            initColorCodes();
        }

        public void initColorCodes()
        {
            PPlist.Load(Resources.ColorCodesMapping);
            foreach (var data in PPlist)
            {
                if(string.IsNullOrEmpty(data.Key))
                {
                    continue;
                }
                ColorCodesWrapper ccwrapper = new ColorCodesWrapper();
                // The dynamic cast makes AddRange bind at runtime, so the plist value must be a
                // collection or this call throws.
                ccwrapper.colorCodes.AddRange((dynamic)data.Value);
                ccwrapper.colorCodes.TrimToSize();  
                ccwrapper.setKey(data.Key);
                // Hashtable.Add throws if the same key arrives twice.
                colorCodeWrapper.Add(data.Key, ccwrapper);
            }
        }

        public string getColorCode(string bssid, string channel)
        {
            // Convert.ToInt32 throws for non-numeric text; a null channel converts to 0 and so
            // maps to "1-4".
            string colorCodeKey = constructKey(Convert.ToInt32(channel));
            try
            {
                // A key with no wrapper yields null here, so the next call throws; the error is
                // logged with the key and rethrown to the caller.
                ColorCodesWrapper ccWrapper = (ColorCodesWrapper)colorCodeWrapper[colorCodeKey];
                string colorCode = ccWrapper.getColorCode(bssid);
                return colorCode;
            }
            catch (Exception e)
            {
                _logger.Error("ColorCodesManager: can't get colour code info for key [" + colorCodeKey + "]", e);
                throw e;
            }
        }

        /// <summary>
        /// Examples: 6 gives "5-8", 36 gives "34-36-38", 0 or a negative value gives "1-4".
        /// Channels in the gaps, such as 15, 45, 144 or 150, and anything above 165, fall through
        /// to "112-116-120".
        /// </summary>
        public string constructKey(int channel)
        {
            if (channel <= 4) return "1-4";
            if (channel > 4 && channel <= 8) return "5-8";
            if (channel > 8 && channel <= 14) return "9-14";

            if (channel > 33 && channel <= 38) return "34-36-38";
            if (channel > 38 && channel <= 44) return "40-42-44";
            if (channel > 45 && channel <= 52) return "46-48-52";
            if (channel > 55 && channel <= 64) return "56-60-64";
            if (channel > 99 && channel <= 108) return "100-104-108";
            if (channel > 111 && channel <= 120) return "112-116-120";
            if (channel > 123 && channel <= 132) return "124-128-132";
            if (channel > 135 && channel <= 140) return "136-140";
            if (channel == 149) return "149";
            if (channel == 153) return "153";
            if (channel == 157) return "157";
            if (channel == 161) return "161";
            if (channel == 165) return "165";

            return "112-116-120";
        }
    }

    /// <summary>
    /// Holds one range's list of codes and gives out each code in turn.
    /// </summary>
    class ColorCodesWrapper
    {
        private int currentIndex;
        /// <summary>
        /// BSSID to assigned code, so a repeat lookup returns the same code and does not advance
        /// currentIndex.
        /// </summary>
        private Hashtable assignedCodes;
        public ArrayList colorCodes;
        private string key;

        public ColorCodesWrapper()
        {
            colorCodes = new ArrayList();
            assignedCodes = new Hashtable();
            currentIndex = 0;
        }

        /// <summary>
        /// With codes [A, B], BSSID X gets A, Y gets B and the index wraps to 0, then Z gets A. X
        /// asked again still gets A from assignedCodes. An empty list makes colorCodes[0] throw.
        /// </summary>
        public string getColorCode(string bssid)
        {
            Object assignedValueForNetwork = assignedCodes[bssid];
            if (assignedValueForNetwork != null)
            {
                //already assigned, return it.
                return (string)assignedValueForNetwork;
            }

            //not assigned any color code for this network. Hence, assign one of the available colour code.
            string color = colorCodes[currentIndex].ToString();
            currentIndex++;
            assignedCodes[bssid] = color;
            if(currentIndex >= colorCodes.Count)
            {
                //we have assigned one color to all access points we found. So, start all over again.
                currentIndex = 0;
            }
            return color;
        }

        public void setKey(string k)
        {
            key = k;
        }
    }


}
