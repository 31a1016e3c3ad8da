/*
 * Hosts the scan tab: it turns top-bar commands into calls on the shared scan manager, and feeds
 * access-point lists from live scans, saved sessions and pcap imports into the right-side view,
 * the left tree filter and the result-count label. Every source of results ends in
 * ProcessDiscoveredAPs, which keeps the latest list in scanResults and updates all three views
 * inside one Dispatcher.Invoke. Before a new live scan, a restored session or a pcap import,
 * PerformCleanupBeforeNewSession clears the right view and the tree filter. Handlers for the top
 * view, the scan manager and the filter events are attached once, on the first Loaded event.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WiFiScanner;
using WiFiScanner.Classes;
using WiFiScanner.Classes.Database;
using WiFiScanner.ScanTab.TopView;
using WiFiScanner.pcap;
using WiFiScanner.UIComponents;
using MahApps.Metro.Controls.Dialogs;
using WiFiScanner.ScanTab.LeftView;

namespace WiFiScanner.ScanTab
{
    /// <summary>
    /// Interaction logic for ScanTabContainer.xaml
    /// </summary>
    public partial class ScanTabContainer : UserControl
    {
        /// <summary>
        /// Last list passed to ProcessDiscoveredAPs, replaced by reference rather than merged.
        /// StartScan checks its Count to decide whether there is session data worth offering to
        /// save.
        /// </summary>
        private LinkedList<WirelessAPInfo> scanResults = new LinkedList<WirelessAPInfo>();


        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ScanTabContainer));

        public ScanTabContainer()
        {
            InitializeComponent();
            logger.Debug("ScanTabContainer loaded...");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Publishes this control on the shared view model singleton.
            MainWindowViewModel.Instance.ScanTabContainer = this;
            // Unsubscribing makes the wiring below run once. Loaded fires again each time the
            // control re-enters the visual tree, and without this every command and scan event
            // would be handled more than once.
            this.Loaded -= UserControl_Loaded;

            scanTabTopView.onProcessCommand += DidReceiveCommandFromTopView;
            //force create instance of color code and oui managers if not created already
            ColorCodesManager ccm = ColorCodesManager.getColorCodeManager();
            OUIManager ouiManager = OUIManager.GetSharedOUIManager();

            // Both handlers may run off the UI thread, so they update the window through the
            // dispatcher.
            WFSManager.sharedManager().ScanDidStartedEvent += ScanDidStartedEvent;
            WFSManager.sharedManager().ScanDidFinishedEvent += ScanDidFinishedEvent;
            // 150 is the same width ShowTree_Filter uses, so the tree filter starts visible.
            filterViewColumn.Width = new GridLength(150);

            logger.Debug("ScanTabContainer UserControl_Loaded...");
            
            // One tree-filter change notifies two listeners in subscription order: first the top
            // view model, then the bottom graphs.
            leftFilterView.TreeFilterChangedEvent += WiFiScanner.ScanTab.TopView.ScanTopViewModel.Instance.LeftFilterView_TreeFilterChangedEvent;
            leftFilterView.TreeFilterChangedEvent += rightSideView.BottomGraphsContrainer.UpdateVisibilityOnTreeFilterChange;
        }

        /// <summary>
        /// Handles one top-bar command. commandData carries the inputs: StartScan reads
        /// SELECTED_DEVICE and SCAN_INTERVAL, ApplyFilter reads FILTER_DATA, and the other commands
        /// ignore it. An unknown command returns without doing anything.
        /// </summary>
        private void DidReceiveCommandFromTopView (ScanTopViewCommand commands, Dictionary<string, dynamic> commandData)
        {
            switch(commands)
            {
                //long running tasks should be called on background thread, otherwise this method will block UI thread, use Task.Run() to move task in background
                case ScanTopViewCommand.StartScan_Command:
                    int interval = 0;
                    // Wait before the scan starts: 1 s normally, raised to 2 s when a running
                    // session first had to be stopped.
                    int delayIntervalInSeconds = 1;
                    ScanDevice device = (ScanDevice)commandData["SELECTED_DEVICE"];

                    logger.Debug("Request received to start scan with device - " + device.UserFriendlyName);
                    // SCAN_INTERVAL is in seconds and is multiplied by 1000 for the scan manager,
                    // so 5 becomes 5000 ms.
                    interval = System.Convert.ToInt32(commandData["SCAN_INTERVAL"]);
                    logger.Debug("Request received to start scan with interval as - " + interval.ToString());

                    // The setting defaults to false, so the save prompt appears only when the user
                    // has turned it on.
                    var showSaveSessionAlert = System.Convert.ToBoolean(UserSettingsHelper.Instance.GetSettingsForKey(WFSConstant.ASK_FOR_SAVE_SESSION_DATA, null, false));

                   
                    
                    // The prompt appears only when earlier results exist. On a first session this
                    // block is skipped and the delay stays at 1 s.
                    if (scanResults.Count > 0 && showSaveSessionAlert)
                    {
                        SaveSessionWindow dlg = new SaveSessionWindow();
                        dlg.ShowDialog();

                        // Cancel resets the main window's device choice and returns before
                        // anything is stopped or cleared, so the current session keeps running.
                        if (dlg.UserResponse == SaveSessionDataResponse.Cancel)
                        {
                            ((MainWindow)System.Windows.Application.Current.MainWindow).ResetScanDevice();
                            logger.Debug("SaveSessionDataResponse is to cancel new session: so new session will not be started...");
                            return;
                        }

                        // Both the Save and the Don't-save answers stop the current session first.
                        // The delay becomes 2 s, so the new scan starts 2000 ms after cleanup
                        // instead of 1000.
                        this.Dispatcher.Invoke(() =>
                        {
                            delayIntervalInSeconds = 2;
                            scanTabTopView.StopSessionBeforeImport();
                        });


                        if (dlg.UserResponse == SaveSessionDataResponse.DontSaveSessionData)
                        {
                            logger.Debug("User choose to not save scanning data....");
                        }
                        else if (dlg.UserResponse == SaveSessionDataResponse.SaveSessionData)
                        {
                            // The export to the path chosen in the dialog runs before the cleanup
                            // below clears the views.
                            SaveSession ss = new SaveSession(dlg.SelectedFilePath);
                            ss.StartExportingSession();

                            MainWindowViewModel.Instance.ShowFlyout("Session Saved", 2, 3);
                        }
                    }

                    this.Dispatcher.Invoke(() =>
                    {
                        System.Windows.Application.Current.MainWindow.Title = "Showing data from " + device.UserFriendlyName;
                    });

                    // Cleanup runs on the calling thread and before the delayed start, so the
                    // first results of the new scan reach empty views.
                    PerformCleanupBeforeNewSession();                    
                    // The continuation runs on a thread-pool thread. It starts the scan, then
                    // blanks the cached localhost, device and network info, which belonged to the
                    // previous session.
                    Task.Delay(delayIntervalInSeconds * 1000).ContinueWith(t =>
                    {
                        WFSManager.sharedManager().startScanWithInterval(interval * 1000, device);
                        MainWindowViewModel.Instance.ShowFlyout("WiFi Scanning Started", 1, 2);
                        //Clean up local saved host and network data because its not associated with new session
                        DBUtils dBUtils = new DBUtils();
                        dBUtils.UpdateUserSettings(WFSConstant.LOCALHOST_INFO, "", true);
                        dBUtils.UpdateUserSettings(WFSConstant.DEVICE_INFO, "", true);
                        dBUtils.UpdateUserSettings(WFSConstant.NETWORK_INFO, "", true);
                        dBUtils.PerformCleanup();
                        logger.Debug("Cleaned up host, network and device information from local cache...");
                    });


                    break;
                // Stop and Pause both clear the top view's scanning status at once. Resume leaves
                // that status unchanged here.
                case ScanTopViewCommand.StopScan_Command:
                    logger.Debug("Request received to stop scan..");
                    WFSManager.sharedManager().StopScan();
                    scanTabTopView.SetScanningStatus(false);
                    break;
                case ScanTopViewCommand.PauseScan_Command:
                    logger.Debug("Request received to pause scan..");
                    WFSManager.sharedManager().PauseScan();
                    scanTabTopView.SetScanningStatus(false);
                    break;
                case ScanTopViewCommand.ResumeScan_Command:
                    logger.Debug("Request received to resume scan..");
                    WFSManager.sharedManager().ResumeScan();
                    break;
                case ScanTopViewCommand.ApplyFilter_Command:
                    // A null FILTER_DATA becomes an empty string. After filtering, the label shows
                    // shown against total networks, for example "Showing 12 of 40".
                    MainWindowViewModel.Instance.ScanGridView.Context.ApplyFreeFormTextFilter(commandData["FILTER_DATA"]?.ToString()??"");
                    System.Windows.Application.Current.Dispatcher.Invoke(() => {
                        scanTabTopView.SetResultsCountInfo("Showing " + rightSideView.GetShownNetworkCount().ToString() + " of " + rightSideView.GetTotalNetworksCount().ToString());
                    });
                    break;
                // The tree filter is shown or hidden only by resizing its grid column to 150 or 0.
                case ScanTopViewCommand.ShowTree_Filter:
                    filterViewColumn.Width = new GridLength(150);
                    break;
                case ScanTopViewCommand.HideTree_Filter:
                    filterViewColumn.Width = new GridLength(0);
                    break;
                // Accepted, but this control takes no action for it.
                case ScanTopViewCommand.DisableFilter_Command:
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Clears the right-side view and the tree-filter view model.
        /// </summary>
        private void PerformCleanupBeforeNewSession()
        {
            this.rightSideView.PerformCleanup();
            (this.leftFilterView.DataContext as TreeFilterViewModel).PerformCleanup();
        }

        /// <summary>
        /// Replaces the shown data with a loaded session. It stops any running session, clears the
        /// views, then passes aps to ScanDidFinishedEvent as if a scan had just finished, and
        /// appends speeds to the speed-test results. With an empty aps list the views stay cleared,
        /// because ScanDidFinishedEvent skips processing when there are zero entries. speeds may be
        /// null. aps is dereferenced in the first line, so it must not be null.
        /// </summary>
        public void RestoreSession(List<WirelessAPInfo> aps, List<SpeedTestResultData> speeds)
        {
            logger.Debug("Stopping current scan session..." + aps.Count.ToString());
            this.scanTabTopView.StopSessionBeforeImport();
            PerformCleanupBeforeNewSession();
            ScanDidFinishedEvent(new LinkedList<WirelessAPInfo>(aps));
            if (speeds != null)
                foreach (SpeedTestResultData s in speeds)
                    MainWindowViewModel.Instance.SpeedTestViewModel.SpeedTestResults.Add(s);
        }

        /// <summary>
        /// This function can be called on background thread
        /// </summary>
        /// <param name="aps"></param>
        public void DidLoadedAPsFromPCAP(LinkedList<WirelessAPInfo> aps)
        {
            // Only the first batch of an import renames the window. The flag is cleared on the UI
            // thread, so later batches skip this block.
            if (pcapImporter != null && pcapImporter.IsReportingFirstTime)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => {
                    System.Windows.Application.Current.MainWindow.Title = "Showing data from " + pcapImporter.FileName;
                    pcapImporter.IsReportingFirstTime = false;
                });
            }
            ProcessDiscoveredAPs(aps);
        }

        /// <summary>
        /// Set by StartPcapImportFromFile and read by the import callbacks. It stays null until the
        /// first pcap import.
        /// </summary>
        private WiFiScanner.pcap.PcapImporter pcapImporter;
        /// <summary>
        /// Shared sink for results from scans, sessions and pcap imports. The right view returns a
        /// dictionary of lists, which goes to the left tree filter; the count label is refreshed in
        /// between. Dispatcher.Invoke is synchronous, so a background caller waits until all three
        /// views are updated.
        /// </summary>
        private void ProcessDiscoveredAPs(LinkedList<WirelessAPInfo> aps)
        {
            scanResults = aps;
            System.Windows.Application.Current.Dispatcher.Invoke(() => {
                Dictionary<string, List<WirelessAPInfo>> internalCounterDict = rightSideView.updateOnScanningDone(aps);
                scanTabTopView.SetResultsCountInfo("Showing " + rightSideView.GetShownNetworkCount().ToString() + " of " + rightSideView.GetTotalNetworksCount().ToString());
                leftFilterView.UpdateOnScanResults(internalCounterDict);
            });
                
        }

        /// <summary>
        /// This function can be called on background thread and it uses dispatcher.invoke() hence do not call this function synchronously from UI thread
        /// </summary>
        /// <param name="aps"></param>
        private void ScanDidFinishedEvent(LinkedList<WirelessAPInfo> aps)
        {
            // An empty list leaves the previous results on screen and only clears the scanning
            // status. The pcap completion handler depends on this when it passes an empty list.
            if (aps.Count > 0)
            {
                ProcessDiscoveredAPs(aps);
            }

            scanTabTopView.SetScanningStatus(false);
        }

        /// <summary>
        /// Titles the window with the manager's current device and marks the top view as scanning.
        /// </summary>
        private void ScanDidStartedEvent()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                System.Windows.Application.Current.MainWindow.Title = "Showing data from " + WFSManager.sharedManager().GetCurrentScanDevice().UserFriendlyName;
            });
            scanTabTopView.SetScanningStatus(true);
        }

        /// <summary>
        /// This function should us dispatcher.invoke to work on UI thread or launch the blocking task on new task using Task.Run() and return quickly as this will be called on UI thread
        /// </summary>
        /// <param name="SelectedFilePath"></param>
        public void StartPcapImportFromFile(string SelectedFilePath)
        {
            // A null or empty path does nothing.
            if (!string.IsNullOrEmpty(SelectedFilePath))
            {
                UserSettingsHelper.Instance.ResetNetworkAgeOutToNever();
                pcapImporter = new PcapImporter(SelectedFilePath);
                // The handler is attached before StartPcapImport runs, so the completion event
                // cannot fire before it is subscribed.
                pcapImporter.FinishedLoadingNetworksFromPCAPEvent += PcapImporter_FinishedLoadingNetworksFromPCAPEvent;

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // RestoreSession with an empty list clears the views and clears the scanning
                    // status. It is set back to true afterwards, so the top view shows the import
                    // as in progress.
                    RestoreSession(new List<WirelessAPInfo>(), null);
                    scanTabTopView.SetScanningStatus(true);
                });

                // The import starts 100 ms later on a thread-pool thread, so this method returns
                // quickly to the UI thread.
                Task.Delay(100).ContinueWith(t =>
                {
                    pcapImporter.StartPcapImport();
                });
                
            }
        }

        /// <summary>
        /// Runs its work on the UI thread. If zero networks were loaded, it shows an error and
        /// returns. Otherwise the call with an empty list only clears the scanning status and keeps
        /// the networks already shown, and then the importer is cleaned up.
        /// </summary>
        private void PcapImporter_FinishedLoadingNetworksFromPCAPEvent(int loadedNetworks)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() => {
                (scanTabTopView.DataContext as ScanTopViewModel).IsScanning = Visibility.Hidden;
                if(loadedNetworks == 0)
                {
                    DialogManager.ShowModalMessageExternal((MahApps.Metro.Controls.MetroWindow)System.Windows.Application.Current.MainWindow, "Error", "No networks found in pcap file, make sure file is not corrupt or contact support with this saved session file to debug the issue.");
                    return;
                }
                ScanDidFinishedEvent(new LinkedList<WirelessAPInfo>());
                MainWindowViewModel.Instance.ShowFlyout("Pcap Opened Successfully and loaded " + loadedNetworks.ToString() + " networks.", 2, 3);
                pcapImporter.CleanUp();
            });
        }

        /// <summary>
        /// This function should us dispatcher.invoke to work on UI thread or launch the blocking task on new task using Task.Run() or return quickly as this will be called on UI thread
        /// </summary>
        /// <param name="OpenSessionFilePath"></param>
        public void ImportSessionFromFile(string OpenSessionFilePath)
        {
            // A null or empty path is logged and the import is dropped.
            if (string.IsNullOrEmpty(OpenSessionFilePath))
            {
                logger.Error("Import session aborted as input file path is invalid: " + OpenSessionFilePath);
                return;
            }
            UserSettingsHelper.Instance.ResetNetworkAgeOutToNever();
            ImportSession ims = new ImportSession(OpenSessionFilePath);
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                System.Windows.Application.Current.MainWindow.Title = "Showing data from " + System.IO.Path.GetFileName(OpenSessionFilePath);
            });
            // StartImportSession runs on the calling thread, so the views are updated only after
            // it returns. A null LoadedAPs is treated as a failed import.
            ims.StartImportSession();
            System.Windows.Application.Current.Dispatcher.Invoke(() => {
                if (ims.LoadedAPs == null)
                {
                    DialogManager.ShowModalMessageExternal((MahApps.Metro.Controls.MetroWindow)System.Windows.Application.Current.MainWindow, "Error", "Unable to open session, make sure file is not corrupt or contact support with this saved session file to debug the issue.");
                    return;
                }
                RestoreSession(ims.LoadedAPs,ims.LoadedSpeedTestResults);
                MainWindowViewModel.Instance.ShowFlyout("Session Opened Successfully", 2, 3);
            });
        }
    }
}
