using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using WiFiScanner.Classes.Base;
using System.Windows.Media;
using System.Windows;
using System.Windows.Threading;
using WiFiScanner.Classes.models;
using System.Windows.Controls;
using WiFiScanner.ScanTab;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using MahApps.Metro.Controls.Dialogs;
using WiFiScanner.Classes;
using WiFiScanner.Classes.Database;
using System.Threading.Tasks;
using WiFiScanner.Classes.OUI;
using WiFiScanner.ScanTab.ScanGridView;
using log4net;
using WiFiScanner.ScanTab.SpeedTestView;
using WiFiScanner.Classes.Database.entity;
using WiFiScanner.Classes.SSH;
using WiFiScanner.Classes.Utils;
using WiFiScanner.Properties;

namespace WiFiScanner
{
    /// <summary>
    /// Main window view model, this is manager all the tab item, top menu bar
    /// There is lot of classed using the htis view model.
    /// The WiFiScanner app is based on MVVM (Model, View, ViewModel) approch.
    /// This view model is the parent view model for most control. 
    /// Child view model can get this view model instance from MainWindowViewModel.Instance
    /// Eg. For any view that is displayed, that work with the AP list.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(MainWindow));

        // Shared instance
        private static MainWindowViewModel sharedInstance = null;

        /// <summary>
        /// Last selected main tab index, need this to remember the open tab.
        /// On windows restart we can reopen the last selected tab.
        /// </summary>
        public int LastSelectedMainTabIndex { get; set; }

        #region SelectedNetworkChanged

        /// <summary>
        /// Define event for delegate
        /// </summary>
        public delegate void SelectedNetworkChanged(WirelessAPInfo network);

        /// <summary>
        /// Invoke this event to send selected nework updates.
        /// Child view has to listen this event to get the selected network.
        /// </summary>
        public event SelectedNetworkChanged SelectedNetworkChangedEvent = delegate (WirelessAPInfo a)
        {
            
        };
        #endregion

        #region ConnectedNetworkChanged

        /// <summary>
        /// Define event for delegate
        /// </summary>
        public delegate void ConnectedNetworkChanged(WirelessAPInfo network);

        /// <summary>
        /// Invoke this event to send connected nework updates.
        /// Child view has to listen this event to get the connected network.
        /// </summary>
        public event ConnectedNetworkChanged ConnectedNetworkChangedEvent = delegate (WirelessAPInfo a)
        { 
            
        };
        #endregion

        /// <summary>
        /// Complete list of available adapter in the computer.
        /// </summary>
        private ObservableCollection<ScanDevice> scanDevices;

        /// <summary>
        /// First after app started, this filter has application specific filter, startup filter. So its easy to remove all the custom tree filter once new application session started.
        /// </summary>
        public List<CustomFilter> AllCustomTreeFilters { get; set; } = new List<CustomFilter>();

        public ObservableCollection<ScanDevice> ScanDevices
        {
            get
            {
                return scanDevices;
            }
            set
            {
                Set(ref scanDevices, value);
            }
        }

        /// <summary>
        /// User selected adpter from ScanDevices
        /// </summary>
        public ScanDevice SelectedScanDevice
        {
            get
            {
                return selectedScanDevice;
            }
            set
            {
                // Notifies so the main window's interface box shows the selection.
                Set(ref selectedScanDevice, value);
            }
        }
        private ScanDevice selectedScanDevice;


        /// <summary>
        /// flyoutDismissInterval - By default it is 2 sec, we can increase the flyout interval programatically.
        /// Eg. 5 sec - Show export started message - After execution show export completed message for longer time.
        /// </summary>
        private int flyoutDismissInterval;
        public int FlyoutDismissInterval
        {
            get
            {
                return flyoutDismissInterval;
            }
            set
            {
                Set(ref flyoutDismissInterval, value, "FlyoutDismissInterval");
            }

        }

        #region SelectedNetwork

        /// <summary>
        /// Enable this to true to restart the application
        /// Need to restart when user change the connected NIC adapter.
        /// </summary>
        public bool IsRestartingApp { get; set; }

        public WirelessAPInfo ConnectedNetwork
        {
            get
            {
                return connectedNetwork;
            }
            set
            {
                if (connectedNetwork != value)
                {
                    Set(ref connectedNetwork, value);
                    // Raised only when the value actually changes, so listeners never get repeat
                    // notices for the same connected network.
                    ConnectedNetworkChangedEvent(value);
                }

            }
        }

        /// <summary>
        /// Connected network
        /// </summary>
        private WirelessAPInfo connectedNetwork;

