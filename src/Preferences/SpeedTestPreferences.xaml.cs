/*
 * Lets the user choose which speed-test result columns are visible, and sets auto-repeat and
 * auto-run on network change. Column choices are stored in the database, keyed by each checkbox's
 * x:Name, and are written only when Save is pressed. After saving, the speed test grid's column
 * visibility is refreshed. The three automation settings are instead saved to application settings
 * as soon as their control is clicked or loses focus, and each save notifies SpeedTestViewModel so
 * it can react at once.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WiFiScanner.Classes.Database;
using WiFiScanner.Classes.Utils;
using WiFiScanner.ScanTab.SpeedTestView;

namespace WiFiScanner.Preferences
{
    public partial class SpeedTestPreferences : UserControl
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SpeedTestPreferences));

        /// <summary>
        /// Fills the controls from stored settings, which needs the named controls that
        /// InitializeComponent creates.
        /// </summary>
        public SpeedTestPreferences()
        {
            InitializeComponent();
            RepeatSpeedTestCheckBox.IsChecked = Properties.Settings.Default.AUTO_REPEAT_SPEED_TEST;
            SpeedTestRepeatInSecondsTextBox.Text = Properties.Settings.Default.AUTO_REPEAT_SPEED_TEST_INTERVAL.ToString();
            RunSpeedTestAutomaticallyCheckbox.IsChecked = Properties.Settings.Default.AUTO_EXECUTE_SPEED_TEST_ON_NETWORK_CHANGE;
            this.UpdateColumnsState();
        }

        /// <summary>
        /// Sets each column checkbox from the database. A checkbox whose x:Name, such as
        /// column_speed_ssid, has no stored entry is shown unchecked, so that column stays hidden
        /// until it is saved.
        /// </summary>
        public void UpdateColumnsState()
        {
            DBUtils dbUtils = new DBUtils(CommonApplicationData.Instance.DatabaseFilePath);
            Dictionary<string, bool> columnSettings = dbUtils.GetColumnSettings(true);

            List<StackPanel> contrainers = new List<StackPanel>();
            contrainers.Add(ColumnsContrainerStack_1);
            contrainers.Add(ColumnsContrainerStack_2);
            contrainers.Add(ColumnsContrainerStack_3);

            foreach (var containerPanel in contrainers)
            {
                foreach (var columnCheckbox in containerPanel.Children)
                {
                    if (columnCheckbox is CheckBox)
                    {
                        CheckBox cb = columnCheckbox as CheckBox;
                        if (columnSettings.ContainsKey(cb.Name))
                        {
                            cb.IsChecked = columnSettings[cb.Name];
                        }
                        else
                        {
                            cb.IsChecked = false;
                        }
                    }
                }
            }

            logger.Debug("Updated speedtest columns preferences...");
            // Runs DBUtils cleanup once reading is done; this instance is not used again.
            dbUtils.PerformCleanup();
        }

        /// <summary>
        /// Saves the checked state of every named checkbox in the three panels, then asks the speed
        /// test view to reapply column visibility so the grid matches the choice at once.
        /// Dictionary.Add would throw on a repeated key, and unique x:Names keep keys distinct.
        /// </summary>
        private void SaveSpeedTestSettings_ButtonClick(object sender, RoutedEventArgs e)
        {
            Dictionary<string, bool> columnCheckedStateDict = new Dictionary<string, bool>();

            List<StackPanel> contrainers = new List<StackPanel>();
            contrainers.Add(ColumnsContrainerStack_1);
            contrainers.Add(ColumnsContrainerStack_2);
            contrainers.Add(ColumnsContrainerStack_3);

            foreach (var containerPanel in contrainers)
            {
                foreach (var columnCheckbox in containerPanel.Children)
                {
                    if (columnCheckbox is CheckBox)
                    {
                        CheckBox cb = columnCheckbox as CheckBox;
                        if (string.IsNullOrEmpty(cb.Name) == false)
                        {
                            // An indeterminate (null) state is saved as false.
                            columnCheckedStateDict.Add(cb.Name, cb.IsChecked.GetValueOrDefault());
                        }
                    }
                }
            }

            DBUtils dbUtils = new DBUtils(Classes.Utils.CommonApplicationData.Instance.DatabaseFilePath);
            dbUtils.SaveColumnSettings(columnCheckedStateDict);
            dbUtils.PerformCleanup();

            MainWindowViewModel.Instance.SpeedTestView.SetupSpeedTestGridColumnsVisibility();
        }

        /// <summary>
        /// Rejects any typed input that contains a character outside 0-9, so '12' passes while '1a'
        /// or '-' is blocked.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        private void RepeatSpeedTestCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // This checkbox is not three-state, so a click leaves IsChecked true or false.
            Properties.Settings.Default.AUTO_REPEAT_SPEED_TEST = (sender as CheckBox).IsChecked.Value;
            Properties.Settings.Default.Save();
            WiFiScanner.ScanTab.SpeedTestView.SpeedTestViewModel.Instance.AutoExecuteSpeedTestSettingChanged();
        }

        private void SpeedTestRepeatInSecondsTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Empty text, or a value past int range such as 3000000000, makes Convert.ToInt32
                // throw. The saved interval then stays as it was, yet the view model below is
                // still notified.
                Properties.Settings.Default.AUTO_REPEAT_SPEED_TEST_INTERVAL = Convert.ToInt32(SpeedTestRepeatInSecondsTextBox.Text);
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                //Thats fine, no need to handle, default value will be used
            }
            WiFiScanner.ScanTab.SpeedTestView.SpeedTestViewModel.Instance.AutoExecuteSpeedTestSettingChanged();
        }

        private void RunSpeedTestAutomaticallyCheckbox_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.AUTO_EXECUTE_SPEED_TEST_ON_NETWORK_CHANGE = (sender as CheckBox).IsChecked.Value;
            Properties.Settings.Default.Save();
            // Sends the network-change notification rather than the auto-repeat one used by the
            // two handlers above.
            WiFiScanner.ScanTab.SpeedTestView.SpeedTestViewModel.Instance.RunSpeedTestOnNetworkChangeSettingsChanged();
        }
    }
}
