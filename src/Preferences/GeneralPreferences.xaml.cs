/*
 * Connects the general preferences panel to the shared view model and copies the stored
 * ask-to-save-session setting into its checkbox when the panel is built. Each click on the
 * checkbox writes the setting back, and the update button starts a vendor OUI update unless one is
 * already running.
 */
using System.Windows;
using System.Windows.Controls;
using WiFiScanner.Classes.OUI;
using WiFiScanner.Classes.Database;

namespace WiFiScanner.Preferences
{
    /// <summary>
    /// Interaction logic for GeneralPreferences.xaml
    /// </summary>
    public partial class GeneralPreferences : UserControl
    {
        private GeneralPerfsViewModel ViewModel;
        public GeneralPreferences()
        {
            ViewModel = GeneralPerfsViewModel.Instance;
            this.DataContext = ViewModel;
            InitializeComponent();
            // The stored choice; the database seeds it as True.
            bool ask;
            // A missing or unparsable stored value leaves the box unchecked, because TryParse
            // fails and the && short-circuits to false.
            AskToSaveSessionDataCB.IsChecked = bool.TryParse(UserSettingsHelper.Instance.GetSettingsForKey(WFSConstant.ASK_FOR_SAVE_SESSION_DATA), out ask) && ask;
        }

        private void UpdateOUIDBManuallyButon_Click(object sender, RoutedEventArgs e)
        {
            // While an update is running, a second click only shows a message and does not start
            // another update.
            if (OUIUpdater.Instance.isUpdating)
            {
                MessageBox.Show("Vendor OUI database update is already in progress...");
                return;
            }
            ViewModel.UpdateVendorOUINow();
        }

        private void AskToSaveSessionDataCB_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox) sender;
            bool _ask = cb.IsChecked.Value;
            //Save the settings
            UserSettingsHelper.Instance.SaveSettingsForKey(WFSConstant.ASK_FOR_SAVE_SESSION_DATA, _ask, false);
        }
    }
}
