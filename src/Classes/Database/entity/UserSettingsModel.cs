using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WiFiScanner.Classes.Database.entity
{
    /// <summary>
    /// One named setting in the user_settings table: the database version, and in a session file the
    /// connected BSSID and the device, network and local host information.
    /// </summary>
    [Table("user_settings")]
    public class UserSettingsModel
    {
        /// <summary>
        /// Setting name, e.g. DB_VERSION or CONNECTED_BSSID.
        /// </summary>
        [Key]
        public string PropName { get; set; }

        /// <summary>
        /// Text value of the setting.
        /// </summary>
        public string PropValue { get; set; }

        /// <summary>
        /// Raw value of the setting, used for the information texts saved with a session.
        /// </summary>
        public byte[] RawValue { get; set; }
    }
}
