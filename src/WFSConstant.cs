/*
 * Holds shared settings keys, file extensions and graph limits. They are static fields rather than
 * const, so any code can reassign them at run time.
 */
namespace WiFiScanner
{
    class WFSConstant
    {
        public static int GRAPH_COLOR_ALPHA = 100;
        public static int GRAPH_MAX_SPEED = 10;

        public static string WFS_EXTENSION = "wifi-scanner";
        public static string WIFI_SURVEY_EXTENSION = "wifi-survey";
        //System Constants
        public static string DB_VERSION = "DB_VERSION";
        public static string APP_UPDATE_APPCAST_URL = "https://downloads.example/windows/wifi-scanner/appcast.txt";

        //User Info constants
        public static string DEVICE_INFO = "DEVICE_INFO";
        /// <summary>
        /// SaveSession stores the exported device, network and local system details under these
        /// keys.
        /// </summary>
        public static string NETWORK_INFO = "NETWORK_INFO";
        public static string LOCALHOST_INFO = "LOCALHOST_INFO";
        /// <summary>
        /// The stored key text is "USER_INFO", not the field's name.
        /// </summary>
        public static string LICENSE_INFO = "USER_INFO";
        public static string CONNECTED_BSSID = "CONNECTED_BSSID";

        public static string ASK_FOR_SAVE_SESSION_DATA = "ASK_FOR_SAVE_SESSION_DATA";

        /// <summary>
        /// Both values end with an underscore, unlike the other keys.
        /// </summary>
        public static string CUSTOM_FILTER_FILTER_NAME = "CUSTOM_FILTER_NAME_";
        public static string CUSTOM_FILTER_FILTER_TEXT = "CUSTOM_FILTER_TEXT_";
        public WFSConstant()
        {
        }
    }
}
