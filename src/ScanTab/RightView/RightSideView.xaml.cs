/*
 * The scan tab's right side: the results grid above, the graphs and details below. Each scan goes
 * to the grid first, whose changes (ADDED/REMOVED/UPDATED/CONNECTED) then go to the bottom view.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using WiFiScanner.ScanTab.ScanGridView;

namespace WiFiScanner.ScanTab.RightView
{
    /// <summary>
    /// Interaction logic for RightSideView.xaml
    /// </summary>
    public partial class RightSideView : UserControl
    {
        public RightSideView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows a scan's networks; returns what changed since the previous scan. Call on the UI
        /// thread.
        /// </summary>
        public Dictionary<string, List<WirelessAPInfo>> updateOnScanningDone(LinkedList<WirelessAPInfo> aps)
        {
            Dictionary<string, List<WirelessAPInfo>> changes = ScanGrid.setScanResults(aps);
            BottomGraphsContrainer.UpdateOnScanningDone(changes);
            return changes;
        }

        /// <summary>
        /// Number of networks the grid shows.
        /// </summary>
        public int GetShownNetworkCount()
        {
            return ScanResultsViewModel.Instance.ShownCount;
        }

        /// <summary>
        /// Number of networks of the latest scan.
        /// </summary>
        public int GetTotalNetworksCount()
        {
            return ScanResultsViewModel.Instance.TotalCount;
        }

        /// <summary>
        /// Empties the grid and the bottom views before a new session.
        /// </summary>
        public void PerformCleanup()
        {
            ScanResultsViewModel.Instance.PerformCleanup();
            BottomGraphsContrainer.PerformCleanupOnSessionStart();
            MainWindowViewModel.Instance.SelectedNetwork = null;
        }
    }
}
