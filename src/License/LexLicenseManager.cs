/*
 * Licence and trial state of the program. The trial runs TRIAL_DAYS days from the first start,
 * which is kept in the local user settings under WFSConstant.LICENSE_INFO; when that date can't
 * be kept or read back, or lies in the future, the trial counts as expired. A genuine licence is
 * only what the licence server confirms for a key, during this run: a key that was confirmed is
 * kept locally and checked again with the server at the next start.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WiFiScanner.Classes.Database;

namespace WiFiScanner.License
{
    /// <summary>
    /// Trial and licence state; created once, from the main window's licence timer.
    /// </summary>
    public class LexLicenseManager
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(LexLicenseManager));

        /// <summary>
        /// Length of the trial in days, counted from the first start.
        /// </summary>
        public const int TRIAL_DAYS = 14;

        /// <summary>
        /// Base address of the licence server; keys are posted to "/activations" and
        /// "/deactivations" under it.
        /// </summary>
        public static string LicenseServerUrl = "https://license.example/api/v1";

        private static LexLicenseManager _instance;

        /// <summary>
        /// The shared manager; the first use reads (or starts) the trial.
        /// </summary>
        public static LexLicenseManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LexLicenseManager();
                }
                return _instance;
            }
        }

        public delegate void FinishedLicenseKeyProcessing();

        /// <summary>
        /// Raised, off the UI thread, when the server's answer for a key has been taken into
        /// LicenseInfo.
        /// </summary>
        public event FinishedLicenseKeyProcessing FinishedLicenseKeyProcessingEvent = delegate { };

        private readonly Func<string> readLicenseData;
        private readonly Action<string> saveLicenseData;
        private DateTime? firstStartUtc;
        private string storedLicenseKey;

        /// <summary>
        /// The last answer of the licence server, or null when no key was checked.
        /// </summary>
        public LicenseInfo LicenseInfo { get; private set; }

        /// <summary>
        /// True only while the licence server's last answer confirmed the key.
        /// </summary>
        public bool HasGenuineLicense
        {
            get { return LicenseInfo != null && LicenseInfo.IsValid; }
        }

        /// <summary>
        /// Whole trial days left, TRIAL_DAYS on the first day and 0 once the trial is over.
        /// </summary>
        public int RemainingTrialDays
        {
            get
            {
                if (firstStartUtc == null)
                {
                    return 0;
                }
                double usedDays = (DateTime.UtcNow - firstStartUtc.Value).TotalDays;
                if (usedDays < 0)
                {
                    // The clock is set before the first start.
                    return 0;
                }
                return Math.Max(0, TRIAL_DAYS - (int)Math.Floor(usedDays));
            }
        }

        /// <summary>
        /// True when there is no genuine licence and no trial day is left.
        /// </summary>
        public bool IsTrialExpired
        {
            get { return !HasGenuineLicense && RemainingTrialDays <= 0; }
        }

        private LexLicenseManager() : this(
            () => UserSettingsHelper.Instance.GetSettingsForKey(WFSConstant.LICENSE_INFO, null, true),
            data => UserSettingsHelper.Instance.SaveSettingsForKey(WFSConstant.LICENSE_INFO, data, true))
        {
        }

        internal LexLicenseManager(Func<string> readLicenseData, Action<string> saveLicenseData)
        {
            this.readLicenseData = readLicenseData;
            this.saveLicenseData = saveLicenseData;
            LoadLicenseData();
            if (!string.IsNullOrEmpty(storedLicenseKey))
            {
                StartLicensing(storedLicenseKey);
            }
        }

        /// <summary>
        /// True when the survey may be used: with a genuine licence or during the trial.
        /// </summary>
        public bool IsSurveyEnabled()
        {
            return HasGenuineLicense || !IsTrialExpired;
        }

        /// <summary>
        /// Sends the key to the licence server in the background; the answer lands in LicenseInfo
        /// and FinishedLicenseKeyProcessingEvent is raised.
        /// </summary>
        public void StartLicensing(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("License key is required.");
            }
            Task.Run(() =>
            {
                LicenseInfo info = new LicenseInfo { LicenseKey = key };
                try
                {
                    JObject answer = PostToLicenseServer("activations", key);
                    info.IsValid = answer.Value<bool?>("valid") == true;
                    info.ErrorMessage = info.IsValid ? "" : (answer.Value<string>("message") ?? "");
                    info.OwnerName = answer.Value<string>("ownerName");
                    info.ExpiresOn = answer.Value<string>("expiresOn");
                    info.LicenseType = answer.Value<string>("licenseType");
                    if (string.IsNullOrEmpty(info.ErrorMessage) && !info.IsValid)
                    {
                        info.ErrorMessage = "The license server did not accept the license key.";
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("License key check failed", ex);
                    info.IsValid = false;
                    info.ErrorMessage = "Unable to reach the license server: " + ex.Message;
                }
                LicenseInfo = info;
                if (info.IsValid && key != storedLicenseKey)
                {
                    storedLicenseKey = key;
                    SaveLicenseData();
                }
                logger.Info("License key processed, valid: " + info.IsValid);
                FinishedLicenseKeyProcessingEvent();
            });
        }

        /// <summary>
        /// Releases the genuine licence at the licence server; throws with the reason when there
        /// is none or the server refuses.
        /// </summary>
        public void DeactivateLicense()
        {
            if (!HasGenuineLicense)
            {
                throw new InvalidOperationException("No activated license found.");
            }
            JObject answer = PostToLicenseServer("deactivations", LicenseInfo.LicenseKey);
            if (answer.Value<bool?>("valid") != true)
            {
                throw new InvalidOperationException(answer.Value<string>("message") ?? "The license server did not deactivate the license.");
            }
            LicenseInfo = null;
            storedLicenseKey = null;
            SaveLicenseData();
        }

        private JObject PostToLicenseServer(string action, string key)
        {
            JObject request = new JObject
            {
                ["licenseKey"] = key,
                ["machine"] = Environment.MachineName
            };
            using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) })
            using (StringContent content = new StringContent(request.ToString(), Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response = client.PostAsync(LicenseServerUrl.TrimEnd('/') + "/" + action, content).Result;
                string body = response.Content.ReadAsStringAsync().Result;
                try
                {
                    return ParseJson(body);
                }
                catch (Exception)
                {
                    throw new InvalidOperationException("unexpected answer (" + (int)response.StatusCode + ")");
                }
            }
        }

        private void LoadLicenseData()
        {
            string data = readLicenseData();
            if (string.IsNullOrEmpty(data))
            {
                // First start: the trial begins now, if the date can be kept.
                firstStartUtc = DateTime.UtcNow;
                SaveLicenseData();
                data = readLicenseData();
            }
            firstStartUtc = null;
            try
            {
                JObject stored = ParseJson(data);
                firstStartUtc = DateTime.Parse(stored.Value<string>("firstStart"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                storedLicenseKey = stored.Value<string>("licenseKey");
            }
            catch (Exception ex)
            {
                logger.Error("License data can't be read, no trial days are left", ex);
            }
        }

        private static JObject ParseJson(string text)
        {
            // Dates stay text, as they were written.
            using (JsonTextReader reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }

        private void SaveLicenseData()
        {
            JObject stored = new JObject
            {
                ["firstStart"] = firstStartUtc?.ToString("o", CultureInfo.InvariantCulture),
                ["licenseKey"] = storedLicenseKey
            };
            saveLicenseData(stored.ToString(Formatting.None));
        }
    }
}