        public WirelessAPInfo SelectedNetwork
        {
            get
            {
                return selectedNetwork;
            }
            set
            {
                // Unlike ConnectedNetwork there is no equality check, so the event fires on every
                // assignment, even when the same network is selected again or the value is null.
                Set(ref selectedNetwork, value);
                SelectedNetworkChangedEvent(value);
            }
        }
        /// <summary>
        /// Set the selected network
        /// </summary>
        private WirelessAPInfo selectedNetwork;

        #endregion

        /// <summary>
        /// Current theme name
        /// </summary>
        private string currentTheme;

        /// <summary>
        /// Get / Set the current theme name
        /// </summary>
        public string CurrentTheme
        {
            get
            {
                return currentTheme;
            }
            set
            {
                if (value == currentTheme)
                {
                    return;
                }
                currentTheme = value;
            }
        }

        /// <summary>
        /// Instance of main window components
        /// </summary>
        public ScanTabContainer ScanTabContainer { get; set; }

        public ScanGridView ScanGridView { get; set; }

        public SpeedTestView SpeedTestView { get; set; }

        public SpeedTestViewModel SpeedTestViewModel { get; set; }

        public static MainWindowViewModel Instance
        {
            get 
            {
                // Lazy creation with no lock. The first access (from the UI or from a startup task
                // in App) runs the constructor, which touches Application.Current resources.
                if (sharedInstance == null)
                    sharedInstance = new MainWindowViewModel();
                return sharedInstance; 
            }
        }

        #region ViewModelConstructor

