/*
 * What the licence server answered about a licence key: whether it holds, or why it was refused,
 * and the owner, expiry and type the server reports for it.
 */
namespace WiFiScanner.License
{
    /// <summary>
    /// The licence server's answer for one key. Only an answer of the server sets IsValid.
    /// </summary>
    public class LicenseInfo
    {
        /// <summary>
        /// True only when the licence server confirmed the key.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Why the key was refused or could not be checked; empty when valid.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Name of the licence holder as the server reports it.
        /// </summary>
        public string OwnerName { get; set; }

        /// <summary>
        /// Expiry date of the licence as the server reports it.
        /// </summary>
        public string ExpiresOn { get; set; }

        /// <summary>
        /// The key as entered.
        /// </summary>
        public string LicenseKey { get; set; }

        /// <summary>
        /// The key masked but for its last four characters.
        /// </summary>
        public string CrypticLicenseKey
        {
            get
            {
                if (string.IsNullOrEmpty(LicenseKey))
                {
                    return "";
                }
                int shown = LicenseKey.Length > 4 ? 4 : 0;
                return new string('*', LicenseKey.Length - shown) + LicenseKey.Substring(LicenseKey.Length - shown);
            }
        }

        /// <summary>
        /// Licence type as the server reports it (for example home or professional).
        /// </summary>
        public string LicenseType { get; set; }
    }
}
