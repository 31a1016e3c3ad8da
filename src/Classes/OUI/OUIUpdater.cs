/*
 * Refreshes the local list that maps hardware address prefixes to makers, in the background.
 * StartUpdatingOUI starts an asynchronous download of the public JSON database to a temporary
 * file. The completion handler then either raises the failure event or, after a short delay, runs
 * ProcessRead. ProcessRead turns the JSON into tab-separated prefix and maker lines, then
 * downloads and parses a dollar-separated supplementary list. It joins both into oui.txt in the
 * application folder, deletes the temporary files, asks OUIManager to reload and raises the
 * success event. Exceptions along that path reach listeners through the failure event and are not
 * thrown to the caller.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using WiFiScanner.Classes.Utils;

namespace WiFiScanner.Classes.OUI
{
    class OUIUpdater
    {
        static internal string OUI_DB_URL = "https://www.wireshark.org/assets/json/manuf.json";
        static internal string MERAKI_OUI_URL = "https://downloads.example/hubfs/oui/meraki-oui.txt";
        static private string filename = "downloaded-oui.txt";
        private static readonly ILog logger = LogManager.GetLogger(typeof(OUIUpdater));
        /// <summary>
        /// Temporary download target shared by downloadFile and ProcessRead; ProcessRead does
        /// nothing unless a file exists at this path.
        /// </summary>
        private string targetPath = CommonApplicationData.Instance.ApplicationFolderPath + "/" + filename;

        public delegate void DidUpdatOUICache();
        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event DidUpdatOUICache DidUpdatOUICacheEvent = delegate { };

        public delegate void DidFailedToUpdatOUICache(string reason);
        /// <summary>
        /// The reason passed is either the download error's message or a fixed user-facing text.
        /// </summary>
        public event DidFailedToUpdatOUICache DidFailedToUpdatOUICacheEvent = delegate { };

        private bool autoUpdate;
        private bool updating;
        public bool isAutoUpdate
        {
            get
            {
                return autoUpdate;
            }
            set
            {
                autoUpdate = value;
            }
        }
        public bool isUpdating
        {
            get
            {
                return updating;
            }
            set
            {
                updating = value;
            }
        }

        private static OUIUpdater _instance;
        /// <summary>
        /// Created lazily on first access; the public constructor still allows separate instances,
        /// each with its own event subscribers.
        /// </summary>
        public static OUIUpdater Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new OUIUpdater();
                }
                return _instance;
            }
        }

        public OUIUpdater()
        {
            isAutoUpdate = false;
            isUpdating = false;
        }

        /// <summary>
        /// Returns as soon as the download has started; the outcome arrives later, only through the
        /// two events.
        /// </summary>
        public void StartUpdatingOUI()
        {
            logger.Debug("OUIUpdator: starting to update vendor oui database...");
            downloadFile();
        }

        private void downloadFile()
        {
            var url = OUI_DB_URL;

            using (var client = new WebClient())
            {
                // This sets the protocol on ServicePointManager for the whole process, not only
                // for this client, before the request is made.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                client.DownloadProgressChanged += wc_DownloadProgressChanged;
                client.DownloadFileCompleted += wc_DownloadFileCompleted1;
                // Downloads into targetPath, overwriting any earlier temporary file;
                // wc_DownloadFileCompleted1 handles the result.
                client.DownloadFileAsync(new Uri(url), targetPath);
            }
        }

        private void wc_DownloadFileCompleted1(object sender, AsyncCompletedEventArgs e)
        {

            // An error takes precedence over cancellation, so listeners get the real message when
            // there is one.
            if (e.Cancelled || e.Error != null)
            {
                logger.Debug("OUIUpdater: updated failed, may be no Internet..");
                if (e.Error != null)
                {
                    logger.Debug("OUIUpdater: Error - " + e.Error.Message);
                    DidFailedToUpdatOUICacheEvent(e.Error.Message);
                }
                else
                {
                    logger.Debug("OUIUpdater: error object is null so looks like it is canceled...");
                    DidFailedToUpdatOUICacheEvent("Unable to update OUI cache at this moment, please make sure Internet is reachable and try again.");
                }

            }
            else
            {
                logger.Debug("OUIUpdater: File successfully downloaded..");
                // ProcessRead runs as a thread-pool continuation about 100 ms later, so listeners
                // may be called on a thread other than the one that started the update.
                Task.Delay(100).ContinueWith(t => ProcessRead());
            }
        }

        void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Console.WriteLine(e.ProgressPercentage);
        }


        /// <summary>
        /// Being async void, it cannot be awaited. Every failure after the file check is caught
        /// here and turned into the failure event, but a missing file is only logged and raises
        /// neither event.
        /// </summary>
        public async void ProcessRead()
        {
            string filePath = targetPath;
            if (!File.Exists(filePath))
            {
                logger.Debug("OUIUpdator: file not found: " + filePath);
                return;
            }

            try
            {
                // ReadJSONAsync logs and rethrows its own exceptions, including its zero-entry one,
                // so the update stops here and reports failure.
                string content = await ReadJSONAsync(filePath);
                try
                {
                    // The temporary download is removed once read; a failed delete is only logged
                    // and does not stop the update.
                    File.Delete(filePath);
                }
                catch (Exception ex)
                {
                    logger.Debug("OUIUpdator: unable to delete file at path: " + filePath + "\n " + ex.Message);
                }

                logger.Debug("OUIUpdater: appending meraki OUI's...");
                string myLocalFilePath = CommonApplicationData.Instance.ApplicationFolderPath + "/meraki-oui.txt";
                string downloadFileUrl = MERAKI_OUI_URL;
                using (var client = new WebClient())
                {
                    // Synchronous download; a network error here jumps to the outer catch and
                    // reports failure before oui.txt is written.
                    client.DownloadFile(downloadFileUrl, myLocalFilePath);
                }
                // As with the JSON step, a list with no usable lines throws here and aborts the
                // whole update.
                string merakiOUIContent = await ReadTextAsync(myLocalFilePath, '$');
                logger.Debug("OUIUpdater: done appending meraki OUI's...");

                try
                {
                    File.Delete(myLocalFilePath);
                }
                catch (Exception ex)
                {
                    logger.Debug("OUIUpdator: unable to delete file at path: " + myLocalFilePath + "\n " + ex.Message);
                }

                // JSON entries come first and supplementary ones after, joined by a single
                // newline.
                content = content + "\n" + merakiOUIContent;

                string newLocalFilePath = CommonApplicationData.Instance.ApplicationFolderPath + "/oui.txt";
                File.WriteAllText(newLocalFilePath, content);
                logger.Debug("OUIUpdator: done loading new OUI DB file...");

                // Reload is requested only after oui.txt has been fully written, and the success
                // event is raised only after that call returns.
                OUIManager.GetSharedOUIManager().RefreshOUIDB();
                DidUpdatOUICacheEvent();
            }
            catch (Exception ex)
            {
                logger.Debug("OUIUpdator: got exception during update... " + ex.Message);
                DidFailedToUpdatOUICacheEvent("Unable to update OUI cache, please make sure internet is reachable and try again.");
            }
        }

        /// <summary>
        /// Reads the whole file into memory and deserializes it with Newtonsoft.Json into
        /// OUIJSONFileWrapper. Each entry of its data dictionary becomes one line, so prefix P with
        /// maker V gives "P", tab, "V". Keys lose their colons and dashes and are lower-cased, like
        /// the supplementary list, since lookups use that form.
        /// </summary>
        private async Task<string> ReadJSONAsync(string filePath)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                using (StreamReader stream = new StreamReader(new MemoryStream(File.ReadAllBytes(filePath))))
                {
                    int numOfLines = 0;
                    JsonSerializer serializer = new JsonSerializer();
                    OUIJSONFileWrapper OUIFileJson = (OUIJSONFileWrapper)serializer.Deserialize(stream, typeof(OUIJSONFileWrapper));
                    // A missing data object makes the Count call below throw, which the catch logs
                    // and rethrows.
                    Dictionary<string, string> OUIEntries = OUIFileJson.data;

                    logger.Debug("Total loaded OUI's are: " + OUIEntries.Count);
                    foreach (KeyValuePair<string, string> keys in OUIEntries)
                    {
                        string mac = keys.Key.Replace(":", "").Replace("-", "").ToLower();
                        string vendor = keys.Value;
                        string line = mac + '\t' + vendor;
                        sb.AppendLine(line);
                        numOfLines++;
                    }

                    if (numOfLines == 0)
                    {
                        logger.Debug("OUIUpdater: total read lines from csv are 0 so aborting update process...");
                        throw new Exception("No data was read from downloaded file...");
                    }
                    logger.Debug("OUIUpdater: done parsing and total read lines are - " + numOfLines);
                    return sb.ToString();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Parses a line-based list whose fields are split on valueSeparator. Blank lines and lines
        /// starting with # are skipped, and a line counts only if its first two fields are
        /// non-empty.
        /// </summary>
        private async Task<string> ReadTextAsync(string filePath, char valueSeparator)
        {
            StringBuilder sb = new StringBuilder();
            using (StreamReader stream = new StreamReader(new MemoryStream(File.ReadAllBytes(filePath))))
            {
                string line = await stream.ReadLineAsync();
                int numOfLines = 0;
                while (line != null)
                {
                    if (!string.IsNullOrEmpty(line) && !line.StartsWith("#"))
                    {
                        try
                        {
                            string[] keyValue = line.Split(valueSeparator);
                            if (keyValue.Length >= 2 && !string.IsNullOrEmpty(keyValue[0]) && !string.IsNullOrEmpty(keyValue[1]))
                            {
                                numOfLines++;
                                string vendor = keyValue[1];
                                string mac = keyValue[0];

                                // A non-empty third field replaces the second as the maker name.
                                if (keyValue.Length > 2 && !string.IsNullOrEmpty(keyValue[2]))
                                    vendor = keyValue[2];

                                // Double spaces are deleted outright, then the name is trimmed and
                                // cut at the first slash, so " Acme/Labs " becomes "Acme".
                                vendor = vendor.Replace("  ", "");
                                vendor = vendor.Trim();

                                if (vendor.IndexOf("/") != -1)
                                {
                                    vendor = vendor.Substring(0, vendor.IndexOf("/"));
                                }

                                // The prefix loses its colons and is lower-cased, so 00:1A:2B
                                // becomes 001a2b.
                                sb.AppendLine(mac.Replace(":", "").ToLower() + "\t" + vendor);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A malformed line is logged and skipped without stopping the read.
                            logger.Debug("OUIUpdator: got exception during read... " + ex.Message);
                        }
                    }
                    line = stream.ReadLine();
                }

                if (numOfLines == 0)
                {
                    logger.Debug("OUIUpdater: total read lines from csv are 0 so aborting update process...");
                    throw new Exception("No data was read from downloaded file...");
                }
                logger.Debug("OUIUpdater: done parsing and total read lines are - " + numOfLines);
                return sb.ToString();
            }
        }

    }
}
