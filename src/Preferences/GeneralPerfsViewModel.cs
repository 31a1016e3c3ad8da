/*
 * View model of the General preferences tab: the scan interval and network age-out choices, kept
 * in the application settings, and the manual vendor OUI update.
 */
using WiFiScanner.Classes.Base;
using WiFiScanner.Properties;

namespace WiFiScanner.Preferences
{
    /// <summary>
    /// Shared state of the General preferences tab.
    /// </summary>
    public class GeneralPerfsViewModel : ViewModelBase
    {
        private static GeneralPerfsViewModel _instance;

        /// <summary>
        /// The one view model the General tab binds to.
        /// </summary>
        public static GeneralPerfsViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GeneralPerfsViewModel();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Seconds of the scan interval choices, by index.
        /// </summary>
        private static readonly int[] ScanIntervalSeconds = { 5, 10, 15, 30, 45, 60 };

        private int scanIntervalSelectedIndex = Settings.Default.ScanIntervalSelectedIndex;

        /// <summary>
        /// Index of the chosen scan interval; saved in the settings.
        /// </summary>
        public int ScanIntervalSelectedIndex
        {
            get { return scanIntervalSelectedIndex; }
            set
            {
                if (Set(ref scanIntervalSelectedIndex, value))
                {
                    Settings.Default.ScanIntervalSelectedIndex = value;
                    Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// The chosen scan interval in seconds (the first choice when the index is out of range).
        /// </summary>
        public int ScanIntervalInSeconds
        {
            get { return scanIntervalSelectedIndex >= 0 && scanIntervalSelectedIndex < ScanIntervalSeconds.Length ? ScanIntervalSeconds[scanIntervalSelectedIndex] : ScanIntervalSeconds[0]; }
        }

        private int networkAgeoutIntervalSelectedIndex = Settings.Default.NetworkAgeoutIntervalSelectedIndex;

        /// <summary>
        /// Index of the chosen network age-out interval (9 is "Never"); saved in the settings.
        /// </summary>
        public int NetworkAgeoutIntervalSelectedIndex
        {
            get { return networkAgeoutIntervalSelectedIndex; }
            set
            {
                if (Set(ref networkAgeoutIntervalSelectedIndex, value))
                {
                    Settings.Default.NetworkAgeoutIntervalSelectedIndex = value;
                    Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Starts a manual vendor OUI database update.
        /// </summary>
        public void UpdateVendorOUINow()
        {
            MainWindowViewModel.Instance.UpdateOUIRequested(false);
        }
    }
}
