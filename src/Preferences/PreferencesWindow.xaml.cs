/*
 * Hosts the preferences tabs, and on each tab change it refreshes that tab's column state and
 * animates the window height to a fixed base plus an offset for that tab.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using log4net;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using WiFiScanner.Classes;

namespace WiFiScanner.Preferences
{
    /// <summary>
    /// Interaction logic for PreferencesWindow.xaml
    /// </summary>
    public partial class PreferencesWindow : MetroWindow
    {
        static readonly ILog logger = LogManager.GetLogger(typeof(PreferencesWindow));

        /// <summary>
        /// Base height shared by all tabs, so the scan columns tab, for example, targets 390 + 60 =
        /// 450.
        /// </summary>
        private double WindowInitialHeight = 390;

        public PreferencesWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the Remote Devices tab.
        /// </summary>
        public void SelectSSHDevicesTab()
        {
            SettingsTab.SelectedItem = RemoteDevicesPreferencesTab;
        }

        private void SettingsTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var _newheight = WindowInitialHeight;
            var _oldheight = this.ActualHeight;
            if (this.SettingsTab.SelectedItem == ScanColumnsSettingsTab)
            {
                ScanColumnsPreferences _scanpref = ScanColumnsPreferencesContent;
                _scanpref.UpdateColumnsState();
                _newheight += 60;
            }
            else if (this.SettingsTab.SelectedItem == SpeedTestSettingsTab)
            {
                SpeedTestPreferences _speedpref = SpeedTestPreferencesContent;
                _speedpref.UpdateColumnsState();
                _newheight += 10;
            }
            else if (this.SettingsTab.SelectedItem == RemoteDevicesPreferencesTab)
            {
                _newheight += 140;
            }
            // Skips the animation when the window already has the target height, for example when
            // moving between two tabs that add no offset.
            if (_newheight != _oldheight)
            {
                // The animation is queued on the dispatcher, so it starts after the selection
                // event and from whatever height the window has at that moment.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Animate
                    DoubleAnimation _heightrAnimation = new DoubleAnimation();
                    _heightrAnimation.From = this.ActualHeight;
                    _heightrAnimation.To = _newheight;
                    _heightrAnimation.Duration = TimeSpan.FromSeconds(0.1);
                    // Replaces any height animation that is still running, and by default the
                    // window keeps the target height after the animation ends.
                    this.BeginAnimation(MetroWindow.HeightProperty, _heightrAnimation);
                }), null);
            }
        }
    }
}
