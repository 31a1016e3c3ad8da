/*
 * View model of the General preferences tab: the network age-out choice, kept in the application
 * settings, and the manual vendor OUI update.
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
