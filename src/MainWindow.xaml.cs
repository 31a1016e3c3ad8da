/*
 * Runs the main window: it binds keyboard shortcuts and, once the scan tab loads, either starts
 * scanning or opens the file named in settings. It shows or hides the survey and performance tabs
 * according to LexLicenseManager. Menu handlers open single-instance About and Preferences
 * windows, save or open sessions and pcap captures, and export grid rows to CSV, passing the real
 * work to ScanTabContainer, WFSUtils and the session classes. Shared state such as the selected
 * scan device and the last selected tab index lives in the MainWindowViewModel singleton, which is
 * also the DataContext. Delayed work runs through Task.Delay and returns to the dispatcher before
 * it touches controls.
 */
using log4net;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WiFiScanner.Classes;
using WiFiScanner.Classes.Database;
using WiFiScanner.Classes.Database.entity;
using WiFiScanner.License;
using WiFiScanner.Preferences;
using WiFiScanner.ScanTab;
using WiFiScanner.SurveyTab;
using WiFiScanner.UIComponents;
using WiFiScanner.UIComponents.License;

namespace WiFiScanner
{
    public partial class MainWindow : MetroWindow
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Cached About window, null while none is open; AboutWindow_Closed resets it so the next
        /// click builds a new one.
        /// </summary>
        private AboutWindow AboutWindow;
        /// <summary>
        /// Cached Preferences window, null while none is open; PrefWindow_Closed resets it together
        /// with its handlers.
        /// </summary>
        private PreferencesWindow PrefWindow;
        private RoutedCommand ShowSurveyTabCommand = new RoutedCommand();
        private RoutedCommand EnableOption2ForHeatmapColorPickerCommand = new RoutedCommand();
        /// <summary>
        /// Device that was selected before the latest combo box change, kept so ResetScanDevice can
        /// roll back; null when there is nothing to restore.
        /// </summary>
        private ScanDevice LastSelectedScanDevice;

        /// <summary>
        /// Same singleton the rest of the code reaches through MainWindowViewModel.Instance, so
        /// bindings and handlers share one state.
        /// </summary>
        private MainWindowViewModel viewModel = MainWindowViewModel.Instance;
        /// <summary>
        /// Set by ShowPreferecesWindowWithRemoteScannerTab and read when Preferences opens and
        /// loads; PrefWindow_Loaded clears it, so only that one opening starts on the remote tab.
        /// </summary>
        private bool SwitchPreferecesToSSHTab = false;

        public MainWindow()
        {
            InitializeComponent();
            DataContext = viewModel;

            // Maximizes only on the very first launch; the flag is saved as false, so later
            // launches skip this block.
            if (WiFiScanner.Properties.Settings.Default.WINDOW_LOADED_FIRST_TIME)
            {
                this.WindowState = WindowState.Maximized;
                WiFiScanner.Properties.Settings.Default.WINDOW_LOADED_FIRST_TIME = false;
                WiFiScanner.Properties.Settings.Default.Save();
            }

            // Ctrl+W runs ShowSurveyTabCommand_Received, which toggles the survey tab.
            ShowSurveyTabCommand.InputGestures.Add(new KeyGesture(Key.W, ModifierKeys.Control));
            this.CommandBindings.Add(new CommandBinding(ShowSurveyTabCommand, ShowSurveyTabCommand_Received));

            EnableOption2ForHeatmapColorPickerCommand.InputGestures.Add(new KeyGesture(Key.H, ModifierKeys.Control));
            this.CommandBindings.Add(new CommandBinding(EnableOption2ForHeatmapColorPickerCommand, EnableOption2ForHeatmapColorPickerCommand_Received));
        }

