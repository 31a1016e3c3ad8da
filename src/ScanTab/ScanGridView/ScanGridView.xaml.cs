/*
 * Code-behind for a WPF grid that shows Wi-Fi access points from the shared ScanResultsViewModel,
 * restores each column's order, width and visibility, and offers header and row context menus.
 * Column order and width are stored as comma-separated strings in application settings.
 * SaveColumnDisplayIndex writes them a few seconds after a reorder, and SetupScanColumnsVisibility
 * reads them back on load. Per-column visibility is kept in the database through DBUtils and is
 * changed by the header menu's Checked and Unchecked handlers. A right-button release records the
 * clicked cell, row and BSSID in fields that the row menu's Opening and Click handlers read later,
 * so those handlers depend on that event having run first. setScanResults pushes new scan data
 * into the view model and picks a default row, and CSV export either walks every row through
 * GetRow and GetCell or goes through a clipboard copy of the displayed or selected cells.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Management;
using log4net;
using WiFiScanner.Classes.Database;
using WiFiScanner.Classes.Utils;
using WiFiScanner.UIComponents;

namespace WiFiScanner.ScanTab.ScanGridView
{
    /// <summary>
    /// Used to display wifi scan results from last scan.
    /// Provides support for copying cell and row data to clipboard.
    /// </summary>
    public partial class ScanGridView : UserControl
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ScanGridView));
        /// <summary>
        /// Shared singleton view model, also set as DataContext, so the XAML bindings and this
        /// code-behind work on the same ScanResults collection.
        /// </summary>
        ScanResultsViewModel viewModel;
        /// <summary>
        /// Item that received the selection colors last time; RowSlectionChanged resets its colors
        /// before it colors the new selection.
        /// </summary>
        private WirelessAPInfo lastClickedResult;
        public ScanResultsViewModel Context { get { return viewModel; } }
        /// <summary>
        /// BSSID of the default selection made by setScanResults; once it is non-empty, later scans
        /// no longer choose a default row.
        /// </summary>
        private string ScanGridSelectedBSSID;

        /// <summary>
        /// Header menu listing the hideable columns; it is built lazily, rebuilt by
        /// SetupScanColumnsVisibility, and attached to whichever header is right-clicked.
        /// </summary>
        private ContextMenu scanGridColumnsVisibilityCtxMenu;
        /// <summary>
        /// Cell, row and BSSID captured on right-button release; the row menu's Opening and Click
        /// handlers read these fields instead of the grid's current selection.
        /// </summary>
        private DataGridCell clickedCellOnRightMouseDown;
        private DataGridRow clickedRowOnRightMouseDown;
        private string clickedRowBSSID;
        /// <summary>
        /// Debounce timer for saving column order; each reorder replaces it, so only the last
        /// reorder within three seconds triggers a save.
        /// </summary>
        private System.Timers.Timer _delayTimer;
        /// <summary>
        /// Currently open note window, if any; a second note request activates it instead of
        /// opening another, and its Closed handler clears this field.
        /// </summary>
        private UIComponents.SaveBSSIDNoteWindow SaveBSSIDNoteWindow;

        /// <summary>
        /// Columns named here keep their XAML visibility when settings are restored;
        /// SetupHeaderContextMenu leaves out the same two names through literal checks.
        /// </summary>
        private List<string> AlwaysVisibleColumnIDs = new List<string>()
        {
            "SSID",
            "BSSID"
        };

        /// <summary>
        /// The view model becomes the DataContext before InitializeComponent, so XAML bindings
        /// resolve against it from the start; the control then attaches its right-button handler
        /// and registers itself as MainWindowViewModel.ScanGridView.
        /// </summary>
        public ScanGridView()
        {
            viewModel = ScanResultsViewModel.Instance;

            DataContext = viewModel;
            InitializeComponent();
            this.scanResultsGrid.MouseRightButtonUp += new MouseButtonEventHandler(ScanGrid_RightMouseUpEvent);
            MainWindowViewModel.Instance.ScanGridView = this;
        }

        /// <summary>
        /// Pairs each saved settings string with the grid column at the same position in Columns,
        /// so string n applies to Columns[n]. Each string has the form
        /// displayIndex,width,sortIndex; for example "3,87.5,2" moves the column to display slot 3
        /// and sets it 87.5 pixels wide. Strings beyond the column count are ignored. Visibility
        /// comes from the database instead.
        /// </summary>
        public void SetupScanColumnsVisibility()
        {
            //Setup before access (if not previously setup)
            scanGridColumnsVisibilityCtxMenu = null;
            // Clearing the field first forces a new menu whose check marks match the database
            // settings read just below.
            SetupHeaderContextMenu();

            // Visibility map read from the database and keyed by column name; the helper is
            // cleaned up straight after the read.
            DBUtils db = new DBUtils(CommonApplicationData.Instance.DatabaseFilePath);
            var settings = db.GetColumnSettings();
            db.PerformCleanup();

            var scanGridColumnViewProps = Properties.Settings.Default.ScanGridColumnViewProps;
            var colLength = 0;
            foreach (string str in scanGridColumnViewProps)
            {
                var strValueArr = str.Split(',');
                var sortInd = int.Parse(strValueArr[2]);
                // This guard keeps a settings list that is longer than the column set from
                // indexing past the end of Columns.
                if (scanResultsGrid.Columns.Count > colLength)
                {
                    var column = scanResultsGrid.Columns[colLength];
                    //Updating column order
                    column.DisplayIndex = short.Parse(strValueArr[0]);
                    //Update column width
                    try
                    {
                        // "Auto" is left alone so the column keeps its default sizing. Any other
                        // value is the pixel width the save wrote, for example "87.5".
                        if (!strValueArr[1].Equals("Auto"))
                        {
                            // Parsing with the invariant culture reads a period as the decimal
                            // point whatever the user's locale is.
                            column.Width = double.Parse(strValueArr[1], System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    catch (Exception e)
                    {
                        // A width that cannot be parsed is logged and skipped; the display index
                        // set above stays applied.
                        logger.Error(e.Message);
                    }
                    // The counter advances once per applied string, which keeps string n tied to
                    // Columns[n].
                    colLength++;


                    // Headerless columns keep their visibility. For any other column outside the
                    // always-visible list, its database entry decides, and a column with no entry
                    // is collapsed, so it stays hidden until it is checked in the header menu.
                    if (column.Header != null)
                    {
                        var colName = DataGridUtil.GetName(column);
                        if (!AlwaysVisibleColumnIDs.Contains(colName))
                        {
                            if (settings.ContainsKey(colName))
                            {
                                var vis = settings[colName];
                                if (vis)
                                {
                                    column.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    column.Visibility = Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                column.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Builds a new header menu with one item per named column except SSID and BSSID, and
        /// checks each item from its database setting. Items whose header contains Recent, Min, Max
        /// or Avg go into a Speed Results submenu, except the exact headers Max Rate and Min Rate.
        /// For example, "Avg Rate" is nested while "Max Rate" stays at the top level.
        /// </summary>
        private void SetupHeaderContextMenu()
        {
            scanGridColumnsVisibilityCtxMenu = new ContextMenu();
            MenuItem speedResultsSubMenuItem = new MenuItem();
            speedResultsSubMenuItem.Header = "Speed Results";
            speedResultsSubMenuItem.FontSize = 10.5;
            DBUtils db = new DBUtils(CommonApplicationData.Instance.DatabaseFilePath);
            var settings = db.GetColumnSettings();

            foreach (var column in scanResultsGrid.Columns)
            {
                if (column.Header != null)
                {
                    var colName = DataGridUtil.GetName(column);
                    if (colName.Equals("SSID") || colName.Equals("BSSID")) continue;
                    //create a context menu item for each column header  
                    MenuItem menuItem = new MenuItem();
                    // The item reuses the column's header as its label; the Checked and Unchecked
                    // handlers later find the column again by matching header text.
                    menuItem.Header = column.Header;
                    menuItem.FontSize = 10.5;

                    string columnHeaderTxt = menuItem.Header.ToString();

                    // A column with no database entry leaves its item unchecked, which matches the
                    // collapsed state that SetupScanColumnsVisibility gives it.
                    if (settings.ContainsKey(colName))
                    {
                        var vis = settings[colName];
                        if (vis)
                        {
                            menuItem.IsChecked = true;
                        }
                        else
                        {
                            menuItem.IsChecked = false;
                        }

                    }

                    if (!columnHeaderTxt.Equals("Max Rate") && !columnHeaderTxt.Equals("Min Rate") && (columnHeaderTxt.Contains("Recent") || menuItem.Header.ToString().Contains("Min") || columnHeaderTxt.Contains("Max") || columnHeaderTxt.Contains("Avg")))
                    {
                        speedResultsSubMenuItem.Items.Add(menuItem);
                    }
                    else
                    {
                        scanGridColumnsVisibilityCtxMenu.Items.Add(menuItem);
                    }

                    //and assign it an event handler 
                    //ensure this method has correct signature (sender, eventargs)  
                    menuItem.Click += new RoutedEventHandler(contextMenuItem_Clicked);
                    // IsChecked is set before these handlers are attached, so building the menu
                    // does not write anything to the database.
                    menuItem.Checked += new RoutedEventHandler(contextMenuItem_Checked);
                    menuItem.Unchecked += new RoutedEventHandler(contextMenuItem_Unchecked);
                }
            }

            // The Speed Results submenu is added last, even when it holds no items.
            scanGridColumnsVisibilityCtxMenu.Items.Add(speedResultsSubMenuItem);
            db.PerformCleanup();
        }

        /// <summary>
        /// Walks up from the clicked element to the nearest cell or column header. On a header it
        /// attaches the shared header menu. On a cell of a named column it opens the row menu over
        /// the grid and records the cell, its row and that row's BSSID for the menu handlers.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        private void ScanGrid_RightMouseUpEvent(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Creates the header menu on demand if SetupScanColumnsVisibility has not run yet.
                if (scanGridColumnsVisibilityCtxMenu == null)
                {
                    //Also have a hook to here to create if not already created
                    SetupHeaderContextMenu();
                }
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                // Clicks outside any cell or header, such as on empty grid space, do nothing.
                if (dep == null)
                {
                    return;
                }
                if (dep is DataGridColumnHeader)
                {
                    DataGridColumnHeader col = dep as DataGridColumnHeader;
                    // The menu is attached to the clicked header here rather than opened directly.
                    col.ContextMenu = scanGridColumnsVisibilityCtxMenu;
                }
                else
                {
                    clickedCellOnRightMouseDown = dep as DataGridCell;

                    // Cells in headerless or blank-header columns get no row menu and leave the
                    // recorded row unchanged.
                    if (clickedCellOnRightMouseDown == null || (clickedCellOnRightMouseDown.Column.Header == null || string.IsNullOrEmpty(clickedCellOnRightMouseDown.Column.Header.ToString())))
                    {
                        return;
                    }
                    ContextMenu rowContextMenu = this.FindResource("ScanGridRowContextMenu") as ContextMenu;
                    rowContextMenu.PlacementTarget = scanResultsGrid;
                    rowContextMenu.IsOpen = true;

                    // find if click originated within some row              
                    while ((dep != null) && !(dep is DataGridRow))
                    {
                        dep = VisualTreeHelper.GetParent(dep);
                    }

                    // select row object of clicked cell
                    clickedRowOnRightMouseDown = dep as DataGridRow;
                    clickedRowBSSID = null;
                    // GetIndex returns -1 when the row is not tied to an item, and clickedRowBSSID
                    // then stays null. Otherwise the BSSID is read from viewModel.ScanResults at
                    // the row's index, which matches the clicked row only while the grid shows
                    // that collection in the same order.
                    if (clickedRowOnRightMouseDown.GetIndex() != -1)
                    {
                        WirelessAPInfo rowItem = viewModel.ScanResults[clickedRowOnRightMouseDown.GetIndex()];
                        clickedRowBSSID = rowItem.BSSID;
                    }

                }




            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Closes the menu when no named cell was recorded. Otherwise it renames the item called
        /// columnDataContextMenuItem to "Copy " followed by the column header, for example "Copy
        /// SSID".
        /// </summary>
        private void RowContextMenu_Opening(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = sender as ContextMenu;

            if (clickedCellOnRightMouseDown == null || (clickedCellOnRightMouseDown.Column.Header == null || string.IsNullOrEmpty(clickedCellOnRightMouseDown.Column.Header.ToString())))
            {
                cm.IsOpen = false;
                return;
            }
            foreach (MenuItem elem in cm.Items)
            {
                if ("columnDataContextMenuItem".Equals(elem.Name))
                {
                    elem.Header = "Copy " + clickedCellOnRightMouseDown.Column.Header.ToString();
                    break;
                }
            }

        }

        /// <summary>
        /// Acts on the menu item's Tag. "0" copies the recorded cell's text, "1" copies the visible
        /// row values joined by commas, "2" copies them as "Header: value" lines, and "3" opens a
        /// note window for the row. The copy actions show a flyout afterwards. Any other tag takes
        /// the comma path with an empty flyout message.
        /// </summary>
        private void ScanGrid_RowContextMenuClickEvent(object sender, RoutedEventArgs e)
        {
            MenuItem rowItemMenu = sender as MenuItem;
            // A missing Tag becomes an empty string, which matches none of the numbered cases.
            string menuTag = rowItemMenu.Tag?.ToString() ?? "";
            string flyoutMsg = "";

            // Without a recorded row, for example after setScanResults has cleared it, the click
            // does nothing.
            if (clickedRowOnRightMouseDown == null)
                return;

            if (menuTag.Equals("0"))
            {
                Clipboard.SetText((clickedCellOnRightMouseDown.Content as TextBlock).Text);
                flyoutMsg = clickedCellOnRightMouseDown.Column.Header.ToString() + " Copied To Clipboard";
                MainWindowViewModel.Instance.ShowFlyout(flyoutMsg, 2, 3);
                return;
            }

            List<string> rowValue = new List<string>();
            var settingWithHeaders = false;
            var separator = ",";

            if (menuTag.Equals("1"))
            {
                flyoutMsg = "All Elements Copied To Clipboard";
            }
            else if (menuTag.Equals("2"))
            {
                flyoutMsg = "All Elements Copied To Clipboard With Header";
                settingWithHeaders = true;
                separator = "\n";
            }
            else if (menuTag.Equals("3"))
            {

                if (clickedRowOnRightMouseDown == null) return;

                // Only one note window can be open at a time; if one exists it is brought to the
                // front instead of opening another.
                if (SaveBSSIDNoteWindow != null)
                {
                    SaveBSSIDNoteWindow.Activate();
                    return;
                }
                var rowItem = (WirelessAPInfo)clickedRowOnRightMouseDown.Item;
                clickedRowBSSID = rowItem.BSSID;
                if (rowItem != null)
                {

                    // The window is modeless and topmost; its Closed handler clears the field so a
                    // later request can open a new one.
                    SaveBSSIDNoteWindow = new UIComponents.SaveBSSIDNoteWindow(rowItem);
                    SaveBSSIDNoteWindow.Topmost = true;
                    SaveBSSIDNoteWindow.Closed += SaveBSSIDNoteWindow_Closed;
                    SaveBSSIDNoteWindow.Show();

                }

                return;

            }

            // Columns are read by display position 0, 1, 2 and so on, so the copied values follow
            // the on-screen order. Hidden and headerless columns are skipped, and a cell without
            // TextBlock content gives N/A. With headers turned on, a row yields lines such as
            // "SSID: Home".
            var colCount = scanResultsGrid.Columns.Count;
            for (var clIdx = 0; clIdx < colCount; clIdx++)
            {
                var column = scanResultsGrid.Columns.First(cldm => cldm.DisplayIndex == clIdx);
                if (column != null && (column.Header != null && !string.IsNullOrEmpty(column.Header.ToString()) && column.Visibility == Visibility.Visible))
                {
                    var colVal = column.GetCellContent(clickedRowOnRightMouseDown) as TextBlock;

                    var colRowVal = "N/A";
                    if (colVal != null)
                    {
                        colRowVal = colVal.Text;
                    }
                    if (settingWithHeaders)
                    {
                        colRowVal = column.Header.ToString() + ": " + colRowVal;
                    }

                    rowValue.Add(colRowVal);
                }
            }


            // The joined text replaces whatever the clipboard held before.
            Clipboard.SetText(string.Join(separator, rowValue));
            MainWindowViewModel.Instance.ShowFlyout(flyoutMsg, 2, 3);
        }

        private void SaveBSSIDNoteWindow_Closed(object sender, EventArgs e)
        {
            this.SaveBSSIDNoteWindow = null;
        }

        /// <summary>
        /// Menu items are not checkable by default, so the click toggles IsChecked here. That
        /// toggle raises Checked or Unchecked, which do the actual work. The Speed Results submenu
        /// header is ignored.
        /// </summary>
        private void contextMenuItem_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi.Header != null && mi.Header.ToString().Equals("Speed Results"))
                return;
            if (mi.IsChecked)
            {
                mi.IsChecked = false;
            }
            else
            {
                mi.IsChecked = true;
            }

        }

        /// <summary>
        /// Shows the first column, in Columns order, whose header text contains the item's header
        /// text, and stores True for it. An update is tried first, and if it reports zero affected
        /// rows a new settings row is inserted.
        /// </summary>
        private void contextMenuItem_Checked(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi.Header == null || mi.Header.ToString().Equals("Speed Results"))
                return;

            var dBUtils = new DBUtils(CommonApplicationData.Instance.DatabaseFilePath);
            foreach (var column in scanResultsGrid.Columns)
            {
                if (column.Header != null)
                {
                    var colName = DataGridUtil.GetName(column);
                    if (column.Header.ToString().Contains(mi.Header.ToString()))
                    {
                        column.Visibility = Visibility.Visible;
                        var dbExec = dBUtils.UpdateUserSettings(colName, "True");

                        if (dbExec == 0)
                        {
                            dBUtils.InsertUserSettings(colName, "True");
                        }
                        break;
                    }
                }
            }
            dBUtils.PerformCleanup();
        }

        /// <summary>
        /// Mirror of the Checked handler: it collapses the matched column and stores False,
        /// inserting a row when the update affects zero rows.
        /// </summary>
        private void contextMenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi.Header == null || mi.Header.ToString().Equals("Speed Results"))
                return;

            var dBUtils = new DBUtils(CommonApplicationData.Instance.DatabaseFilePath);
            foreach (var column in scanResultsGrid.Columns)
            {
                if (column.Header != null)
                {
                    var colName = DataGridUtil.GetName(column);
                    if (column.Header.ToString().Contains(mi.Header.ToString()))
                    {
                        column.Visibility = Visibility.Collapsed;
                        var dbExec = dBUtils.UpdateUserSettings(colName, "False");

                        if (dbExec == 0)
                        {
                            dBUtils.InsertUserSettings(colName, "False");
                        }
                        break;
                    }
                }
            }
            dBUtils.PerformCleanup();
        }

        /// <summary>
        /// Passes the new scan to the view model and returns its result map, or an empty map if the
        /// update throws. Only the CONNECTED and ADDED keys are read here. The recorded right-click
        /// row is cleared, so row menu actions do nothing until the next right-click. If no default
        /// selection has been made yet, the first CONNECTED entry is selected, or else the first
        /// ADDED one, and it is published through RowSlectionChanged.
        /// </summary>
        public Dictionary<string, List<WirelessAPInfo>> setScanResults(LinkedList<WirelessAPInfo> scanResultsNew)
        {
            Dictionary<string, List<WirelessAPInfo>> result = new Dictionary<string, List<WirelessAPInfo>>();
            try
            {
                result = viewModel.UpdateScanResults(scanResultsNew.ToList());
            }
            catch (Exception exc)
            {
                logger.Error(exc);
            }
            if (clickedRowOnRightMouseDown != null)
            {
                clickedRowOnRightMouseDown = null;
            }
            // Keep selection to scan connected state
            if (string.IsNullOrEmpty(ScanGridSelectedBSSID))
            {
                WirelessAPInfo connected = null;

                if (result.ContainsKey("CONNECTED") && result["CONNECTED"].Count > 0)
                {
                    connected = result["CONNECTED"][0];
                }
                else if (result.ContainsKey("ADDED") && result["ADDED"].Count > 0)
                {
                    connected = result["ADDED"][0];
                }

                if (connected != null)
                {
                    scanResultsGrid.SelectedItem = connected;
                    ScanGridSelectedBSSID = connected.BSSID;
                    logger.Debug("Done setting default selected network as - " + connected.SSID);
                    RowSlectionChanged();
                }

            }

            return result;
        }

        /// <summary>
        /// Restyles the selection. The previous selection's fill becomes transparent and its bar
        /// gray. The new selection's bar gets a fixed highlight brush, and its fill becomes its own
        /// BkColor at 40% opacity when IsChecked is set, otherwise transparent. The row is then
        /// passed to ScanResultsViewModel and MainWindowViewModel and remembered for the next call.
        /// When nothing is selected, nothing changes.
        /// </summary>
        private void RowSlectionChanged()
        {
            if (scanResultsGrid.SelectedItem != null)
            {
                var selectedRow = (WirelessAPInfo)scanResultsGrid.SelectedItem;

                if (lastClickedResult != null)
                {
                    lastClickedResult.FillColor = Brushes.Transparent;
                    lastClickedResult.BarFillColor = Brushes.Gray;
                }
                logger.Debug("Clicked BSSID row is - " + selectedRow.BSSID + " checked = " + selectedRow.IsChecked);
                selectedRow.BarFillColor = new SolidColorBrush(Color.FromRgb(10, 122, 255));
                if (selectedRow.IsChecked)
                {
                    var recentfillBrush = new SolidColorBrush(selectedRow.BkColor.Color);
                    recentfillBrush.Opacity = 0.4;
                    selectedRow.FillColor = recentfillBrush;
                }
                else
                {
                    selectedRow.FillColor = Brushes.Transparent;
                }

                ScanResultsViewModel.Instance.SelectedNetworkChanged(selectedRow);
                MainWindowViewModel.Instance.SelectedNetwork = selectedRow;
                lastClickedResult = selectedRow;
            }
        }



        private void scanResultsGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RowSlectionChanged();
        }

        private void scanResultsGrid_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Up and Down re-run the selection styling; other navigation keys such as Page
            // Down do not.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                RowSlectionChanged();
            }
        }

        /// <summary>
        /// Writes a CSV file. All builds one line per realized row from the cell text, in Columns
        /// order, after a header line made from the same column headers. It quotes non-empty Vendor
        /// and BSSID Note values and leaves out columns with empty headers. Displayed and Selected
        /// instead copy the grid cells with headers to the clipboard, read back the CSV format,
        /// strip a leading comma from each line, write the file and clear the clipboard.
        /// </summary>
        public void SaveAsCSVAtLocation(string fileLocation, CSVExportTypeOptions exportType)
        {
            if (exportType == CSVExportTypeOptions.All)
            {
                var headers = new List<string>();
                var rowValues = new List<string>();
                // GetRow scrolls a virtualized row into view, so every row is written.
                for (int i = 0; i < scanResultsGrid.Items.Count; i++)
                {
                    DataGridRow row = GetRow(i);
                    if (row != null)
                    {
                        var rowValue = new List<string>();
                        foreach (var colHeader in scanResultsGrid.Columns)
                        {
                            if (!string.IsNullOrEmpty(colHeader.Header?.ToString() ?? ""))
                            {
                                // GetCell takes the column's place in the Columns collection, the order the
                                // headers follow, not its display position.
                                var cell = GetCell(i, scanResultsGrid.Columns.IndexOf(colHeader));

                                // A missing cell keeps N/A, so every line has one field per
                                // written header.
                                string colValue = "N/A";
                                var colValueParam = colHeader.Header?.ToString() ?? "";
                                if (cell != null)
                                {
                                    var colValueTxt = cell.Content as TextBlock;
                                    if (colValueTxt != null)
                                    {
                                        colValue = colValueTxt.Text;
                                        if (!string.IsNullOrEmpty(colValue) &&
                                            ("Vendor".Equals(colValueParam) ||
                                             "BSSID Note".Equals(colValueParam)))
                                        {
                                            colValue = "\"" + colValue + "\"";
                                        }
                                    }
                                    else
                                    {
                                        colValue = "N/A";
                                    }
                                }

                                rowValue.Add(colValue);
                                // Headers are collected during the row walk, and the Contains
                                // check adds each header text only once; with zero items the file
                                // is written empty.
                                if (!headers.Contains(colHeader.Header?.ToString() ?? ""))
                                {
                                    headers.Add(colHeader.Header?.ToString() ?? "");
                                }
                            }
                        }

                        rowValues.Add(string.Join(",", rowValue));
                    }
                }

                rowValues.Insert(0, string.Join(",", headers));
                // The file is overwritten, and the header line comes first.
                File.WriteAllText(fileLocation, string.Join("\n", rowValues), Encoding.UTF8);
            }
            else
            {
                string scanGridResult = "";
                if (exportType == CSVExportTypeOptions.Displayed)
                {
                    // Selecting every cell makes the copy include all rows; UnselectAllCells
                    // afterwards also removes any cell selection the user had before.
                    scanResultsGrid.SelectAllCells();
                    scanResultsGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
                    ApplicationCommands.Copy.Execute(null, scanResultsGrid);
                    scanResultsGrid.UnselectAllCells();
                    // The copy command places several formats on the clipboard, and only the
                    // comma-separated one is read back here.
                    scanGridResult = (string)Clipboard.GetData(DataFormats.CommaSeparatedValue);
                }
                else if (exportType == CSVExportTypeOptions.Selected)
                {
                    // Copies only the current selection, so an empty selection produces an empty
                    // file.
                    scanResultsGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
                    ApplicationCommands.Copy.Execute(null, scanResultsGrid);
                    scanGridResult = (string)Clipboard.GetData(DataFormats.CommaSeparatedValue);
                }

                //Remove leading comma from each line (nothing copied, e.g. no selection, gives null)
                var txtLines = (scanGridResult ?? "").Split('\n');
                var newTxt = new List<string>();
                foreach (var line in txtLines)
                {
                    var dl = line;
                    // One leading comma is removed per line; for example ",SSID,BSSID" becomes
                    // "SSID,BSSID".
                    if (line.StartsWith(","))
                    {
                        dl = line.Remove(0, 1);
                    }
                    newTxt.Add(dl);
                }
                File.WriteAllText(fileLocation, string.Join("\n", newTxt), Encoding.UTF8);
                //Clear clipboard
                Clipboard.Clear();
            }
        }

        /// <summary>
        /// Returns the cell at a row index and at a column's index in Columns. The row is realized
        /// through GetRow, and if the cell container is missing the cell is scrolled into view and
        /// looked up once more. Returns null when the row cannot be produced, and the cell can
        /// still be null after the retry.
        /// </summary>
        public DataGridCell GetCell(int row, int column)
        {
            DataGridRow rowContainer = GetRow(row);

            if (rowContainer != null)
            {
                DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);

                // try to get the cell but it may possibly be virtualized
                DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                if (cell == null)
                {
                    // now try to bring into view and retreive the cell
                    scanResultsGrid.ScrollIntoView(rowContainer, scanResultsGrid.Columns[column]);
                    cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                }
                return cell;
            }
            return null;
        }

        /// <summary>
        /// If no container exists for the row, layout is updated, the item is scrolled into view,
        /// and the lookup is tried once more; the result can still be null. The index must be valid
        /// for Items, or Items[index] throws. The scroll moves the user's view.
        /// </summary>
        public DataGridRow GetRow(int index)
        {
            DataGridRow row = (DataGridRow)scanResultsGrid.ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                // may be virtualized, bring into view and try again
                scanResultsGrid.UpdateLayout();
                scanResultsGrid.ScrollIntoView(scanResultsGrid.Items[index]);
                row = (DataGridRow)scanResultsGrid.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first descendant of type T. Each
        /// child is tested before its own subtree is searched, and the method returns default(T),
        /// which is null, when no match exists.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Saves one displayIndex,width,sortIndex string per column and persists the settings. The
        /// sort key is the same constant for every column, and OrderBy is stable, so strings follow
        /// Columns order; this is how string n maps back to Columns[n] on restore. Width is the
        /// DataGridLength's text, for example "Auto" or "87.5".
        /// </summary>
        private void SaveColumnDisplayIndex()
        {
            var cols = scanResultsGrid.Columns.OrderBy(a => "DisplayIndex");
            var stringCollection = new System.Collections.Specialized.StringCollection();
            var saveCollection = new System.Collections.Specialized.StringCollection();
            var sortIndex = 0;
            foreach (var col in cols)
            {
                var str = string.Format("{0},{1},{2}", col.DisplayIndex, col.Width, sortIndex++);
                stringCollection.Add(str);
            }
            Properties.Settings.Default.ScanGridColumnViewProps = stringCollection;
            Properties.Settings.Default.Save();
            logger.Debug("Column details saved...");
        }


        private void scanResultsGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // On first load with no saved layout, the XAML defaults are stored so that the restore
            // below has strings to read.
            if (Properties.Settings.Default.ScanGridColumnViewProps == null)
            {
                SaveColumnDisplayIndex();
            }

            SetupScanColumnsVisibility();
        }

        /// <summary>
        /// Each reorder stops the pending timer and starts a new one-shot timer of three seconds,
        /// so dragging a column across several positions results in a single save. Elapsed runs on
        /// a thread-pool thread, so the save is sent to the UI thread, where the column properties
        /// can be read.
        /// </summary>
        private void scanResultsGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            if (this._delayTimer != null) { this._delayTimer.Stop(); }
            this._delayTimer = new System.Timers.Timer();
            this._delayTimer.Interval = 3000;
            this._delayTimer.AutoReset = false;
            this._delayTimer.Elapsed +=
                    (object s, System.Timers.ElapsedEventArgs args) =>
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            SaveColumnDisplayIndex();
                        }));
                    };
            this._delayTimer.Start();
        }

        /// <summary>
        /// No work is done on drag completion; saving is driven by ColumnDisplayIndexChanged.
        /// </summary>
        private void scanResultsGrid_ColumnHeaderDragCompleted(object sender, DragCompletedEventArgs e)
        {

        }

        private void scanResultsGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
        }
    }
}
