/*
 * Shows the version, computer name, network and WiFi adapter details, and license or trial status.
 * The constructor fills the license fields synchronously and starts network loading on a worker
 * task. Device loading starts two seconds later, and it also reads the SystemInfo field that
 * network loading sets. Both loaders prefer cached text from the settings database, fall back to
 * live queries, and parse "key: value" lines into IEElement rows. Each then swaps a new collection
 * into its data grid on the UI dispatcher. The license buttons copy, reveal or deactivate the key,
 * and deactivation redraws the license fields.
 */
using log4net;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WiFiScanner.Classes.Database;
using WiFiScanner.Classes.Utils;
using WiFiScanner.License;

namespace WiFiScanner.UIComponents
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : MahApps.Metro.Controls.MetroWindow
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(AboutWindow));
        private ObservableCollection<IEElement> _deivceCapabilityCollectionView;
        private ObservableCollection<IEElement> _networkInfoCollectionView;
        /// <summary>
        /// Each load replaces this with a new collection instead of editing it in place. The setter
        /// raises no change notification, so the grid's ItemsSource is assigned directly after
        /// every swap.
        /// </summary>
        public ObservableCollection<IEElement> DeivceCapabilityCollectionView
        {
            get
            {
                return _deivceCapabilityCollectionView;
            }
            set
            {
                _deivceCapabilityCollectionView = value;
            }
        }

        public ObservableCollection<IEElement> NetworkInfoCollectionView
        {
            get
            {
                return _networkInfoCollectionView;
            }
            set
            {
                _networkInfoCollectionView = value;
            }
        }
        /// <summary>
        /// PopulateNetworkInformation sets this on a worker thread, from cached settings text or a
        /// live query. PopulateDeviceInformation reads it for the adapter name and driver version.
        /// It stays null until network loading assigns it.
        /// </summary>
        private LocalSystemInfo SystemInfo;
        public AboutWindow()
        {
            InitializeComponent();
            // With the window as its own DataContext, XAML bindings can reach the collection
            // properties declared above.
            this.DataContext = this;
            _deivceCapabilityCollectionView = new ObservableCollection<IEElement>();
            _networkInfoCollectionView = new ObservableCollection<IEElement>();
            string appVersion = "Version " + WFSUtils.GetAppVersion();
            // The year comes from the clock when the window opens.
            CopyRightInfo.Text = $"{appVersion}, © {DateTime.Now.Year} MireTor LLC. All Rights Reserved.";
            DeviceNameInfo.Text = "Computer Name: " + Environment.GetEnvironmentVariable("COMPUTERNAME");
            try
            {
                // PopulateNetworkInformation is async void and returns at its first await. This
                // try therefore only sees exceptions raised before the worker task starts, and the
                // task body catches its own.
                PopulateNetworkInformation();
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
            //Delay is added so that the data grid don't get refreshed at the same time, as the above function also updates the datagrid...
            Task.Delay(2000).ContinueWith((t) =>
            {
                // This runs on a thread-pool continuation after the delay, not on the UI thread.
                // Grid updates inside PopulateDeviceInformation go through the dispatcher.
                try
                {
                    PopulateDeviceInformation();
                }
                catch (Exception e)
                {
                    logger.Error(e);
                }
            });

            try
            {
                // License display only reads the license manager singleton and sets controls, so
                // it runs directly on the UI thread.
                PopulateLicenseInformation();
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
        /// <summary>
        /// Gets the adapter details text cached under DEVICE_INFO. When that is empty, it asks
        /// WFSUtils for fresh text using SystemInfo's adapter name and driver version. Each line
        /// with a colon after its first character becomes one row.
        /// </summary>
        private async void PopulateDeviceInformation()
        {
            // This will fetch the data from database if available as its costly
            await Task.Run(() =>
            {
                try
                {
                    //This is for fetching info about wifi adapter
                    List<IEElement> elms = new List<IEElement>();
                    Classes.Database.DBUtils dbUtils = new Classes.Database.DBUtils(CommonApplicationData.Instance.DatabaseFilePath);
                    string deviceDetails = dbUtils.GetUserSettings(WFSConstant.DEVICE_INFO, true);
                    dbUtils.PerformCleanup();
                    if (string.IsNullOrEmpty(deviceDetails))
                    {
                        logger.Debug("No device details found from db so fetching latest device information...");
                        string adapterName = null;
                        string adapterFirmware = null;
                        // If network loading has not set SystemInfo yet, both the name and the
                        // firmware are passed as null.
                        if (SystemInfo != null)
                        {
                            adapterName = SystemInfo.AdapterName;
                            adapterFirmware = SystemInfo.DriverVersion;
                        }
                        deviceDetails = WFSUtils.GetDeviceInformation(adapterName, adapterFirmware);
                    }
                    else
                    {
                        logger.Debug("Showing the device details from database cached information...");
                    }
                    if (!string.IsNullOrEmpty(deviceDetails))
                    {
                        // Splitting on '\n' alone leaves any trailing '\r' on a line. The Trim
                        // calls below strip it from the key and the value.
                        string[] lines = deviceDetails.Split(new[] { '\n' });
                        foreach (string l in lines)
                        {
                            // A line that throws is logged and skipped, so one bad line does not
                            // drop the rest.
                            try
                            {
                                // Only the first colon splits the line, so a value that contains
                                // colons stays whole. indexOfDel > 0 skips lines with no colon or
                                // with a colon at the start. Example: "Driver : a:b" gives key
                                // "Driver" and value "a:b" after trimming.
                                int indexOfDel = l.IndexOf(":");
                                if (indexOfDel > 0)
                                {
                                    string key = l.Substring(0, indexOfDel);
                                    string val = "";
                                    // A line that ends with its colon keeps an empty value.
                                    if (l.Length > (indexOfDel + 1))
                                    {
                                        val = l.Substring(indexOfDel + 1);
                                    }
                                    if (!string.IsNullOrEmpty(key))
                                    {
                                        key = key.Trim();
                                        // The radio types are compacted. Example: " 802.11n
                                        // 802.11g 802.11b" loses "802.11" and becomes " n g b",
                                        // trims to "n g b", then spaces turn into slashes, giving
                                        // "n/g/b".
                                        if (key.Equals("radio types supported", StringComparison.OrdinalIgnoreCase))
                                        {
                                            logger.Debug("radio types supported: " + val);
                                            val = val.Replace("802.11", "");
                                            val = val.Trim().Replace(" ", "/");
                                        }
                                        elms.Add(new IEElement() { IEName = key.Trim() + ": ", IEDetails = val.Trim() });
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                logger.Error(e.Message);
                            }
                        }
                        // The grid is replaced only when some details text was found, even if no
                        // line produced a row. The worker waits while Invoke runs this on the UI
                        // thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            DeivceCapabilityCollectionView = new ObservableCollection<IEElement>(elms);
                            DeviceInfoDataGrid.ItemsSource = DeivceCapabilityCollectionView;
                        });
                    }

                }
                catch (Exception e)
                {
                    logger.Error(e);
                }
            });
        }

        /// <summary>
        /// Builds the SystemInfo rows first, then appends parsed lines of network information text.
        /// The fixed system rows therefore lead the grid.
        /// </summary>
        private async void PopulateNetworkInformation()
        {
            // This will fetch the data from database if available as its costly
            await Task.Run(() =>
            {
                try
                {
                    Classes.Database.DBUtils dbUtils = new Classes.Database.DBUtils(CommonApplicationData.Instance.DatabaseFilePath);
                    string hlJson = dbUtils.GetUserSettings(WFSConstant.LOCALHOST_INFO, true);
                    // Cached LOCALHOST_INFO text is preferred. The live local system query runs
                    // only when that text is null or empty.
                    if (!string.IsNullOrEmpty(hlJson))
                    {
                        SystemInfo = new LocalSystemInfo();
                        SystemInfo.PopulateUsingData(hlJson);
                    }
                    else
                    {
                        SystemInfo = WFSUtils.GetLocalSystemInfo();
                    }
                    List<IEElement> elems = new List<IEElement>();
                    // If the live query gives null, no system rows are added, but the network text
                    // is still parsed.
                    if (SystemInfo != null)
                    {
                        elems.Add(new IEElement() { IEName = "System Name:", IEDetails = SystemInfo.PCName });
                        elems.Add(new IEElement() { IEName = "IP Address:", IEDetails = SystemInfo.PCIP });
                        elems.Add(new IEElement() { IEName = "Subnet Mask:", IEDetails = SystemInfo.Subnet });
                        elems.Add(new IEElement() { IEName = "Gateway:", IEDetails = SystemInfo.GatewayIP});
                        elems.Add(new IEElement() { IEName = "DNS:", IEDetails = SystemInfo.DNS});
                        elems.Add(new IEElement() { IEName = "WiFi Adapter Firmware:", IEDetails = SystemInfo.DriverVersion });
                    }
                    // Both settings reads use this DBUtils instance, and PerformCleanup runs only
                    // after the second one.
                    string cachedInfo = dbUtils.GetUserSettings(WFSConstant.NETWORK_INFO, true);
                    dbUtils.PerformCleanup();
                    if (string.IsNullOrEmpty(cachedInfo))
                    {
                        cachedInfo = WFSUtils.GetNetworkInformations();
                    }
                    if (!string.IsNullOrEmpty(cachedInfo))
                    {
                        //Line # 1 is always empty so we are skipping it. // Line #2 might have version from in case of cached data
                        string[] lines = cachedInfo.Split(new[] { '\n' });
                        int currIndex = 0;
                        foreach (string l in lines)
                        {
                            // Indices 0 and 1 are always skipped, whether the text came from the
                            // cache or from a live query. currIndex is incremented on both paths,
                            // so it counts every line.
                            if (currIndex <= 1)
                            {
                                currIndex++;
                                continue;
                            }
                            currIndex++;
                            try
                            {
                                int indexOfDel = l.IndexOf(":");
                                if (indexOfDel > 0)
                                {
                                    string key = l.Substring(0, indexOfDel);
                                    string val = "";
                                    if (l.Length > (indexOfDel + 1))
                                    {
                                        val = l.Substring(indexOfDel + 1);
                                    }
                                    if (!string.IsNullOrEmpty(key))
                                    {
                                        elems.Add(new IEElement() { IEName = key.Trim() + ": ", IEDetails = val.Trim() });
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                logger.Error(e.Message);
                            }
                        }
                        // This sits inside the network-text check. When that text is empty, the
                        // grid is not updated at all, and the SystemInfo rows built above are not
                        // shown either.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            NetworkInfoCollectionView = new ObservableCollection<IEElement>(elems);
                            NetworkInfoDataGrid.ItemsSource = NetworkInfoCollectionView;
                        });
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e);
                }
            });
        }

        /// <summary>
        /// Shows the licensed view only when the manager reports a genuine license and an unexpired
        /// trial. Otherwise every license field shows trial text and the three key buttons are
        /// collapsed.
        /// </summary>
        private void PopulateLicenseInformation()
        {
            if (LexLicenseManager.Instance.HasGenuineLicense && !LexLicenseManager.Instance.IsTrialExpired)
            {
                string ownerName = LexLicenseManager.Instance.LicenseInfo.OwnerName;
                string endsOn = LexLicenseManager.Instance.LicenseInfo.ExpiresOn;
                LicenseHolderName.Text = ownerName;
                LicenseEndsOn.Text = endsOn;
                // The text box starts with CrypticLicenseKey. The eye button switches it between
                // this and LicenseKey.
                this.LicenseKey.Text = LexLicenseManager.Instance.LicenseInfo.CrypticLicenseKey;
                if (string.IsNullOrEmpty(LexLicenseManager.Instance.LicenseInfo.LicenseType))
                {
                    LicenseType.Text = "";
                }
                else
                {
                    LicenseType.Text = WFSUtils.FirstCharToUpper(LexLicenseManager.Instance.LicenseInfo.LicenseType.ToLower());
                }
                logger.Info("Found license to: " + LicenseHolderName.Text + " that expires on: " + LicenseEndsOn.Text);
                this.DeactivateLicenseButton.Visibility = Visibility.Visible;
                this.CopyLicenseKeyButton.Visibility = Visibility.Visible;
                this.LicenseKeyVisibilityButton.Visibility = Visibility.Visible;
            }
            else
            {
                logger.Info("No license found...");
                LicenseHolderName.Text = "Trial";
                string trialMessage = "Trial";
                // Trial text is chosen in order. More than one remaining day gives "Trial expires
                // in N days." (5 gives "Trial expires in 5 days."). Exactly 1 gives "Trial expires
                // today.". Otherwise it is "Trial Expired" if expired, else plain "Trial".
                if (LexLicenseManager.Instance.RemainingTrialDays > 1)
                {
                    trialMessage = "Trial expires in " + LexLicenseManager.Instance.RemainingTrialDays.ToString() + " days.";
                }
                else if (LexLicenseManager.Instance.RemainingTrialDays == 1)
                {
                    trialMessage = "Trial expires today.";
                }
                else if (LexLicenseManager.Instance.IsTrialExpired)
                {
                    trialMessage = "Trial Expired";
                }
                this.LicenseEndsOn.Text = trialMessage;

                // The Copy, show-key and Deactivate buttons are hidden in trial mode, so the key
                // handlers below cannot be reached through them.
                this.LicenseKey.Text = "Trial";
                this.LicenseType.Text = "Trial";
                this.DeactivateLicenseButton.Visibility = Visibility.Collapsed;
                this.CopyLicenseKeyButton.Visibility = Visibility.Collapsed;
                this.LicenseKeyVisibilityButton.Visibility = Visibility.Collapsed;
            }
        }

        private void AboutWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Does nothing without a genuine license. The confirmation is a modal message shown over
        /// the application's main window, not over this one, and only the affirmative answer goes
        /// on.
        /// </summary>
        private void DeactivateLicenseButton_Click(object sender, RoutedEventArgs e)
        {
            if (LexLicenseManager.Instance.HasGenuineLicense)
            {
                MetroDialogSettings setting = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "Deactivate Now",
                    NegativeButtonText = "Cancel",
                    ColorScheme = MetroDialogColorScheme.Theme
                };
                MessageDialogResult result = DialogManager.ShowModalMessageExternal(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow, "Alert!", "Are you sure you want to deactivate the license, the app will be working in restricted mode?", MessageDialogStyle.AffirmativeAndNegative, setting);
                //Check if user has clicked YES on the message box
                if (result == MessageDialogResult.Affirmative)
                {
                    try
                    {
                        LexLicenseManager.Instance.DeactivateLicense();
                        // Redrawing after deactivation switches the fields to the trial view once
                        // the manager no longer reports a genuine license.
                        PopulateLicenseInformation();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                        MainWindowViewModel.Instance.ShowFlyout(ex.Message, 0, 5);
                    }
                }
            }
        }

        private void CopyLicenseKeyButton_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Copies the full LicenseKey, not the CrypticLicenseKey that the text box shows at
            // first.
            Clipboard.SetText(LexLicenseManager.Instance.LicenseInfo.LicenseKey);
            MainWindowViewModel.Instance.ShowFlyout("License key copied!", 2, 3);
        }

        private void LicenseKeyVisibilityButton_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The button's Tag is a string toggle. "0" means the cryptic key is showing, so a
            // click reveals the full key and stores "1". Any other value switches back to the
            // cryptic key and stores "0".
            if (LicenseKeyVisibilityButton.Tag.Equals("0"))
            {
                this.LicenseKey.Text = LexLicenseManager.Instance.LicenseInfo.LicenseKey;
                LicenseKeyVisibilityButton.Tag = "1";
                this.eyeIcon.Kind = PackIconMaterialKind.EyeOutline;
            }
            else
            {
                this.LicenseKey.Text = LexLicenseManager.Instance.LicenseInfo.CrypticLicenseKey;
                LicenseKeyVisibilityButton.Tag = "0";
                this.eyeIcon.Kind = PackIconMaterialKind.EyeOffOutline;
            }
        }
    }
}
