/*
 * Keeps the bottom panel of the scan tab (per-band channel graphs, an RSSI graph, a signal-rank
 * chart and an information-element view) in step with scan results, network selection and tree
 * filters. UpdateOnScanningDone stores each result dictionary in LastResultsCache, removes
 * networks listed under "REMOVED", pushes the cache to the views and publishes the first
 * "CONNECTED" entry. Switching bottom tabs re-sends the cached results to the newly shown view,
 * and PerformCleanupOnSessionStart resets the views and the cache. Selecting a network or
 * filtering by channel band picks the 2.4/5 GHz or 6 GHz spectrum subtab, and a band filter also
 * resizes the grid columns.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using log4net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;
using WiFiScanner.License;
using WiFiScanner.ScanTab.ScanGridView;
using WiFiScanner.ScanTab.InformationElement;
using WiFiScanner.ScanTab.LeftView;
using WiFiScanner.ScanTab.Graphs;

namespace WiFiScanner.ScanTab.BottomView
{
    /// <summary>
    /// Interaction logic for ScanTabBottomViewContrainer.xaml
    /// </summary>
    public partial class ScanTabBottomViewContrainer : UserControl
    {

        private static readonly ILog logger = LogManager.GetLogger(typeof(ScanTabBottomViewContrainer));


        /// <summary>
        /// Set whenever a ChannelBand filter arrives, including 6 GHz; a later null filter uses it
        /// to restore the column widths once and clears it.
        /// </summary>
        bool wasResized = false;

        private int tabSelectedIdx ;

        /// <summary>
        /// Result dictionary from the last UpdateOnScanningDone, keyed by category such as
        /// "REMOVED" and "CONNECTED". It is null before the first scan and after
        /// PerformCleanupOnSessionStart, and then a tab switch updates nothing.
        /// </summary>
        private Dictionary<string, List<WirelessAPInfo>> LastResultsCache = null;

        public ScanTabBottomViewContrainer()
        {
            InitializeComponent();
            tabSelectedIdx = BottomTabsContainer.SelectedIndex;
            MainWindowViewModel.Instance.SelectedNetworkChangedEvent += Instance_SelectedNetworkChangedEvent1;
        }

        private void Instance_SelectedNetworkChangedEvent1(WirelessAPInfo network)
        {
            if (network == null)
                return;
            // The continuation runs at least 3 ms later and may run off the UI thread, so the
            // subtab change goes through the dispatcher.
            Task.Delay(3).ContinueWith(t => {
                App.Current.Dispatcher.Invoke(() =>
                {
                    // A band above 5.0 counts as 6 GHz: 6.0 selects subtab 1, while 2.4 or 5.0
                    // select subtab 0.
                    if (network.ChannelBand > 5.0)
                    {
                        SpectrumChildTabControl.SelectedIndex = 1;
                        SixGHz.IsSelected = true;
                    }
                    else
                    {
                        SpectrumChildTabControl.SelectedIndex = 0;
                        TwentyFourAnd5GHz.IsSelected = true;
                    }
                });
            });
        }

        private void BottomTabContainer_Loaded(object sender, RoutedEventArgs e)
        {
            // SelectionChanged is hooked about one second after Loaded, so selection changes
            // raised before then do not call UpdateSelectedTabOnly.
            Task.Delay(1000).ContinueWith(t => {
                App.Current.Dispatcher.Invoke(() =>
                {
                    BottomTabsContainer.SelectionChanged += BottomTabsContainer_SelectionChanged;
                });
            });
        }


        /// <summary>
        /// A non-null criteria with any FilterName other than "ChannelBand" changes nothing.
        /// </summary>
        public void UpdateVisibilityOnTreeFilterChange(TreeFilterCriteria criteria)
        {
            if (criteria == null & wasResized)
            {
                wasResized = false;
                // Both star values are equal, so columns 0 and 2 split the space 1:1; only their
                // ratio matters.
                WrapperGrid.ColumnDefinitions[2].Width = new GridLength(WrapperGrid.ActualWidth / 2.0, GridUnitType.Star);
                WrapperGrid.ColumnDefinitions[0].Width = new GridLength(WrapperGrid.ActualWidth / 2.0, GridUnitType.Star);
                WrapperGrid.ColumnDefinitions[1].Width = GridLength.Auto;
                return;
            }

            if (criteria == null)
                return;

            if (criteria.FilterName.Equals("ChannelBand"))
            {
                wasResized = true;
                string val = criteria.FilterValue.Replace("ghz","");
                double val2 = Convert.ToDouble(val, System.Globalization.CultureInfo.InvariantCulture);
                int resizeIdx = 0;
                if (val2 > 5.0)
                {
                    SpectrumChildTabControl.SelectedIndex = 1;
                    SixGHz.IsSelected = true;
                    return;
                }
                else if (val2 > 3.0)
                {
                    // "5ghz" parses to 5.0, which is not above 5.0 and lands here, so a 5 GHz
                    // filter widens column 2. "2.4ghz" falls through to index 0.
                    resizeIdx = 2;
                }
                else
                {
                    resizeIdx = 0;
                }

                SpectrumChildTabControl.SelectedIndex = 0;
                TwentyFourAnd5GHz.IsSelected = true;
                if (resizeIdx == 0)
                {
                    // A zero star width collapses the other band's column until a null filter
                    // restores both.
                    WrapperGrid.ColumnDefinitions[0].Width = new GridLength(WrapperGrid.ActualWidth, GridUnitType.Star);
                    WrapperGrid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Star);
                }
                else
                {
                    WrapperGrid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Star);
                    WrapperGrid.ColumnDefinitions[2].Width = new GridLength(WrapperGrid.ActualWidth, GridUnitType.Star);
                }
            }
           
        }

        /// <summary>
        /// Clears every view and drops the cache, so a tab switch before the next scan sends
        /// nothing.
        /// </summary>
        public void PerformCleanupOnSessionStart()
        {
            rssiGraph.PerformCleanup();
            TwoPointFourMHzChannelGraph.PerformCleanup();
            FiveMHzChannelGraphContainer.PerformCleanup();
            SixGHzChannelGraph.PerformCleanup();
            ((SignalRankViewModel)SignalRankChart.DataContext).PerformCleanup();
            ((IEViewModel)IEDetails.DataContext).PerformCleanup();
            LastResultsCache = null;
        }

        public void UpdateOnScanningDone(Dictionary<string, List<WirelessAPInfo>> results)
        {
            bool isTrialSessionAllowed = false;

            LastResultsCache = results;

            // Once the trial has expired, the results are still cached, but the bottom tabs are
            // disabled and no view is updated.
            if (LexLicenseManager.Instance.IsTrialExpired && ! isTrialSessionAllowed)
            {
                BottomTabsContainer.IsEnabled = false;
                return;
            }
            BottomTabsContainer.IsEnabled = true;

            List<WirelessAPInfo> removed;

            // Each removed network leaves the shared results. If it is the selected network, the
            // selection and suggestions are cleared as well.
            if (results.ContainsKey("REMOVED") && results["REMOVED"].Count > 0)
            {
                removed = results["REMOVED"];

                foreach (var review in removed)
                {
                    ScanResultsViewModel.Instance.RemoveResult(review);

                    if (MainWindowViewModel.Instance.SelectedNetwork != null &&
                        review.BSSID.Equals(MainWindowViewModel.Instance.SelectedNetwork.BSSID))
                    {
                        MainWindowViewModel.Instance.SelectedNetwork = null;
                        ScanResultsViewModel.Instance.ClearSuggestions();
                    }
                }
            }
            
            // Every view takes every scan's changes, whichever tab shows, so networks first seen
            // behind another tab are drawn too.
            UpdateTabsWithDelays();
            ((SignalRankViewModel)SignalRankChart.DataContext).updateOnScanningDone(LastResultsCache);
            ((IEViewModel)IEDetails.DataContext).UpdateOnScanningDone(LastResultsCache);

            rssiGraph.updateOnScanningDone(LastResultsCache);

            // Only the first CONNECTED entry is published. A missing key or an empty list leaves
            // ConnectedNetwork as it was.
            List<WirelessAPInfo> connected = new List<WirelessAPInfo>();
            if (results.ContainsKey("CONNECTED"))
            {
                connected = results["CONNECTED"];
            }
            if (connected.Count > 0)
            {
                var connectedNetwork = connected[0];

                MainWindowViewModel.Instance.ConnectedNetwork = connectedNetwork;
            }
        }

        /// <summary>
        /// Re-sends the cached results only to the view behind the selected tab. Index 2 updates
        /// the signal-rank chart and 3 the information-element view, 1 and 4 update nothing, and
        /// any other index, 0 included, updates the three channel graphs.
        /// </summary>
        private void UpdateSelectedTabOnly()
        {
            if (LastResultsCache == null)
                return;

            switch (BottomTabsContainer.SelectedIndex)
            {
                case 2:
                    ((SignalRankViewModel)SignalRankChart.DataContext).updateOnScanningDone(LastResultsCache);
                    break;

                case 3:
                    ((IEViewModel)IEDetails.DataContext).UpdateOnScanningDone(LastResultsCache);
                    break;
                case 1:
                case 4:
                    break;
                default:
                    UpdateTabsWithDelays();
                    break;
            }
        }

        /// <summary>
        /// Staggers the 2.4, 5 and 6 GHz graph updates at 5, 10 and 15 ms, each as its own
        /// dispatcher call. Each reads LastResultsCache when it runs, not when it is scheduled, so
        /// a cleanup in between leaves it null.
        /// </summary>
        private void UpdateTabsWithDelays()
        {
            Task.Delay(5).ContinueWith(t => {
                this.Dispatcher.Invoke(() =>
                {
                    TwoPointFourMHzChannelGraph.updateOnScanningDone(LastResultsCache);

                });
            });
            Task.Delay(10).ContinueWith(t => {
                this.Dispatcher.Invoke(() =>
                {
                    FiveMHzChannelGraphContainer.updateOnScanningDone(LastResultsCache);
                });
            });
            Task.Delay(15).ContinueWith(t => {
                this.Dispatcher.Invoke(() =>
                {
                    SixGHzChannelGraph.updateOnScanningDone(LastResultsCache);
                });
            });
        }

        private void BottomTabsContainer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marking the event handled keeps this tab control's SelectionChanged from bubbling on
            // to enclosing elements.
            e.Handled = true;
            logger.Debug("BottomTabsContainer_SelectionChanged...");

            UpdateSelectedTabOnly();// performs temporily  recalculation
        }

    }
}