        /// <summary>
        /// Private constructor, this will create the main window and set up the components.
        /// </summary>
        private MainWindowViewModel()
        {
            // The constructor falls back to "Dark" when no theme is saved, while App.OnStartup
            // falls back to "Light". AppThemeChanged below then saves "Dark", so that becomes the
            // stored choice.
            string theme = Settings.Default.SelectedTheme;
            if (string.IsNullOrEmpty(theme))
            {
                theme = "Dark";
            }
            currentTheme = theme;

            // This must run after currentTheme is set, because AppThemeChanged reads it and calls
            // Equals on it. A null value here would throw.
            AppThemeChanged();

            // Starts with an empty collection so bindings and Add/Remove work before the
            // background adapter lookup replaces it.
            ScanDevices = new ObservableCollection<ScanDevice>();

            // The adapter lookup runs off the UI thread. The collection is replaced as a whole
            // rather than filled, so bound views are notified once through Set. Any failure is
            // logged and leaves the list empty.
            Task task1 = Task.Delay(10).ContinueWith(t =>
            {
                try
                {
                    // Get all the network adapter from the computer
                    ScanDevices = new ObservableCollection<ScanDevice>(WFSManager.sharedManager().GetAllScanDevices());
                    if (ScanDevices.Count > 0)
                    {
                        // The first adapter becomes the default selection. When none is found,
                        // SelectedScanDevice stays null.
                        SelectedScanDevice = ScanDevices[0];
                        logger.Debug("Total found network adapters are: " + ScanDevices.Count);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    
                }
            });

            // Add event handler to dismiss once completed
            OUIUpdater.Instance.isAutoUpdate = false;
            // Clears the updater flags before anything can request an update, so the first request
            // is not turned away as already in progress.
            OUIUpdater.Instance.isUpdating = false;
            // These handlers reset isUpdating. Without them, one update would block every later
            // request.
            OUIUpdater.Instance.DidFailedToUpdatOUICacheEvent += new OUIUpdater.DidFailedToUpdatOUICache(DidFailedToUpdatOUICacheEvent);
            OUIUpdater.Instance.DidUpdatOUICacheEvent += new OUIUpdater.DidUpdatOUICache(DidUpdatOUICacheEvent);

            WFSManager.sharedManager().DidReceiveScanNotificationEvent += MainWindowViewModel_DidReceiveScanNotificationEvent;

            // Start one service to refresh the component, so time to startup application become fast.
            Task task2 = Task.Delay(3000).ContinueWith(t =>
            {
                try
                {
                    // Get all the custom tree filter 
                    DBUtils dbUtils = new DBUtils();
                    // Loaded after a 3-second delay to keep startup fast. Until then
                    // AllCustomTreeFilters is the empty list set by its initializer.
                    this.AllCustomTreeFilters = dbUtils.GetAllCustomerFilters();
                    dbUtils.PerformCleanup();
                }
                catch (Exception ex) { logger.Error(ex); }
            });


            Task task3 = Task.Delay(500).ContinueWith(t =>
            {
                try
                {
                    // At application start, it need to load alerts database, but we do not need to wait so load it in background task.
                    _ = AlertsInfoDBHelper.Instance; // It ensure that shared instance is created so DB has been pre-loaded.
                }
                catch (Exception ex) { }
            });

            Task task4 = Task.Delay(100).ContinueWith(t =>
            {
                try
                {
                    // Touching Instance forces the singleton to be created, which preloads its
                    // data in the background.
                    _ = BSSIDNoteHelper.Instance;
                }
                catch (Exception ex) { }
            });
        }

        /// <summary>
        /// Show the scan notification to the user.
        /// On error with stopScanning, stop current scanning session and show the error.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="level"></param>
        /// <param name="stopScanning"></param>
        private void MainWindowViewModel_DidReceiveScanNotificationEvent(string message, ErrorLevel level, bool stopScanning)
        {
            // Errors are reported only when stopScanning is true. An Error without stopScanning
            // shows nothing. Every other level becomes a 3-second flyout.
            if (level == ErrorLevel.Error)
            {
                if (stopScanning)
                {
                    // Stop scanning of this session.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // ScanTabContainer is assigned from outside and can still be null here if
                        // the tab is not yet built.
                        ScanTabContainer.scanTabTopView.StopSessionBeforeImport();
                        DialogManager.ShowModalMessageExternal((MetroWindow)System.Windows.Application.Current.MainWindow, "Error", message);
                    });
                }
            }
            else
            {
                ShowFlyout(message, (int)level, interval: 3);
            }
        }

        public void CustomFilterDidChanged()
        {
            try
            {
                // A failure here, including a null container before the tab exists, is logged
                // rather than thrown.
                ScanTabContainer.leftFilterView.CustomFilterChanged();
            }
            catch (Exception error)
            {
                logger.Error(error);
            }
        }

        /// <summary>
        /// Shows a flyout message of the given kind (Error red, Warning orange, Info and Success
        /// green) for interval seconds.
        /// </summary>
        public void ShowFlyout(string message, FlyoutMessageType type, int interval = 3)
        {
            ErrorLevel level = type == FlyoutMessageType.Error ? ErrorLevel.Error
                : type == FlyoutMessageType.Warning ? ErrorLevel.Warning
                : type == FlyoutMessageType.Info ? ErrorLevel.Info
                : ErrorLevel.Success;
            ShowFlyout(message, (int)level, interval);
        }

        public void ShowFlyout(string message, int level, int interval = 3)
        {
            // Invoke is synchronous, so background callers wait until the flyout is toggled.
            // MainWindow must already be the application's main window.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ((MainWindow)System.Windows.Application.Current.MainWindow).ToggleFlyout(message, level, interval);
            });
        }

        #endregion


        #region SettingsRelatedMethods

        /// <summary>
        /// Update the application theme to latest change
        /// </summary>
        public void AppThemeChanged()
        {
            logger.Debug("User changed theme to - " + currentTheme);
            logger.Debug("");
            // Setting is saved at the end, so the chosen theme comes back at the next start.
            Settings.Default.SelectedTheme = currentTheme;
            if (currentTheme.Equals("Light"))
            {
                ThemeManager.ChangeTheme(System.Windows.Application.Current, ThemeManager.GetTheme("Light.Blue"));

                System.Windows.Application.Current.Resources["ScanGrid.EvenRow.Background"] = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
                // Alpha 60 of 255 gives a faint blue tint on odd rows, so they stand apart from
                // the white even rows.
                System.Windows.Application.Current.Resources["ScanGrid.OddRow.Background"] = new SolidColorBrush(System.Windows.Media.Color.FromArgb(60, 10, 122, 255));

                System.Windows.Application.Current.Resources["GraphBackground"] = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255));
                System.Windows.Application.Current.Resources["AppWindow.Background"] = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 221, 221, 221));
                System.Windows.Application.Current.Resources["IEElementRowHoverColor"] = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 216, 216, 216));

                // The light theme copies pre-defined *_Light resources. These keys must exist in
                // the application resources or the entry becomes null.
                System.Windows.Application.Current.Resources["WindowTitleBarBackgroundBrush"] = System.Windows.Application.Current.Resources["WindowTitleBarBackgroundBrush_Light"];

                System.Windows.Application.Current.Resources["ThreeStateButton_Foreground"] = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 40, 40, 40));

            }
            else
            {
                ThemeManager.ChangeTheme(System.Windows.Application.Current, ThemeManager.GetTheme("Dark.Blue"));

                // The dark theme mostly copies *_Dark resources defined elsewhere. Only
                // AppWindow.Background is built inline.
                System.Windows.Application.Current.Resources["ScanGrid.EvenRow.Background"] = System.Windows.Application.Current.Resources["ScanGrid.EvenRow.Background_Dark"];
                System.Windows.Application.Current.Resources["ScanGrid.OddRow.Background"] = System.Windows.Application.Current.Resources["ScanGrid.OddRow.Background_Dark"];


                System.Windows.Application.Current.Resources["GraphBackground"] = System.Windows.Application.Current.Resources["GraphBackground_Dark"];
                System.Windows.Application.Current.Resources["AppWindow.Background"] = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 37, 37, 37));
                System.Windows.Application.Current.Resources["IEElementRowHoverColor"] = System.Windows.Application.Current.Resources["IEElementRowHoverColor_Dark"];
                System.Windows.Application.Current.Resources["WindowTitleBarBackgroundBrush"] = System.Windows.Application.Current.Resources["WindowTitleBarBackgroundBrush_Dark"];

                System.Windows.Application.Current.Resources["ThreeStateButton_Foreground"] = System.Windows.Application.Current.Resources["ThreeStateButton_Foreground_Dark"];
            }
            Settings.Default.Save();
        }

        #endregion

        #region OUI

        public void UpdateOUIRequested(bool autoUpdate)
        {
            logger.Debug((autoUpdate ? "Auto " : "Manual ") + "OUI update has been requested...");
            try
            {
                DateTime lastOUIDBUpdateTime = Settings.Default.LAST_OUIDB_UPDATE_TIME;
                // A manual request within 24 hours (60 * 24 minutes) of the last success only
                // reports that the database is up to date. Auto requests skip this check.
                if ((DateTime.Now - lastOUIDBUpdateTime).TotalMinutes < 60 * 24 && !autoUpdate)
                {
                    Instance.ShowFlyout("Vendor OUI database is up to date.",
                    (int)ErrorLevel.Info, interval: 3);
                    return;
                }

                // This flag prevents two downloads running at once. It is cleared only by the
                // success and failure handlers.
                if (OUIUpdater.Instance.isUpdating)
                {
                    Instance.ShowFlyout("Please wait, Vendor OUI database update is already in progress.",
                    (int)ErrorLevel.Info, interval: 3);
                    return;
                }


                OUIUpdater.Instance.isAutoUpdate = autoUpdate;
                // The flag is set before starting, so a request arriving meanwhile is turned away.
                OUIUpdater.Instance.isUpdating = true;
                OUIUpdater.Instance.StartUpdatingOUI();
            }
            catch (Exception error)
            {
                logger.Error(error);

            }
        }

        private void DidUpdatOUICacheEvent()
        {
            Settings.Default.LAST_OUIDB_UPDATE_TIME = DateTime.Now;
            // After a successful update the startup auto-update is switched off until something
            // sets the flag again.
            Settings.Default.AUTO_EXECUTE_OUI_UPDATE = false;
            Settings.Default.Save();
            OUIUpdater.Instance.isAutoUpdate = false;
            OUIUpdater.Instance.isUpdating = false;
            logger.Debug("Updated vendor OUI database...");
            Instance.ShowFlyout("Successfully updated vendor OUI database.",
                (int)ErrorLevel.Success, interval: 5);
        }

        private void DidFailedToUpdatOUICacheEvent(string reason)
        {
            logger.Error("Failed to update vendor OUI database: " + reason);
            OUIUpdater.Instance.isAutoUpdate = false;
            OUIUpdater.Instance.isUpdating = false;
            Instance.ShowFlyout(reason,
                (int)ErrorLevel.Error, interval: 5);
        }


        #endregion

        #region SSH

        /// <summary>
        /// Called when SSH device get updated.
        /// </summary>
        /// <param name="device"></param>
        public void SSHDeviceSavedEvent(SSHDevice device)
        {
            bool isNewDevice = false;
            // An ID of -1 marks an unsaved device. This is read before SaveSSHDevice, which may
            // assign a real ID.
            if (device.ID == -1)  // New device
                isNewDevice = true;

            DBUtils dbUtils = new DBUtils(CommonApplicationData.Instance.DatabaseFilePath);
            dbUtils.SaveSSHDevice(device);
            if (isNewDevice)
                AddScanDevice(device);
            else
                AddScanDevice(null);

            dbUtils.PerformCleanup();
        }

        public void RemoveScanDevice(ScanDevice sd)
        {
            if (ScanDevices.Contains(sd))
            {
                ScanDevices.Remove(sd);
            }
            try
            {
                // This repeats the removal on the backing field (the same collection). Remove
                // returns false when the item is absent and does not throw.
                scanDevices.Remove(sd);
            }
            catch (Exception ex)
            {

            }
        }

        public void AddScanDevice(ScanDevice sd)
        {
            if (sd != null)
                ScanDevices.Add(sd);

            // Raised even when nothing was added, so the null argument serves as a refresh
            // request.
            OnPropertyChanged("ScanDevices");
        }

        #endregion
    }
}
