/*
 * Code-behind for a window that lists speed-test results in a data grid and offers copy commands
 * on that grid. SetupScanColumnsVisibility reads per-column visibility settings from the database
 * and applies them to the grid. A right-button release records which cell and row were hit. The
 * context-menu opening handler then relabels the cell-copy item from that cell's header, and the
 * menu click handler uses the same cell and row to copy one value, one row, or the whole grid to
 * the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WiFiScanner.Classes.Database;
using WiFiScanner.Classes.Utils;
using WiFiScanner.UIComponents;

namespace WiFiScanner.ScanTab.SpeedTestView
{
    /// <summary>
    /// Interaction logic for SpeedTestResultsWindow.xaml
    /// </summary>
    public partial class SpeedTestResultsWindow
    {
        /// <summary>
        /// Cell and row under the last right-click, or null when the click landed outside a cell;
        /// set by the mouse handler and read by both context-menu handlers.
        /// </summary>
        private DataGridCell clickedCellOnRightMouseDown;
        private DataGridRow clickedRowOnRightMouseDown;

        public SpeedTestResultsWindow()
        {
            InitializeComponent();
        }

        public void SetupScanColumnsVisibility()
        {
            // A fresh DBUtils is opened for this single read and cleaned up before the grid is
            // touched.
            DBUtils Utils = new DBUtils(CommonApplicationData.Instance.DatabaseFilePath);
            Dictionary<string, bool> SpeedTestColumnVisbleSettings = Utils.GetColumnSettings(isForSpeedTest: true);
            Utils.PerformCleanup();

            foreach (var item in SpeedTestResultDataGrid.Columns)
            {
                // Columns without a header keep whatever visibility they already have.
                if (item.Header == null)
                {
                    continue;
                }

                // Settings are keyed by the name DataGridUtil gives each column, not by its header
                // text.
                var name = DataGridUtil.GetName(item);
                if (SpeedTestColumnVisbleSettings.ContainsKey(name) == true)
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
                    // A column with no saved setting is shown by default.
                    item.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// The menu item's Tag selects the action: "0" copies the clicked cell, "1" copies the
        /// clicked row's visible values comma-joined, "2" copies them one per line as "Header:
        /// value", and "3" copies the whole grid as CSV.
        /// </summary>
        private void SpeedTestDataGgridContext_Click(object sender, RoutedEventArgs e)
        {
            MenuItem senderMenuItem = sender as MenuItem;
            string csvString = "";
            string message = "";
            // An empty grid makes every menu action do nothing.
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

                // Copies the text of the TextBlock the cell displays.
                Clipboard.SetText((clickedCellOnRightMouseDown.Content as TextBlock).Text);
                message = clickedCellOnRightMouseDown.Column.Header.ToString() + " copied.";
                return;
            }

            List<string> propsLists = new List<string>();

            bool withHeaders = false;
            string delimiter = ",";
            if (tag.Equals("1") || tag.Equals("2"))//copy all columns
            {
                if (tag.Equals("1"))
                {
                    message = "Copied column values.";
                }
                else if (tag.Equals("2"))
                {
                    message = "Copied column values with header.";
                    withHeaders = true;
                    // With headers, each value goes on its own line, e.g. "Download: 95" then
                    // "Upload: 20"; without headers the row becomes "95,20".
                    delimiter = "\n";
                }

                foreach (var column in SpeedTestResultDataGrid.Columns)
                {
                    // Headerless and non-visible columns are left out, so the copied row matches
                    // the columns on screen.
                    if (column.Header == null || string.IsNullOrEmpty(column.Header.ToString()))
                    {
                        continue;
                    }

                    if (column.Visibility != Visibility.Visible)
                    {
                        continue;
                    }

                    // Columns are visited in the Columns collection order, and a cell that is not
                    // a TextBlock is copied as "N/A".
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
                // Selecting every cell and running Copy with IncludeHeader makes the grid place
                // its contents on the clipboard; the CSV form is then read back and set again as
                // plain text.
                SpeedTestResultDataGrid.SelectAllCells();
                SpeedTestResultDataGrid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
                ApplicationCommands.Copy.Execute(null, SpeedTestResultDataGrid);
                // The selection is cleared afterwards, not restored to what it was before the
                // copy.
                SpeedTestResultDataGrid.UnselectAllCells();
                csvString = (string)Clipboard.GetData(DataFormats.CommaSeparatedValue);
            }

            // Only the "3" path fills csvString, so any other tag leaves the clipboard as it is.
            if (string.IsNullOrEmpty(csvString) == false)
            {
                Clipboard.SetText(csvString);
            }
        }

        private void SpeedTestResultDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var dep = (DependencyObject)e.OriginalSource;

            // Walks up from the clicked element to its cell. Clicks outside a cell clear both
            // fields.
            while ((dep != null) && !(dep is DataGridCell))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep == null)
            {
                clickedCellOnRightMouseDown = null;
                clickedRowOnRightMouseDown = null;
                return;
            }

            // The cell is kept, and the walk continues from it up to the row that holds it.
            clickedCellOnRightMouseDown = dep as DataGridCell;

            while ((dep != null) && !(dep is DataGridRow))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            clickedRowOnRightMouseDown = dep as DataGridRow;
        }

        private void SpeedTestResultDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ContextMenu ctxMenu = SpeedTestResultDataGrid.ContextMenu;
            if (ctxMenu == null)
            {
                return;
            }

            // With no recorded cell, the menu keeps its previous labels.
            if (clickedCellOnRightMouseDown == null)
            {
                return;
            }

            // The foreach casts every item to MenuItem, so the menu must contain only MenuItems.
            foreach (MenuItem item in ctxMenu.Items)
            {
                if ("cellDataContextMenuItem".Equals(item.Name))
                {
                    // For example, a cell in a "Ping" column relabels the item "Copy Ping".
                    item.Header = "Copy " + clickedCellOnRightMouseDown.Column.Header.ToString();
                    break;
                }
            }

        }
    }
}