        private void EnableOption2ForHeatmapColorPickerCommand_Received(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Hides the survey tab if it is visible; otherwise shows it, but only when the licence
        /// enables survey. The toggle runs both ways.
        /// </summary>
        private void ShowSurveyTabCommand_Received(object sender, ExecutedRoutedEventArgs e)
        {
            if (SurveyTabItem.Visibility == Visibility.Visible)
            {
                logger.Debug("Control+W command received: Hiding survey tab");
                // Index 2 is the survey tab. If it is selected, selection moves to the scanner tab
                // first, so no collapsed tab is left selected.
                if (AppMainTabSet.SelectedIndex == 2)
                {
                    AppMainTabSet.SelectedIndex = 0;
                    AppMainTabSet.SelectedItem = ScannerTabItem;
                    SurveyTabItem.IsSelected = false;
                    ScannerTabItem.IsSelected = true;
                }
                SurveyTabItem.Visibility = Visibility.Collapsed;
            }
            else
            {
                logger.Debug("Control+W command received: Survey tab will be shown if license allowed: " + LexLicenseManager.Instance.IsSurveyEnabled());
                if (LexLicenseManager.Instance.IsSurveyEnabled())
                {
                    SurveyTabItem.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Runs once per window: the handler unsubscribes itself below, because WPF can raise
        /// Loaded again, and startup must not repeat.
        /// </summary>
        private void ScanTabContainer_Loaded(object sender, RoutedEventArgs e)
        {
            var filePath = WiFiScanner.Properties.Settings.Default.USER_SELECTED_FILE_PATH;
            // The interface combo box handler is attached only now, so selection changes made
            // before the scan tab loads do not reach InterfacesCB_SelectionChanged.
            this.InterfacesCB.SelectionChanged += InterfacesCB_SelectionChanged;

            // Without a remembered file, scanning starts 500 ms after load. The call goes through
            // the dispatcher because the Task.Delay continuation does not run on the UI thread.
            if (String.IsNullOrEmpty(filePath))
            {
                // start the scanning automatically
                Task.Delay(500).ContinueWith(t =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MainWindowViewModel.Instance.ScanTabContainer.scanTabTopView.StartScanning();
                    });
                });
            }
            else
            {
                logger.Debug("Opening the app with file path : " + filePath);
                // A remembered file is sorted by extension: a session file is imported, a survey
                // project is opened, and anything else is treated as a pcap capture.
                Task.Delay(100).ContinueWith(t =>
                {
                    if (filePath.EndsWith(WFSConstant.WFS_EXTENSION))
                    {
                        ScanTabContainer.ImportSessionFromFile(filePath);
                    }
                    else if (filePath.EndsWith(WFSConstant.WIFI_SURVEY_EXTENSION))
                    {
                        // The project opens inside the delayed continuation. Only the tab change
                        // that follows goes through the dispatcher, since it touches controls.
                        SurveyTabViewModel.Instance.OpenProjectFromFile(filePath);
                        Application.Current.Dispatcher.Invoke(() => {
                            // The survey tab is selected only if it is visible. If it is hidden,
                            // the app falls back to scanning, as with no file.
                            if (SurveyTabItem.Visibility == Visibility.Visible)
                            {
                                AppMainTabSet.SelectedIndex = 2;
                                AppMainTabSet.SelectedItem = SurveyTabItem;
                                SurveyTabItem.IsSelected = true;
                                ScannerTabItem.IsSelected = false;
                            }
                            else
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    MainWindowViewModel.Instance.ScanTabContainer.scanTabTopView.StartScanning();
                                });
                            }
                        });
                    }
                    else
                    {
                        ScanTabContainer.StartPcapImportFromFile(filePath);
                    }
                });
            }
            ScanTabContainer.Loaded -= ScanTabContainer_Loaded;
            // One-shot timer: AutoReset is false, so it fires once after 1000 ms and applies the
            // licence state to the survey tab.
            System.Timers.Timer timer = new System.Timers.Timer(1000);
            timer.AutoReset = false;
            timer.Elapsed += LicenseTimer_Elapsed;
            timer.Start();
            WFSUtils.CheckForUpdate(false);
            // Gives the survey tab a reference to the scan container it works with.
            SurveyTab.ScanTabReference = this.ScanTabContainer;
        }

        private void LicenseTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed is raised on a timer thread, so the work is marshalled to the UI thread.
            // Because the timer fires once, the licence event gets a single subscription.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The survey tab is shown only while the licence allows it; a successful
                // activation shows it again.
                LexLicenseManager.Instance.FinishedLicenseKeyProcessingEvent += () => Application.Current.Dispatcher.Invoke(ApplySurveyLicense);
                ApplySurveyLicense();
            });
        }

        /// <summary>
        /// When survey is not enabled, selection leaves the survey tab before the tab collapses.
        /// When it is enabled, the tab is shown only with a genuine licence; in any other case its
        /// visibility stays as it is.
        /// </summary>
        private void ApplySurveyLicense()
        {
            if (!LexLicenseManager.Instance.IsSurveyEnabled())
            {
                if (AppMainTabSet.SelectedItem == SurveyTabItem)
                {
                    AppMainTabSet.SelectedItem = ScannerTabItem;
                }
                SurveyTabItem.Visibility = Visibility.Collapsed;
            }
            else if (LexLicenseManager.Instance.HasGenuineLicense)
            {
                SurveyTabItem.Visibility = Visibility.Visible;
            }
        }

        // This theme changed triggered from UI EventHandler
        private void ThemeChangedMenuItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The sender is the menu TextBlock, and its Text is the theme name passed to the view
            // model.
            var textblock = (TextBlock)sender;
            this.viewModel.CurrentTheme = textblock.Text;
            viewModel.AppThemeChanged();

            // Recolours stored suggestions 100 ms after the theme change. Any exception is
            // swallowed, so a failure here leaves the theme change in place.
            Task.Delay(100).ContinueWith(t =>
            {
                try
                {
                    AlertsInfoDBHelper.Instance.ChangeSuggestionsForegroundColorOnAppThemeChange(viewModel.CurrentTheme);
                }
                catch (Exception)
                {
                    // ignored
                }

            });
        }

        private void UpdateVendorOUI_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var textBlock = (TextBlock)sender;
            this.viewModel.UpdateOUIRequested(false);
        }

        /// <summary>
        /// The About window is created lazily. An open one is brought to the front instead of being
        /// opened a second time.
        /// </summary>
        private void AboutWindow_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (AboutWindow == null)
            {
                AboutWindow = new AboutWindow();
                AboutWindow.Closed += AboutWindow_Closed;
            }

            if (AboutWindow.IsVisible)
            {
                AboutWindow.Activate();
            }
            else
            {
                AboutWindow.ShowActivated = true;
                AboutWindow.Show();
            }
        }

        /// <summary>
        /// Sets the flag, then reuses the menu handler. The null sender and args are fine because
        /// that handler never reads them.
        /// </summary>
        public void ShowPreferecesWindowWithRemoteScannerTab()
        {
            SwitchPreferecesToSSHTab = true;
            PreferencesMenuItem_MouseUp(null, null);
        }

        private void PreferencesMenuItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The window is owned by the main window and is built only when none exists.
            if (PrefWindow == null) {
                PrefWindow = new PreferencesWindow();
                PrefWindow.Closed += PrefWindow_Closed;
                PrefWindow.Owner = this;
            }

            if (PrefWindow.IsVisible) {
                PrefWindow.Activate();
            } else {
                PrefWindow.ShowActivated = true;
                // Loaded is subscribed each time the window is shown; PrefWindow_Closed removes
                // it.
                PrefWindow.Loaded += PrefWindow_Loaded;

                // Index 3 is the tab named by the comment below. PrefWindow_Loaded also calls
                // SelectSSHDevicesTab for the same case.
                if (SwitchPreferecesToSSHTab) {
                    // Select Remote Device Tab
                    PrefWindow.SettingsTab.SelectedIndex = 3;
                }
                PrefWindow.Show();
            }
        }

        private void PrefWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears the flag after load, so the next ordinary opening starts on the default tab.
            if (SwitchPreferecesToSSHTab)
            {
                PrefWindow.SelectSSHDevicesTab();
            }
            SwitchPreferecesToSSHTab = false;
        }

        /// <summary>
        /// Asks whether to save the current session before loading a pcap, then imports the capture
        /// the user picks.
        /// </summary>
        private void OpenPcap_MouseUp(object sender, MouseButtonEventArgs e)
        {
            MetroDialogSettings mySettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "Save Session",
                NegativeButtonText = "Discard Results",
                ColorScheme = MetroDialogColorScheme.Theme
            };

            Application.Current.Dispatcher.Invoke(() =>
            {
                // ShowModalMessageExternal blocks until the user answers. Save creates a session
                // file and Discard goes straight on; any other result leaves clearScanData false,
                // so nothing is imported.
                MessageDialogResult result = DialogManager.ShowModalMessageExternal(
                    System.Windows.Application.Current.MainWindow as MetroWindow,
                    "Alert!",
                    "Would you like to save current session results otherwise all data will be lost?",
                    MessageDialogStyle.AffirmativeAndNegative,
                    mySettings);

                bool clearScanData = false;
                if (result == MessageDialogResult.Affirmative)
                {
                    var SavePath = WFSUtils.GetSaveSessionFilePath();
                    // An empty path means the save picker was cancelled. That cancels the whole
                    // open operation, so unsaved data is never dropped.
                    if(string.IsNullOrEmpty(SavePath)){
                        return;
                    }

                    SaveSession SaveSessionInstance = new SaveSession(SavePath);
                    SaveSessionInstance.StartExportingSession();
                    MainWindowViewModel.Instance.ShowFlyout("Session Saved", 2, 3);
                    clearScanData = true;
                }
                else if (result == MessageDialogResult.Negative)
                {
                    clearScanData = true;
                }

                if (clearScanData)
                {
                    // Exceptions from choosing or importing the pcap are logged and shown in an
                    // error dialog instead of escaping the handler.
                    try
                    {
                        var OpenPCAPFilePath = WFSUtils.GetOpenPcapFilePath();
                        ScanTabContainer.StartPcapImportFromFile(OpenPCAPFilePath);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                        DialogManager.ShowModalMessageExternal(System.Windows.Application.Current.MainWindow as MetroWindow, "Error", "Unable to open pcap, make sure file is not corrupt or contact support with this saved session file to debug the issue. Error: " + ex.Message, MessageDialogStyle.Affirmative);
                    }
                }
            });
        }

        /// <summary>
        /// Copies the list into a LinkedList, the type DidLoadedAPsFromPCAP takes.
        /// </summary>
        public void ProcessDiscoveredAPs(List<WirelessAPInfo> aps)
        {
            ScanTabContainer.DidLoadedAPsFromPCAP(new LinkedList<WirelessAPInfo>(aps));
        }

        private void SaveSessionMenuItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var FilePath = WFSUtils.GetSaveSessionFilePath();
            // An empty path means the picker was cancelled, so nothing is exported and no flyout
            // is shown.
            if(String.IsNullOrEmpty(FilePath))
            {
                return;
            }
        
            ExportSession ExportSessionInstance = new ExportSession(FilePath);
            ExportSessionInstance.StartExportingSession();

            MainWindowViewModel.Instance.ShowFlyout("Session Saved", 2, 3);
        }

        /// <summary>
        /// Same save-or-discard prompt as OpenPcap_MouseUp, followed by a session import instead of
        /// a pcap import.
        /// </summary>
        private void OpenSessionMenuItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            MetroDialogSettings mySettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "Save Session",
                NegativeButtonText = "Discard Results",
                ColorScheme = MetroDialogColorScheme.Theme
            };

            Application.Current.Dispatcher.Invoke(() =>
            {
                MessageDialogResult result = DialogManager.ShowModalMessageExternal(
                    System.Windows.Application.Current.MainWindow as MetroWindow,
                    "Alert!",
                    "Would you like to save current session results otherwise all data will be lost?",
                    MessageDialogStyle.AffirmativeAndNegative,
                    mySettings);

                bool clearScanData = false;
                if (result == MessageDialogResult.Affirmative)
                {
                    var SavePath = WFSUtils.GetSaveSessionFilePath();
                    if(string.IsNullOrEmpty(SavePath)){
                        return;
                    }

                    SaveSession SaveSessionInstance = new SaveSession(SavePath);
                    SaveSessionInstance.StartExportingSession();
                    MainWindowViewModel.Instance.ShowFlyout("Session Saved", 2, 3);
                    clearScanData = true;
                }
                else if (result == MessageDialogResult.Negative)
                {
                    clearScanData = true;
                }

                if (clearScanData)
                {
                    try
                    {
                        // Gets the file to import from a picker titled "Open Session".
                        var OpenSessionFilePath = WFSUtils.GetCSVFilePathToImport("Open Session", false);
                      
                        // The import starts 100 ms later on the continuation, outside this
                        // dispatcher call.
                        Task.Delay(100).ContinueWith(t =>
                        {
                            ScanTabContainer.ImportSessionFromFile(OpenSessionFilePath);
                        });
                    }
                    catch(Exception ex)
                    {
                        logger.Error(ex);
                        DialogManager.ShowModalMessageExternal(System.Windows.Application.Current.MainWindow as MetroWindow, "Error", "Unable to open session, make sure file is not corrupt or contact support with this saved session file to debug the issue. Error: " + ex.Message, MessageDialogStyle.Affirmative);
                    }
                }
            });
        }

        /// <summary>
        /// A closed WPF window cannot be shown again. Dropping the reference and its handlers makes
        /// the next open build a new window.
        /// </summary>
        private void PrefWindow_Closed(object sender, EventArgs e)
        {
            PrefWindow.Loaded -= PrefWindow_Loaded;
            if (PrefWindow != null)
            {
                PrefWindow.Closed -= PrefWindow_Closed;
                PrefWindow = null;
            }
        }

        /// <summary>
        /// Drops the closed About window so the next click creates a fresh one.
        /// </summary>
        private void AboutWindow_Closed(object sender, EventArgs e)
        {
            if (AboutWindow != null)
            {
                AboutWindow = null;
            }
        }

        // Toggles the status message flyout
        public void ToggleFlyout(string message, int style = 0, int interval = 5)
        {
            // Seconds become milliseconds for the view model: the default 5 gives 5000. This
            // happens before the early returns, so it is stored even when the flyout does not
            // change.
            Application.Current.Dispatcher.Invoke(() =>
             {
                 viewModel.FlyoutDismissInterval = interval * 1000;
                 // Only the first flyout is used. If it is not a Flyout, or the message is empty,
                 // nothing changes.
                 var f = this.Flyouts.Items[0] as Flyout;

                 if (f == null)
                     return;

                 if (String.IsNullOrEmpty(message))
                     return;

                 ErrorCotent.Text = message;

                 // The integer style is cast to ErrorLevel: Error gives red, Warning gives orange,
                 // and every other value gives green.
                 switch ((ErrorLevel)style)
                 {
                     case ErrorLevel.Error:
                         f.Background = Brushes.Red;
                         break;
                     case ErrorLevel.Warning:
                         f.Background = new SolidColorBrush(Color.FromArgb(255, 248, 167, 27));
                         break;
                     default:
                         f.Background = Brushes.Green;
                         break;
                 }

                 // This toggles the flyout, so calling it while the flyout is open closes it.
                 f.IsOpen = !f.IsOpen;
             });
        }

        private void AppMainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // An app restart skips the save prompt and the scan stop.
            if (viewModel.IsRestartingApp)
            {
                return;
            }
            
            // The setting defaults to false, so without it the app only stops scanning before it
            // closes.
            bool shouldAskUserOnCloseApp = Convert.ToBoolean(UserSettingsHelper.Instance.GetSettingsForKey(WFSConstant.ASK_FOR_SAVE_SESSION_DATA, null, false));
            if (shouldAskUserOnCloseApp)
            {
                var saveWindowController = new SaveSessionWindow();
                saveWindowController.ShowDialog();

                // Cancel sets e.Cancel, so the window stays open and scanning keeps running.
                if (saveWindowController.UserResponse == SaveSessionDataResponse.Cancel)
                {
                    e.Cancel = true;
                    return;
                }

                WFSManager.sharedManager().StopScan();

                // For any response other than Cancel or DontSaveSessionData, the session is saved
                // to the path chosen in the dialog after scanning stops.
                if (saveWindowController.UserResponse != SaveSessionDataResponse.DontSaveSessionData)
                {
                    string SavePath = saveWindowController.SelectedFilePath;
                    SaveSession SaveSessionInstance = new SaveSession(SavePath);
                    SaveSessionInstance.StartExportingSession();
                    MainWindowViewModel.Instance.ShowFlyout("Session Saved", 2, 3);
                }
            }
            else
            {
                WFSManager.sharedManager().StopScan();
            }
        }
        /// <summary>
        /// The three CSV exports share one default file name and one cancel check; they differ only
        /// in the CSVExportTypeOptions value: Displayed, All or Selected.
        /// </summary>
        private void ExportDisplayedResultsAsCSVMenuItemClicked(object sender, RoutedEventArgs e)
        {
            var FilePath = WFSUtils.GetFilePathCSVExport("wifiscanner-scan-export");
            if (string.IsNullOrEmpty(FilePath))
            {
                return;
            }

            MainWindowViewModel.Instance.ScanGridView.SaveAsCSVAtLocation(FilePath, CSVExportTypeOptions.Displayed);
        }

        private void ExportAllResultsAsCSVMenuItemClicked(object sender, RoutedEventArgs e)
        {
            var FilePath = WFSUtils.GetFilePathCSVExport("wifiscanner-scan-export");
            if (string.IsNullOrEmpty(FilePath))
            {
                return;
            }

            MainWindowViewModel.Instance.ScanGridView.SaveAsCSVAtLocation(FilePath, CSVExportTypeOptions.All);
        }

        private void ExportSelectedRowsAsCSVMenuItemClicked(object sender, RoutedEventArgs e)
        {
            var FilePath = WFSUtils.GetFilePathCSVExport("wifiscanner-scan-export");
            if (String.IsNullOrEmpty(FilePath))
            {
                return;
            }

            MainWindowViewModel.Instance.ScanGridView.SaveAsCSVAtLocation(FilePath, CSVExportTypeOptions.Selected);
        }

        private void PerformanceTabItem_Selected(object sender, RoutedEventArgs e)
        {
            // The local flag is false, so the check depends only on IsTrialExpired.
            var kick_user_out_do_not_allow_perf_tab = false;
            if (!kick_user_out_do_not_allow_perf_tab && LexLicenseManager.Instance.IsTrialExpired)
            {
                logger.Info("PerformanceTabItem selected but license or trial is expired....");
                // Marks the Selected event handled and then moves the selection back to the
                // scanner tab, so the performance tab cannot be used while the trial is expired.
                e.Handled = true;//this cancels it
                MetroDialogSettings mySettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "Activate",
                    NegativeButtonText = "Cancel",
                    ColorScheme = MetroDialogColorScheme.Theme
                };

                MessageDialogResult result = DialogManager.ShowModalMessageExternal(
                    System.Windows.Application.Current.MainWindow as MetroWindow,
                    "Alert!",
                    "Trial expired, activate to unlock full version.",
                    MessageDialogStyle.AffirmativeAndNegative, mySettings);

                // Choosing Activate opens the licence activation window. Either way, the user is
                // returned to the scanner tab.
                if (result == MessageDialogResult.Affirmative)
                    LicenseActivationWindowController.Instance.ShowLicenseActivationWindow();

                AppMainTabSet.SelectedIndex = 0;
                AppMainTabSet.SelectedItem = ScannerTabItem;
                PerformanceTabItem.IsSelected = false;
            }
        }

        private void VisitSupportWebsite_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Hands the support address to the shell, which opens it with the default handler.
            Process.Start("https://support.wifitool.example/hc");
        }

        private void CheckForUpdate_MouseUp(object sender, MouseButtonEventArgs e)
        {
            WFSUtils.CheckForUpdate(true);
        }

        /// <summary>
        /// Routes the bound command to the Save Session handler, which ignores its null arguments.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.SaveSessionMenuItem_MouseUp(null, null);
        }

        /// <summary>
        ///  This event will be invoked after an existing file loaded and completed pcap import or previous session scan data imported
        ///  This event is also called whenever user switches tabs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AppMainTabSet_Selected(object sender, RoutedEventArgs e)
        {
            // Handled stops the Selected event from bubbling further up the tree.
            e.Handled = true;
            logger.Debug("AppMainTabSet_Selected selection changed...");

            // Leaving the survey tab (index 2) hides its heatmap. For example, moving from tab 2
            // to tab 0 hides the heatmap, enables both menus and records 0.
            if (MainWindowViewModel.Instance.LastSelectedMainTabIndex == 2)
            {
                SurveyTab.HideHeatmapOnTabChange();
            }

            // While the survey tab is selected, the WiFiScanner and File menus are disabled; every
            // other tab enables them again.
            if (AppMainTabSet.SelectedIndex == 2)
            {
                WiFiScannerMenu.IsEnabled = false;
                FileMenu.IsEnabled = false;
                SurveyTab.ShowHeatmapOnTabSelection();
            }
            else
            {
                WiFiScannerMenu.IsEnabled = true;
                FileMenu.IsEnabled = true;
            }

            // Stores the current index, so the next call can tell which tab was left.
            MainWindowViewModel.Instance.LastSelectedMainTabIndex = AppMainTabSet.SelectedIndex;
        }

        /// <summary>
        /// This event is triggered whenever user changes interface on UI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InterfacesCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting the device the view model already holds does nothing.
            if (InterfacesCB.SelectedItem == viewModel.SelectedScanDevice)
            {
                return;
            }

            // Remembers the previous device so ResetScanDevice can restore it, then makes the new
            // one current.
            LastSelectedScanDevice = viewModel.SelectedScanDevice;
            viewModel.SelectedScanDevice = (ScanDevice)InterfacesCB.SelectedItem;
            logger.Debug("Selected Device Name is: " + viewModel.SelectedScanDevice?.UserFriendlyName);

            // The top view is told about the change 100 ms later, on the UI thread.
            Task.Delay(100).ContinueWith(t =>
            {
                Dispatcher.Invoke(() => {
                    ScanTabContainer.scanTabTopView.InterfacesSelectionChanged();
                });
            });
        }

        /// <summary>
        /// Resets the play button, and if a previous device was recorded, puts it back in the combo
        /// box and the view model.
        /// </summary>
        public void ResetScanDevice()
        {
            // reset the top view's play button UI
            Task.Delay(50).ContinueWith(t =>
            {
                Dispatcher.Invoke(() => {
                     ScanTabContainer.scanTabTopView.ResetPlayPauseButtonStateToStop();
                });
            });
            // With no recorded device, only the play button is reset.
            if (LastSelectedScanDevice == null)
                return;

            // The handler is detached while the selection is restored, so the restore is not
            // recorded as a new change and the top view is not notified again.
            InterfacesCB.SelectionChanged -= InterfacesCB_SelectionChanged;
            this.InterfacesCB.SelectedItem = LastSelectedScanDevice;
            this.viewModel.SelectedScanDevice = LastSelectedScanDevice;
            InterfacesCB.SelectionChanged += InterfacesCB_SelectionChanged;

            // Clearing the record means a second reset only resets the button.
            LastSelectedScanDevice = null;
        }
    }
}
