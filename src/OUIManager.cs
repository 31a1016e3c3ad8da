/*
 * Looks up the vendor of a MAC or BSSID by its OUI prefix, using one shared instance created on
 * first request. Creating it ensures oui.txt exists in the application folder, writing the
 * built-in resource when it is missing. It then parses the file's tab-separated lines into an
 * OuiWrapper table without waiting, so lookups made meanwhile see a partly filled table.
 * GetVendorName tries an exact six-character match, then a prefix search over all known OUIs, then
 * a small fixed list; anything unmatched is "Unknown".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using log4net;
using WiFiScanner.Classes.Utils;
using WiFiScanner.Properties;

namespace WiFiScanner
{
    /// <summary>
    /// GLobal OUI manager which upon refresh request completely reinitializes the OUI files.
    /// </summary>
    public class OUIManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(OUIManager));


        /// <summary>
        /// Created lazily by GetSharedOUIManager and reused for the rest of the process.
        /// </summary>
        private static OUIManager? oManager = null;
        private static ArrayList? ubiquitiMacsList = null;
        private static String ubiquitiVendor = "Ubiquiti Networks Inc.";
        private Hashtable? assignedCodes;
        /// <summary>
        /// Every lookup reads this table, and refreshes fill this same instance rather than a new
        /// one.
        /// </summary>
        private OuiWrapper ouiwrap = new OuiWrapper();

        private string OUI_FILE_PATH = WiFiScanner.Classes.Utils.CommonApplicationData.Instance.ApplicationFolderPath + "/oui.txt";

        /// <summary>
        /// Applied after the file, so they override a file entry with the same key.
        /// </summary>
        private Dictionary<string, String> Extra_OUIs = new Dictionary<string, string>()
        {
        {"a6fc77", "HP Inc." }
        };//Extra OUIs

        private static readonly ILog logger = LogManager.GetLogger(typeof(OUIManager));

        private OUIManager()
        {
            InitOUIfile();
        }//ctor

        public static OUIManager GetSharedOUIManager()
        {
            if (oManager == null)
            {
                oManager = new OUIManager();
            }
            return oManager;
        }//GetSharedManager

        private void InitOUIfile()
        {
            try
            {
                //If file doesn't exists at in application data folder, then copy an OUI from resources
                if (!File.Exists(OUI_FILE_PATH))
                {
                    _logger.Debug("OUIManager: copying default oui file...");
                    // Encoding.UTF8 keeps any non-ASCII character in the resource text intact.
                    File.WriteAllBytes(OUI_FILE_PATH, Encoding.UTF8.GetBytes(Resources.oui));
                    _logger.Debug("OUIManager: copied default oui file...");
                }
                // Starts the parse without waiting for it, so the constructor returns before the
                // table is filled.
                initOUIAsync(OUI_FILE_PATH);
            }
            catch (Exception ex)
            {
                _logger.Error("OUIManager: exception occurred while creating OUI cache - ", ex);
            }
        }//initOUIfile

        /// <summary>
        /// Re-reads the file into the existing table. Keys in the file get their vendor replaced,
        /// keys no longer in the file stay, and the method returns before the parse ends.
        /// </summary>
        public void RefreshOUIDB()
        {
            _logger.Debug("OUIManager: refresh OUI DB requested....");
            initOUIAsync(OUI_FILE_PATH);
            _logger.Debug("OUIManager: done refreshing OUI cache...");
        }

        private async void initOUIAsync(String ouiPath)
        {
            //asychornously construct cache
            _logger.Debug("OUIManager: crating cache...");
            try
            {
                await ReadOUIAsync(ouiPath);
            }
            catch (Exception ex)
            {
                _logger.Error("OUIManager: exception occurred while creating OUI cache - ", ex);
                return;
            }
            _logger.Debug("OUIManager: done creating cache...");
        }

        private async Task<String> ReadOUIAsync(String filePath)
        {

            // The whole file is read into memory first and then parsed line by line.
            using (StreamReader stream = new StreamReader(new MemoryStream(File.ReadAllBytes(filePath))))
            {
                String line = await stream.ReadLineAsync();
                int i = 0;
                while (line != null)
                {
                    if (line.Length > 0)
                    {//we must *always* check for zero length lines (which are common in the file)
                        try
                        {
                            // Each line is expected as prefix, tab, vendor, with further columns
                            // ignored; e.g. "aabbcc\tVendor" stores key "aabbcc". Keys are stored
                            // exactly as written, while GetVendorName looks up lower-case text
                            // without colons.
                            var tabs = line.Split('\t');
                            if (tabs.Length >= 2)
                            {
                                var bssid = tabs[0];
                                var vendor = tabs[1];
                                ouiwrap.setBSSIDInfo(bssid, vendor);
                                i++;
                            }

                        }
                        catch//just pass to the next line
                        {
                        }
                    }
                    line = stream.ReadLine();
                }
                
                // The count covers every parsed line, including repeats of a key.
                _logger.Debug("OUIUpdater: done parsing and total ouis are - " + i);
                //Extra OUIs
                foreach (var v in Extra_OUIs)
                {
                    ouiwrap.setBSSIDInfo(v.Key, v.Value);
                }

                return "";
            }//using
        }

        private string? CheckForUbiquitiVendor(string mac)
        {
            if (string.IsNullOrEmpty(mac) || mac.Length < 7)
            {
                return null;
            }

            // Built once and kept in a static field shared by all instances.
            if (ubiquitiMacsList == null)
            {
                ubiquitiMacsList = new ArrayList();
                //Ubiquiti Networks Inc.
                ubiquitiMacsList.Add("156d");
                ubiquitiMacsList.Add("2aa8");
                ubiquitiMacsList.Add("2722");
                ubiquitiMacsList.Add("18d6");
                ubiquitiMacsList.Add("a43c");
                ubiquitiMacsList.Add("d9e7");
                ubiquitiMacsList.Add("7251");
                ubiquitiMacsList.Add("8a20");
                ubiquitiMacsList.Add("fbe4");
                ubiquitiMacsList.Add("9fdb");
                ubiquitiMacsList.Add("9fc2");
                ubiquitiMacsList.Add("ecda");
            }

            // The characters after the first three are compared with the list. On a match the MAC
            // and vendor are added to the table, so later exact lookups find them directly.
            var ubimac = mac.Substring(3).ToLower();
            if (ubiquitiMacsList.IndexOf(ubimac) >= 0)
            {
                ouiwrap.assignedCodes!.Add(mac, ubiquitiVendor);
                return ubiquitiVendor;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Null, empty or fewer than seven characters returns "Unknown". Example:
        /// "AA:BB:CC:11:22:33" becomes "aabbcc112233" and then the key "aabbcc".
        /// </summary>
        public string? GetVendorName(String bssid)
        {
            string vendor = "Unknown";
            //initial checks
            if (String.IsNullOrEmpty(bssid) || bssid.Length < 7)
            {
                return vendor;
            }

            //length of OUI is 6 bytes
            //remove exntra bytes from byssid

            string fullBSSID = bssid;//actual bssid

            bssid = bssid.Replace(":", "").ToLower();

            if (bssid.Length > 6)
            {
                bssid = bssid.Remove(6);
            }

            if (ouiwrap == null)
            {
                ouiwrap = new OuiWrapper();
            }

            // The Hashtable indexer gives null for a missing key, which starts the fallbacks.
            object? assignedVendor = ouiwrap.assignedCodes![bssid];

            if (assignedVendor != null)
            {
                vendor = assignedVendor.ToString()!;
            }
            else if (assignedVendor == null)
            {
                //this means there is no direct match so let's do a sliding search
                assignedVendor = ouiwrap.TryFindOUIUsingLengthMatch(fullBSSID.Replace(":", "").ToLower());
                // The prefix search gets the full normalized BSSID, so file entries longer or
                // shorter than six characters can still match.
                if (assignedVendor == null)
                {
                    // The last fallback receives the six-character prefix, not the full BSSID.
                    var result = CheckForUbiquitiVendor(bssid);
                    if (result != null)
                    {
                        vendor = result;
                    }
                }
                else
                {
                    vendor = assignedVendor.ToString()!;
                }
            }

            return vendor;

        }//GetVendor

        /// <summary>
        /// Keeps the first eight characters unchanged, with colons and case intact; e.g.
        /// "AA:BB:CC:11" becomes "AA:BB:CC". It tries only an exact match, so it finds only keys
        /// stored in that form. A string shorter than eight characters makes Remove throw.
        /// </summary>
        public string? GetVendorNameForDeviceInfo(String bssid)
        {

            bssid = bssid.Remove(8);
            
            if (ouiwrap == null)
            {
                ouiwrap = new OuiWrapper();
            }

            string vendor = "Unknown";
            if (bssid != null)
            {
                object? assignedVendor = ouiwrap.assignedCodes![bssid];
                if (assignedVendor != null)
                {
                    vendor = assignedVendor.ToString()!;
                }
            }
            return vendor;
        }//GetVendor
    }//man
}//nam
