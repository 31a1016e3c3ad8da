/*
 * The scan tab's filter tree. Picking a node raises TreeFilterChangedEvent with its field and
 * value; picking a category title clears the filter (null).
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WiFiScanner.ScanTab.LeftView
{
    /// <summary>
    /// Interaction logic for LeftFilterView.xaml
    /// </summary>
    public partial class LeftFilterView : UserControl
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(LeftFilterView));

        /// <summary>
        /// Signature of the tree filter change; null means the filter was cleared.
        /// </summary>
        public delegate void TreeFilterChanged(TreeFilterCriteria criteria);

        /// <summary>
        /// Raised when the user picks a node (or a category title, with null).
        /// </summary>
        public event TreeFilterChanged TreeFilterChangedEvent = delegate { };

        private readonly TreeFilterViewModel viewModel = new TreeFilterViewModel();

        public LeftFilterView()
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Applies a scan's changes (ADDED/REMOVED) to the tree counts.
        /// </summary>
        public void UpdateOnScanResults(Dictionary<string, List<WirelessAPInfo>> results)
        {
            viewModel.UpdateFilterTree(results);
        }

        /// <summary>
        /// The saved custom filters changed: the Filters category is rebuilt.
        /// </summary>
        public void CustomFilterChanged()
        {
            Dispatcher.Invoke(() => viewModel.ClearCustomFilterData());
        }

        private void filterTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeFilterCriteria criteria = null;
            Node node = e.NewValue as Node;
            if (node != null)
            {
                foreach (TreeData category in viewModel.FilterData)
                {
                    if (category.Values.Contains(node))
                    {
                        string value = node.NodeObject as string ?? node.NodeValue;
                        if ("BSSID".Equals(category.Field) && node.items.Count > 0)
                        {
                            // A BSSID group stands for all its BSSIDs.
                            value = string.Join(",", node.items);
                        }
                        criteria = new TreeFilterCriteria { FilterName = category.Field, FilterValue = value };
                        break;
                    }
                }
            }
            logger.Debug("Tree filter changed to: " + (criteria == null ? "none" : criteria.FilterName + " = " + criteria.FilterValue));
            try
            {
                TreeFilterChangedEvent(criteria);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
