/*
 * The scan grid's data: every network seen and not yet aged out, the ones the free-text filter
 * lets through (the grid's rows), and the suggestions (alerts) for the selected network.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using WiFiScanner.Classes.Database.entity;
using WiFiScanner.Classes.models;

namespace WiFiScanner.ScanTab.ScanGridView
{
    /// <summary>
    /// Shared view model of the scan grid and the suggestions view.
    /// </summary>
    public class ScanResultsViewModel : INotifyPropertyChanged
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ScanResultsViewModel));

        private static ScanResultsViewModel instance;

        /// <summary>
        /// Raised when a bound property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Minutes of the Preferences' network age-out choices, by index; index 9 is "Never".
        /// </summary>
        private static readonly int[] AgeOutMinutes = { 5, 10, 15, 30, 60, 120, 360, 720, 1440 };

        /// <summary>
        /// Every network seen and not aged out: those of the latest report in its order, then the
        /// others.
        /// </summary>
        private List<WirelessAPInfo> allResults = new List<WirelessAPInfo>();

        /// <summary>
        /// The current free-text filter; "" shows every network.
        /// </summary>
        private string freeFormText = "";

        /// <summary>
        /// Every suggestion found for the selected network, before the category/priority choice.
        /// </summary>
        private List<WFSAlert> allAlerts = new List<WFSAlert>();
        private string selectedCategory = "All";
        private string selectedPriority = "All";
        private bool listensToSuggestionsParsing;

        /// <summary>
        /// The shared instance.
        /// </summary>
        public static ScanResultsViewModel Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ScanResultsViewModel();
                }
                return instance;
            }
        }

        /// <summary>
        /// The networks the grid shows: the latest scan's networks that match the free-text filter.
        /// </summary>
        public ObservableCollection<WirelessAPInfo> ScanResults { get; } = new ObservableCollection<WirelessAPInfo>();

        /// <summary>
        /// A copy of every network seen and not aged out, whatever the filter shows.
        /// </summary>
        public List<WirelessAPInfo> AllResultsForExport
        {
            get { return new List<WirelessAPInfo>(allResults); }
        }

        /// <summary>
        /// The suggestions shown for the selected network.
        /// </summary>
        public ObservableCollection<WFSAlert> DetectedAlertsAP { get; } = new ObservableCollection<WFSAlert>();

        /// <summary>
        /// Suggestion categories to choose from ("All" first).
        /// </summary>
        public ObservableCollection<string> Categories { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Suggestion priorities to choose from ("All" first).
        /// </summary>
        public ObservableCollection<Priority> Priorities { get; } = new ObservableCollection<Priority>();

        /// <summary>
        /// Merges a report's networks by BSSID and returns what changed, by BSSID: "ADDED" (new),
        /// "REMOVED" (not seen, by TimeInMillis, for longer than the chosen network age-out;
        /// never with "Never"), "UPDATED" (seen again; the new objects) and "CONNECTED" (the
        /// connected ones of the report). All four keys are always present. A network with no
        /// vendor gets it from the OUI list.
        /// </summary>
        public Dictionary<string, List<WirelessAPInfo>> UpdateScanResults(List<WirelessAPInfo> newResults)
        {
            List<WirelessAPInfo> added = new List<WirelessAPInfo>();
            List<WirelessAPInfo> removed = new List<WirelessAPInfo>();
            List<WirelessAPInfo> updated = new List<WirelessAPInfo>();
            List<WirelessAPInfo> connected = new List<WirelessAPInfo>();

            Dictionary<string, WirelessAPInfo> previous = new Dictionary<string, WirelessAPInfo>();
            foreach (WirelessAPInfo ap in allResults)
            {
                previous[ap.BSSID ?? ""] = ap;
            }

            List<WirelessAPInfo> current = new List<WirelessAPInfo>();
            HashSet<string> seen = new HashSet<string>();
            foreach (WirelessAPInfo ap in newResults ?? new List<WirelessAPInfo>())
            {
                if (ap == null || !seen.Add(ap.BSSID ?? ""))
                {
                    continue;
                }
                current.Add(ap);
                if (string.IsNullOrEmpty(ap.VendorOUI))
                {
                    ap.VendorOUI = OUIManager.GetSharedOUIManager().GetVendorName(ap.BSSID);
                }
                WirelessAPInfo old;
                if (previous.TryGetValue(ap.BSSID ?? "", out old))
                {
                    // The user's check on a row outlives the scan that replaces it.
                    ap.IsChecked = old.IsChecked;
                    updated.Add(ap);
                    ReplaceShown(old, ap);
                }
                else
                {
                    added.Add(ap);
                    if (FreeFormTextFilter.Matches(ap, freeFormText))
                    {
                        ScanResults.Add(ap);
                    }
                }
                if (ap.IsConnected)
                {
                    connected.Add(ap);
                }
            }

            int ageOutIndex = Properties.Settings.Default.NetworkAgeoutIntervalSelectedIndex;
            long now = WFSUtils.CurrentTimeMillis();
            foreach (WirelessAPInfo old in allResults)
            {
                if (seen.Contains(old.BSSID ?? ""))
                {
                    continue;
                }
                if (ageOutIndex >= 0 && ageOutIndex < AgeOutMinutes.Length && now - old.TimeInMillis > AgeOutMinutes[ageOutIndex] * 60000L)
                {
                    removed.Add(old);
                    ScanResults.Remove(old);
                }
                else
                {
                    current.Add(old);
                }
            }
            allResults = current;

            return new Dictionary<string, List<WirelessAPInfo>>
            {
                { "ADDED", added },
                { "REMOVED", removed },
                { "UPDATED", updated },
                { "CONNECTED", connected }
            };
        }

        /// <summary>
        /// Puts the new object of a network where the old one was shown, or shows or hides it as
        /// the filter says.
        /// </summary>
        private void ReplaceShown(WirelessAPInfo old, WirelessAPInfo ap)
        {
            int index = ScanResults.IndexOf(old);
            bool show = FreeFormTextFilter.Matches(ap, freeFormText);
            if (index >= 0 && show)
            {
                ScanResults[index] = ap;
            }
            else if (index >= 0)
            {
                ScanResults.RemoveAt(index);
            }
            else if (show)
            {
                ScanResults.Add(ap);
            }
        }

        /// <summary>
        /// Shows only the networks matching the text (see FreeFormTextFilter); "" shows all.
        /// </summary>
        public void ApplyFreeFormTextFilter(string filterText)
        {
            freeFormText = filterText ?? "";
            logger.Debug("Applying free form text filter: " + freeFormText);
            ScanResults.Clear();
            foreach (WirelessAPInfo ap in allResults)
            {
                if (FreeFormTextFilter.Matches(ap, freeFormText))
                {
                    ScanResults.Add(ap);
                }
            }
        }

        /// <summary>
        /// Number of networks the grid shows.
        /// </summary>
        public int ShownCount
        {
            get { return ScanResults.Count; }
        }

        /// <summary>
        /// Number of networks seen and not aged out.
        /// </summary>
        public int TotalCount
        {
            get { return allResults.Count; }
        }

        /// <summary>
        /// Drops a network (by BSSID) from the results.
        /// </summary>
        public void RemoveResult(WirelessAPInfo ap)
        {
            if (ap == null)
            {
                return;
            }
            allResults.RemoveAll(item => string.Equals(item.BSSID, ap.BSSID));
            foreach (WirelessAPInfo shown in ScanResults.Where(item => string.Equals(item.BSSID, ap.BSSID)).ToList())
            {
                ScanResults.Remove(shown);
            }
        }

        /// <summary>
        /// Empties the results and suggestions before a new session.
        /// </summary>
        public void PerformCleanup()
        {
            allResults.Clear();
            ScanResults.Clear();
            ClearSuggestions();
        }

        /// <summary>
        /// Finds the suggestions for the newly selected network in the background and shows those
        /// of the chosen category and priority.
        /// </summary>
        public void SelectedNetworkChanged(WirelessAPInfo network)
        {
            if (network == null)
            {
                ClearSuggestions();
                return;
            }
            var dispatcher = System.Windows.Application.Current.Dispatcher;
            // Queued behind the caller, which sets MainWindowViewModel.SelectedNetwork right after
            // this call: the alert rules read that selection.
            dispatcher.BeginInvoke(new Action(() =>
            {
                Task.Run(() =>
                {
                    try
                    {
                        AlertsInfoDBHelper helper = AlertsInfoDBHelper.Instance;
                        List<WFSAlert> alerts = helper.ExecuteFilter();
                        dispatcher.Invoke(() =>
                        {
                            if (!listensToSuggestionsParsing)
                            {
                                listensToSuggestionsParsing = true;
                                helper.DidFinishSuggestionFileParsingEvent += () => dispatcher.Invoke(() => RefreshCategoriesAndPriorities(helper));
                            }
                            if (Categories.Count == 0 || Priorities.Count == 0)
                            {
                                RefreshCategoriesAndPriorities(helper);
                            }
                            allAlerts = alerts ?? new List<WFSAlert>();
                            FilterSuggestionsFor(selectedCategory, selectedPriority);
                        });
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                });
            }));
        }

        private void RefreshCategoriesAndPriorities(AlertsInfoDBHelper helper)
        {
            Categories.Clear();
            foreach (string category in helper.getAllCategories())
            {
                Categories.Add(category);
            }
            Priorities.Clear();
            foreach (Priority priority in helper.getAllPriorities())
            {
                Priorities.Add(priority);
            }
        }

        /// <summary>
        /// Shows the selected network's suggestions of the category and priority ("All" for any).
        /// </summary>
        public void FilterSuggestionsFor(string category, string priority)
        {
            selectedCategory = string.IsNullOrEmpty(category) ? "All" : category;
            selectedPriority = string.IsNullOrEmpty(priority) ? "All" : priority;
            DetectedAlertsAP.Clear();
            foreach (WFSAlert alert in allAlerts)
            {
                bool categoryMatches = "All".Equals(selectedCategory) || selectedCategory.Equals(alert.Category);
                bool priorityMatches = "All".Equals(selectedPriority) || (alert.Priority != null && selectedPriority.Equals(alert.Priority.Name));
                if (categoryMatches && priorityMatches)
                {
                    DetectedAlertsAP.Add(alert);
                }
            }
        }

        /// <summary>
        /// Removes the shown suggestions.
        /// </summary>
        public void ClearSuggestions()
        {
            allAlerts = new List<WFSAlert>();
            DetectedAlertsAP.Clear();
        }
    }
}
