/*
 * The scan tab's top bar: start, pause, resume and stop scanning, the scan interval, the
 * free-text filter (applied shortly after typing stops), saving that filter and showing or hiding
 * the filter tree. It tells ScanTabContainer what to do through onProcessCommand.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WiFiScanner.Classes;

namespace WiFiScanner.ScanTab.TopView
{
    /// <summary>
    /// Interaction logic for ScanTopView.xaml
    /// </summary>
    public partial class ScanTopView : UserControl
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ScanTopView));

        /// <summary>
        /// Signature of the commands sent to the scan tab.
        /// </summary>
        public delegate void ProcessCommand(ScanTopViewCommand command, Dictionary<string, dynamic> commandData);

        /// <summary>
        /// Raised for every user action. Start carries SELECTED_DEVICE (ScanDevice) and
        /// SCAN_INTERVAL (seconds); ApplyFilter carries FILTER_DATA (the filter text).
        /// </summary>
        public event ProcessCommand onProcessCommand = delegate { };

        private enum ScanState
        {
            Stopped,
            Scanning,
            Paused
        }

        private ScanState state = ScanState.Stopped;
        private bool isTreeShown = true;
        private SaveFilterWindow saveFilterWindow;
        private readonly DispatcherTimer filterDelayTimer;
        private readonly ScanTopViewModel viewModel = ScanTopViewModel.Instance;

        public ScanTopView()
        {
            InitializeComponent();
            DataContext = viewModel;

            // The filter is applied 300 ms after the last change, so typing stays smooth.
            filterDelayTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            filterDelayTimer.Tick += FilterDelayTimer_Tick;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FilterText")
            {
                filterDelayTimer.Stop();
                filterDelayTimer.Start();
            }
        }

        private void FilterDelayTimer_Tick(object sender, EventArgs e)
        {
            filterDelayTimer.Stop();
            onProcessCommand(ScanTopViewCommand.ApplyFilter_Command, new Dictionary<string, dynamic>
            {
                { "FILTER_DATA", viewModel.FilterText }
            });
        }

        /// <summary>
        /// Starts a new scan session with the interface chosen in the main window and the scan
        /// interval chosen in Preferences > General. Without an interface it only tells the user.
        /// </summary>
        public void StartScanning()
        {
            ScanDevice device = MainWindowViewModel.Instance.SelectedScanDevice;
            if (device == null)
            {
                logger.Debug("No scan device selected, scanning not started.");
                ResetPlayPauseButtonStateToStop();
                MainWindowViewModel.Instance.ShowFlyout("No WiFi interface found to scan with.", FlyoutMessageType.Error, 5);
                return;
            }

            onProcessCommand(ScanTopViewCommand.StartScan_Command, new Dictionary<string, dynamic>
            {
                { "SELECTED_DEVICE", device },
                { "SCAN_INTERVAL", Preferences.GeneralPerfsViewModel.Instance.ScanIntervalInSeconds }
            });
            // Set after the command: its save prompt stops the old session (state Stopped) first.
            SetState(ScanState.Scanning);
        }

        /// <summary>
        /// The main window's interface changed: a new session starts with it.
        /// </summary>
        public void InterfacesSelectionChanged()
        {
            StartScanning();
        }

        /// <summary>
        /// Shows the buttons as stopped, without sending a command.
        /// </summary>
        public void ResetPlayPauseButtonStateToStop()
        {
            SetState(ScanState.Stopped);
        }

        /// <summary>
        /// Stops the running session (before an import, or after a scan error).
        /// </summary>
        public void StopSessionBeforeImport()
        {
            SetState(ScanState.Stopped);
            onProcessCommand(ScanTopViewCommand.StopScan_Command, new Dictionary<string, dynamic>());
        }

        /// <summary>
        /// Shows or hides the busy indicator; callable from any thread.
        /// </summary>
        public void SetScanningStatus(bool isScanning)
        {
            Dispatcher.Invoke(() =>
            {
                viewModel.IsScanning = isScanning ? Visibility.Visible : Visibility.Hidden;
            });
        }

        /// <summary>
        /// Shows the "Showing X of Y" text.
        /// </summary>
        public void SetResultsCountInfo(string info)
        {
            viewModel.ResultsCountInfo = info;
        }

        private void buttonPlayPauseScan_Click(object sender, RoutedEventArgs e)
        {
            switch (state)
            {
                case ScanState.Stopped:
                    StartScanning();
                    break;
                case ScanState.Scanning:
                    SetState(ScanState.Paused);
                    onProcessCommand(ScanTopViewCommand.PauseScan_Command, new Dictionary<string, dynamic>());
                    break;
                case ScanState.Paused:
                    SetState(ScanState.Scanning);
                    onProcessCommand(ScanTopViewCommand.ResumeScan_Command, new Dictionary<string, dynamic>());
                    break;
            }
        }

        /// <summary>
        /// Stops scanning; the survey tab calls it (with null arguments) before it scans itself.
        /// </summary>
        public void buttonStopScan_Click(object sender, RoutedEventArgs e)
        {
            StopSessionBeforeImport();
        }

        private void buttonShowHideTree_Click(object sender, RoutedEventArgs e)
        {
            isTreeShown = !isTreeShown;
            buttonShowHideTree.Content = isTreeShown ? "Hide Tree" : "Show Tree";
            onProcessCommand(isTreeShown ? ScanTopViewCommand.ShowTree_Filter : ScanTopViewCommand.HideTree_Filter, new Dictionary<string, dynamic>());
        }

        private void buttonSaveFilter_Click(object sender, RoutedEventArgs e)
        {
            string filterText = viewModel.FilterText;
            if (string.IsNullOrWhiteSpace(filterText))
            {
                MainWindowViewModel.Instance.ShowFlyout("Type a filter first, then save it.", FlyoutMessageType.Warning, 3);
                return;
            }
            if (saveFilterWindow != null)
            {
                saveFilterWindow.Activate();
                return;
            }
            saveFilterWindow = new SaveFilterWindow(filterText);
            saveFilterWindow.Owner = Application.Current.MainWindow;
            saveFilterWindow.Closed += (s, args) => saveFilterWindow = null;
            saveFilterWindow.Show();
        }

        private void SetState(ScanState newState)
        {
            state = newState;
            buttonPlayPauseScan.Content = newState == ScanState.Stopped ? "Start" : (newState == ScanState.Scanning ? "Pause" : "Resume");
            buttonStopScan.IsEnabled = newState != ScanState.Stopped;
        }
    }
}
