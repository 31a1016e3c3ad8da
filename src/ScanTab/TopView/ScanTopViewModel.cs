/*
 * State of the scan tab's top bar: whether a scan is running (the busy indicator) and the
 * free-text filter, which the filter tree can also set.
 */
using System.Windows;
using WiFiScanner.Classes.Base;
using WiFiScanner.ScanTab.LeftView;

namespace WiFiScanner.ScanTab.TopView
{
    /// <summary>
    /// Shared view model of the scan tab's top bar.
    /// </summary>
    public class ScanTopViewModel : ViewModelBase
    {
        private static ScanTopViewModel instance;

        private Visibility isScanning = Visibility.Hidden;
        private string filterText = "";
        private string resultsCountInfo = "";

        /// <summary>
        /// The shared instance.
        /// </summary>
        public static ScanTopViewModel Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ScanTopViewModel();
                }
                return instance;
            }
        }

        /// <summary>
        /// Visible while a scan (or an import) is in progress.
        /// </summary>
        public Visibility IsScanning
        {
            get { return isScanning; }
            set { Set(ref isScanning, value); }
        }

        /// <summary>
        /// The free-text filter; the top view applies it when it changes.
        /// </summary>
        public string FilterText
        {
            get { return filterText; }
            set { Set(ref filterText, value ?? ""); }
        }

        /// <summary>
        /// "Showing X of Y" text.
        /// </summary>
        public string ResultsCountInfo
        {
            get { return resultsCountInfo; }
            set { Set(ref resultsCountInfo, value); }
        }

        /// <summary>
        /// A node picked in the filter tree becomes the free-text filter; null (cleared) shows all.
        /// </summary>
        public void LeftFilterView_TreeFilterChangedEvent(TreeFilterCriteria criteria)
        {
            FilterText = criteria == null ? "" : criteria.ToFilterText();
        }
    }
}
