/*
 * Code-behind for the speed-test user control. It binds to the shared SpeedTestViewModel instance,
 * ties the gauge's two sections to view-model values, and registers both itself and the view model
 * on MainWindowViewModel.Instance. Column visibility in the result grid is loaded from stored
 * settings. A header menu built from the same settings lets the user toggle columns, and each
 * toggle writes back to the database. Right-clicking a cell records the cell and row and opens a
 * copy menu that copies a cell, a row or the whole grid; buttons start or stop the test, show or
 * hide the data-center name, and open a single servers window.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using WiFiScanner.Classes.Database;
using WiFiScanner.Classes.Utils;
using WiFiScanner.UIComponents;

namespace WiFiScanner.ScanTab.SpeedTestView
{
    /// <summary>
    /// Interaction logic for SpeedTestView.xaml
    /// </summary>
    public partial class SpeedTestView : UserControl
    {
        private SpeedTestViewModel ViewModel;
        /// <summary>
        /// The servers window currently open, or null when none is open; its Closed handler resets
        /// it.
        /// </summary>
        private SpeedTestServersWindow ServersWindow;
        /// <summary>
        /// Cell and row under the last right-click on a cell; right-clicks on a header leave both
        /// unchanged.
        /// </summary>
        private DataGridCell clickedCellOnRightMouseDown;
        private DataGridRow clickedRowOnRightMouseDown;
        /// <summary>
        /// Column-toggle menu that is attached to a column header when that header is
        /// right-clicked; it is rebuilt each time SetupSpeedTestGridColumnsVisibility runs.
        /// </summary>
        private ContextMenu speedTestGridColumnsVisibilityCtxMenu;

        public SpeedTestView()
        {
            // The view model is fetched before InitializeComponent, and DataContext is set after
            // it; the gauge bindings below name the same object as their explicit Source.
            ViewModel = SpeedTestViewModel.Instance;
            InitializeComponent();
            this.DataContext = ViewModel;

            // Section 0 ends and section 1 starts at GaugeFirstSectionToValue, and section 1 ends
            // at GaugeToValue, so the two sections stay adjacent as the values change.
            Binding FirstSectionFromToBinding = new Binding("GaugeFirstSectionToValue");
            FirstSectionFromToBinding.Source = this.DataContext;
            AngularGauge.Sections[0].SetBinding(LiveCharts.Wpf.AngularSection.ToValueProperty, FirstSectionFromToBinding);

            FirstSectionFromToBinding = new Binding("GaugeFirstSectionToValue");
            FirstSectionFromToBinding.Source = this.DataContext;
            AngularGauge.Sections[1].SetBinding(LiveCharts.Wpf.AngularSection.FromValueProperty, FirstSectionFromToBinding);

            FirstSectionFromToBinding = new Binding("GaugeToValue");
            FirstSectionFromToBinding.Source = this.DataContext;
            AngularGauge.Sections[1].SetBinding(LiveCharts.Wpf.AngularSection.ToValueProperty, FirstSectionFromToBinding);

            // The view model is published before the columns are set up, and this view only after
            // that setup.
            MainWindowViewModel.Instance.SpeedTestViewModel = ViewModel;

            SetupSpeedTestGridColumnsVisibility();
            MainWindowViewModel.Instance.SpeedTestView = this;
        }

        #region Closed Window Events
        private void ServersWindow_Closed(object sender, EventArgs e)
        {
            ServersWindow = null;
        }
        #endregion

        private void DataCenterName_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only one servers window exists at a time: a further click brings the open window
            // forward instead of opening another.
            if (ServersWindow != null)
            {
                ServersWindow.Activate();
                return;
            }

            ServersWindow = new SpeedTestServersWindow();
            ServersWindow.Closed += ServersWindow_Closed;
            ServersWindow.Show();
        }

        /// <summary>
        /// Rebuilds the header menu and then applies the stored visibility. Unlike the results
        /// window, a column with no saved setting is collapsed here.
        /// </summary>
        public void SetupSpeedTestGridColumnsVisibility()
        {
            speedTestGridColumnsVisibilityCtxMenu = null;

            SetupHeaderContextMenu();

            DBUtils Utils = new DBUtils(CommonApplicationData.Instance.DatabaseFilePath);
            Dictionary<string, bool> SpeedTestColumnVisbleSettings = Utils.GetColumnSettings(isForSpeedTest: true);
            Utils.PerformCleanup();

            foreach (var item in SpeedTestResultDataGrid.Columns)
            {
                if (item.Header == null)
                {
                    continue;
                }

                var name = DataGridUtil.GetName(item);
                if (SpeedTestColumnVisbleSettings.ContainsKey(name))
                {
                    var isVisible = SpeedTestColumnVisbleSettings[name];
                    if (isVisible)
                    {
                        item.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // Hidden by default, matching the unchecked state its header-menu item gets
                    // for a missing setting.
                    item.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Builds one item per headed column and checks each from its stored setting, with no
        /// setting meaning unchecked; the database connection stays open until the loop ends.
        /// </summary>
        private void SetupHeaderContextMenu()
        {
            speedTestGridColumnsVisibilityCtxMenu = new ContextMenu();
            DBUtils Utils = new DBUtils(CommonApplicationData.Instance.DatabaseFilePath);
            Dictionary<string, bool> SpeedTestColumnVisbleSettings = Utils.GetColumnSettings(isForSpeedTest: true);


            foreach (var item in SpeedTestResultDataGrid.Columns)
            {
                if (item.Header == null)
                {
                    continue;
                }

                var name = DataGridUtil.GetName(item);

                // The SSID column gets no item, so it cannot be hidden through this menu.
                if (!item.Header.Equals("SSID"))
                {
                    MenuItem menuItem = new MenuItem();
                    menuItem.Header = item.Header;
                    menuItem.FontSize = 10.5;
                    string keyForItem = menuItem.Header.ToString();

                    if (SpeedTestColumnVisbleSettings.ContainsKey(name))
                    {
                        var isVisible = SpeedTestColumnVisbleSettings[name];
                        if (isVisible)
                        {
                            menuItem.IsChecked = true;
                        }
                        else
                        {
                            menuItem.IsChecked = false;
                        }
                    }
                    else
                    {
                        menuItem.IsChecked = false;
                    }

                    // Handlers are attached only after IsChecked is set, so building the menu does
                    // not raise Checked or Unchecked and write settings.
                    speedTestGridColumnsVisibilityCtxMenu.Items.Add(menuItem);
                    menuItem.Click += contextMenuItem_Clicked;
                    menuItem.Checked += contextMenuItem_Checked;
                    menuItem.Unchecked += contextMenuItem_Unchecked;
                }
            }
            Utils.PerformCleanup();
        }

        /// <summary>
        /// The items are not marked IsCheckable, so a click flips IsChecked by hand, and that flip
        /// raises the Checked or Unchecked handler that saves the change.
        /// </summary>
        private void contextMenuItem_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem.IsChecked)
            {
                menuItem.IsChecked = false;
            }
            else
            {
                menuItem.IsChecked = true;
            }
        }

        /// <summary>
        /// Shows the first column whose header contains the item's header text and saves "True"
        /// under that column's name.
        /// </summary>
        private void contextMenuItem_Checked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            DBUtils dbUtils = new DBUtils(CommonApplicationData.Instance.DatabaseFilePath);
            foreach (var item in SpeedTestResultDataGrid.Columns)
            {
                if (item.Header == null)
                {
                    continue;
                }

                var name = DataGridUtil.GetName(item);
                // Matching uses Contains: an item "Speed" would match the first column whose
                // header includes "Speed", such as "Download Speed".
                if (item.Header.ToString().Contains(menuItem.Header.ToString()) == true)
                {
                    item.Visibility = Visibility.Visible;
                    // This is an upsert: when no row was updated, a new setting is inserted.
                    // The setting is written as a plain (not memo) value under the column name.
                    int updated = dbUtils.UpdateUserSettings(name, true.ToString(), isMemoColumn: false);

                    if (updated == 0)
                    {
                        dbUtils.InsertUserSettings(name, true.ToString(), isMemoColumn: false);
                    }
                    // The loop stops at the first match, so each toggle changes exactly one
                    // column.
                    break;
                }
            }
            dbUtils.PerformCleanup();
        }

        /// <summary>
        /// Works like the Checked handler, but collapses the matched column and stores "False".
        /// </summary>
        private void contextMenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            DBUtils dbUtils = new DBUtils(CommonApplicationData.Instance.DatabaseFilePath);

            foreach (var item in SpeedTestResultDataGrid.Columns)
            {
                if (item.Header == null)
                {
                    continue;
                }

                var name = DataGridUtil.GetName(item);
                if (item.Header.ToString().Contains(menuItem.Header.ToString()) == true)
                {
                    item.Visibility = Visibility.Collapsed;
                    // bool.ToString gives "False" here, the same form as the "True" stored when a
                    // column is checked.
                    int updated = dbUtils.UpdateUserSettings(name, false.ToString(), isMemoColumn: false);

                    if (updated == 0)
                    {
                        dbUtils.InsertUserSettings(name, false.ToString(), isMemoColumn: false);
                    }
                    break;
                }
            }
            dbUtils.PerformCleanup();
        }

        /// <summary>
        /// Tags work as in the results window: "0" copies the cell, "1" and "2" copy the clicked
        /// row, and "3" copies the whole grid as CSV.
        /// </summary>
        private void SpeedTestDataGgridContext_Click(object sender, RoutedEventArgs e)
        {
            MenuItem senderMenuItem = sender as MenuItem;
            string csvString = "";
            string message = "";
            if (SpeedTestResultDataGrid.Items.Count == 0)
            {
                return;
            }
            string tag = (senderMenuItem.Tag != null) ? senderMenuItem.Tag.ToString() : "";
            if (senderMenuItem.Tag.Equals("0"))
            {
                if (clickedCellOnRightMouseDown == null)
                {
                    return;
                }

                Clipboard.SetText((clickedCellOnRightMouseDown.Content as TextBlock).Text);
                message = clickedCellOnRightMouseDown.Column.Header.ToString() + " Copied To Clipboard";
                return;
            }

            List<string> propsLists = new List<string>();

            bool withHeaders = false;
            string delimiter = ",";
            if (tag.Equals("1") || tag.Equals("2"))
            {
                if (tag.Equals("1"))
                {
                    message = "All Elements Copied To Clipboard";
                }

                if (tag.Equals("2"))
                {
                    message = "All Elements Copied To Clipboard With Header";
                    withHeaders = true;
                    delimiter = "\n";
                }

                // Columns are taken by DisplayIndex from 0 to count − 1, so the copied values
                // follow the on-screen order even after the user reorders columns.
                int colCount = SpeedTestResultDataGrid.Columns.Count;
                for (int clIdx = 0; clIdx < colCount; clIdx++)
                {
                    var column = SpeedTestResultDataGrid.Columns.First(cldm => cldm.DisplayIndex == clIdx);
                    if (column == null || column.Header == null || string.IsNullOrEmpty(column.Header.ToString()))
                    {
                        continue;
                    }

                    if (column.Visibility != Visibility.Visible)
                    {
                        continue;
                    }

                    // A cell that is not a TextBlock is copied as "N/A".
                    TextBlock column_data = column.GetCellContent(clickedRowOnRightMouseDown) as TextBlock;

                    string val = "N/A";
                    if (column_data != null)
                    {
                        val = column_data.Text;
                    }

                    if (withHeaders)
                    {
                        val = column.Header.ToString() + ": " + val;
                    }

                    propsLists.Add(val);
                }

                Clipboard.SetText(String.Join(delimiter, propsLists));
                return;
            }
            else if (senderMenuItem.Tag.Equals("3"))
            {
                // Select-all plus Copy with IncludeHeader puts the grid on the clipboard; the CSV
                // form is read back and set again as plain text, and the selection ends up
                // cleared.
                SpeedTestResultDataGrid.SelectAllCells();
                SpeedTestResultDataGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
                ApplicationCommands.Copy.Execute(null, SpeedTestResultDataGrid);
                SpeedTestResultDataGrid.UnselectAllCells();
                csvString = (string)Clipboard.GetData(DataFormats.CommaSeparatedValue);
            }

            if (string.IsNullOrEmpty(csvString) == false)
            {
                Clipboard.SetText(csvString);
            }
        }

        /// <summary>
        /// Logger for exceptions caught in the right-click handler.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(SpeedTestView));

        /// <summary>
        /// Handles a right-button release on either a column header or a cell.
        /// </summary>
        private void SpeedTestResultDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (SpeedTestResultDataGrid == null)
                {
                    SetupHeaderContextMenu();
                }

                var dep = (DependencyObject)e.OriginalSource;

                // Walks up to the nearest cell or column header; a click on anything else ends the
                // walk at null and is ignored.
                while ((dep != null) && !(((dep is DataGridCell) || dep is DataGridColumnHeader)))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                {
                    return;
                }

                if (dep is DataGridColumnHeader)
                {
                    var clickedheaderOnRightMouseDown = dep as DataGridColumnHeader;
                    // A header click attaches the column-toggle menu to that header and leaves the
                    // recorded cell and row unchanged.
                    clickedheaderOnRightMouseDown.ContextMenu = speedTestGridColumnsVisibilityCtxMenu;
                }
                else
                {
                    clickedCellOnRightMouseDown = dep as DataGridCell;

                    // A cell in a headerless column opens no menu.
                    if (clickedCellOnRightMouseDown == null || clickedCellOnRightMouseDown.Column.Header == null || string.IsNullOrEmpty(clickedCellOnRightMouseDown.Column.Header.ToString()))
                    {
                        return;
                    }

                    // The copy menu comes from the SpeedTestContextMenu resource and is opened
                    // here directly, placed on the grid.
                    ContextMenu cellCtxMenu = FindResource("SpeedTestContextMenu") as ContextMenu;
                    cellCtxMenu.PlacementTarget = SpeedTestResultDataGrid;
                    cellCtxMenu.IsOpen = true;

                    // The row is found after the menu is opened; the click handler reads it only
                    // once an item is chosen.
                    while ((dep != null) && !(dep is DataGridRow))
                    {
                        dep = VisualTreeHelper.GetParent(dep);
                    }

                    clickedRowOnRightMouseDown = dep as DataGridRow;
                }
            }
            catch (Exception ex)
            {
                // Any exception in this handler is logged rather than passed on.
                logger.Error(ex);
            }
        }

        private void SpeedTestResultDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ContextMenu ctxMenu = sender as ContextMenu;
            if (ctxMenu == null)
            {
                return;
            }

            // With no recorded cell, or a cell in a headerless column, the menu is closed.
            if (clickedCellOnRightMouseDown == null || clickedCellOnRightMouseDown.Column.Header == null || string.IsNullOrEmpty(clickedCellOnRightMouseDown.Column.Header.ToString()))
            {
                ctxMenu.IsOpen = false;
                return;
            }

            foreach (MenuItem item in ctxMenu.Items)
            {
                if ("cellDataContextMenuItem".Equals(item.Name))
                {
                    // For example, a cell in a "Latency" column gives the item the header "Copy
                    // Latency".
                    item.Header = "Copy " + clickedCellOnRightMouseDown.Column.Header.ToString();
                    break;
                }
            }
        }

        /// <summary>
        /// Starts a speed test, or stops the running one; the button's checked state follows
        /// the view model's IsSpeedTestRunning.
        /// </summary>
        private void StartSpeedTestButton_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.IsSpeedTestRunning)
            {
                ViewModel.StopSpeedTest();
            }
            else
            {
                ViewModel.StartSpeedTest();
            }
        }

        private void showDataCenterNameButton_Click(object sender, RoutedEventArgs e)
        {
            // Only Hidden switches to Visible; a name that is Visible or Collapsed becomes Hidden,
            // which keeps its space in the layout.
            if (DataCenterName.Visibility == Visibility.Hidden)
            {
                DataCenterName.Visibility = Visibility.Visible;
            }
            else
            {
                DataCenterName.Visibility = Visibility.Hidden;

            }
        }
    }
}
