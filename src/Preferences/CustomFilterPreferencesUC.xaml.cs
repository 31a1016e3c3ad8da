/*
 * Custom Filters tab of the preferences: lists the saved tree filters and deletes the chosen one
 * from the database and from the filters the scan tab offers.
 */
using System.Windows;
using System.Windows.Controls;
using log4net;
using WiFiScanner.Classes.Database;
using WiFiScanner.Classes.models;

namespace WiFiScanner.Preferences
{
    /// <summary>
    /// Interaction logic for CustomFilterPreferencesUC.xaml
    /// </summary>
    public partial class CustomFilterPreferencesUC : UserControl
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(CustomFilterPreferencesUC));

        /// <summary>
        /// Builds the tab; the list is filled each time the tab is shown.
        /// </summary>
        public CustomFilterPreferencesUC()
        {
            InitializeComponent();
        }

        private void CustomFilterPreferencesUC_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshList();
        }

        private void RefreshList()
        {
            CustomFiltersList.ItemsSource = null;
            CustomFiltersList.ItemsSource = MainWindowViewModel.Instance.AllCustomTreeFilters;
        }

        private void DeleteCustomFilterButton_Click(object sender, RoutedEventArgs e)
        {
            CustomFilter filter = CustomFiltersList.SelectedItem as CustomFilter;
            if (filter == null)
            {
                return;
            }
            if (MessageBox.Show("Are you sure you want to delete the filter \"" + filter.FilterName + "\"?", "Delete filter", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }
            logger.Info("Deleting custom filter: " + filter.FilterName);
            DBUtils.DeleteCustomFilter(filter);
            MainWindowViewModel.Instance.AllCustomTreeFilters.Remove(filter);
            MainWindowViewModel.Instance.CustomFilterDidChanged();
            RefreshList();
        }
    }
}
