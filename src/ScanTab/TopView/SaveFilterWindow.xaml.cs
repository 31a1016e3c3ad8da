/*
 * Dialog that saves the filter text passed to its constructor under a name the user enters. Saving
 * rejects a name already used in the shared filter list, ignoring case. Otherwise it builds a
 * CustomFilter, stores it in the database, adds it to the shared list, raises
 * CustomFilterDidChanged and closes.
 */
using System.Windows;

namespace WiFiScanner.ScanTab.TopView
{
    /// <summary>
    /// Interaction logic for SaveFilterWindow.xaml
    /// </summary>
    public partial class SaveFilterWindow : MahApps.Metro.Controls.MetroWindow
    {
        public SaveFilterWindow()
        {
            InitializeComponent();
        }

        public SaveFilterWindow(string filterText)
        {
            InitializeComponent();
            FilterTextLabel.Content = filterText;
        }

        private void SaveFilterButton_Click(object sender, RoutedEventArgs e)
        {
            int count = MainWindowViewModel.Instance.AllCustomTreeFilters.Count;
            // The comparison ignores case, so "Home" and "home" count as the same name, and a
            // duplicate keeps the window open.
            Classes.models.CustomFilter filter = MainWindowViewModel.Instance.AllCustomTreeFilters.Find(name=>name.FilterName.Equals(this.FilterNameTB.Text, System.StringComparison.OrdinalIgnoreCase));
            if(filter != null)
            {
                MainWindowViewModel.Instance.ShowFlyout("Filter with name '" + FilterNameTB.Text +  "' already exists.", 0, 3);
                return;
            }
            filter = new Classes.models.CustomFilter()
                            {
                                FilterName = this.FilterNameTB.Text,
                                FilterText = FilterTextLabel.Content as string,
                            };
            // The property names get the suffix count+1, so with 3 saved filters the new one uses
            // suffix 4.
            filter.FilterNamePropertyName = WFSConstant.CUSTOM_FILTER_FILTER_NAME + (count+1).ToString();
            filter.FilterTextPropertyName = WFSConstant.CUSTOM_FILTER_FILTER_TEXT + (count+1).ToString();
            // The filter is written to the database before the in-memory list changes and
            // listeners are told.
            Classes.Database.DBUtils.SaveOrUpdateCustomFilter(filter);
            MainWindowViewModel.Instance.ShowFlyout("Filter saved.", 2, 3);
            MainWindowViewModel.Instance.AllCustomTreeFilters.Add(filter);
            MainWindowViewModel.Instance.CustomFilterDidChanged();

            this.Close();
        }
    }
}
