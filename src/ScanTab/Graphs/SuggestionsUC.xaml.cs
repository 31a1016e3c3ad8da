/*
 * Code-behind for a suggestions view bound to the shared ScanResultsViewModel singleton. It
 * highlights one clicked border at a time and reapplies the view model's suggestion filter when
 * the category or priority drop-down closes. It copies either every detected alert or the grid's
 * selected one to the clipboard as text with HTML stripped, and reports the result through the
 * main window's flyout.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using WiFiScanner.Classes.Database.entity;
using WiFiScanner.Classes.models;
using WiFiScanner.ScanTab.ScanGridView;

namespace WiFiScanner.ScanTab.Graphs
{
    /// <summary>
    /// Interaction logic for SuggestionsUC.xaml
    /// </summary>
    public partial class SuggestionsUC : UserControl
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SuggestionsUC));

        /// <summary>
        /// Border currently drawn with the highlight brush; null until the first click.
        /// </summary>
        private Border lastSelectedBorderControl = null;
        private SolidColorBrush borderBrush;

        public SuggestionsUC()
        {
            InitializeComponent();
            this.DataContext = ScanResultsViewModel.Instance;
            // Highlight colour built once from RGB (10, 122, 255) and reused for every selection.
            borderBrush = new SolidColorBrush(Color.FromRgb(Convert.ToByte(10), Convert.ToByte(122), Convert.ToByte(255)));
        }

        private void WrapperBorderControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clearing the previous border first keeps at most one border highlighted.
            if (lastSelectedBorderControl != null)
            {
                lastSelectedBorderControl.BorderBrush = Brushes.Transparent;
            }

            lastSelectedBorderControl = sender as Border;
            lastSelectedBorderControl.BorderBrush = borderBrush;
        }

        private void prioritiesCB_DropDownClosed(object sender, EventArgs e)
        {
            if (prioritiesCB.SelectedItem != null)
            {
                // Uses the category combo's current text together with the chosen priority's Name.
                ScanResultsViewModel.Instance.FilterSuggestionsFor(categoriesCB.Text, (prioritiesCB.SelectedItem as Priority).Name);
            }
        }

        private void categoriesCB_DropDownClosed(object sender, EventArgs e)
        {
            string category = "All";
            string priority = "All";

            // Category falls back to "All" when the combo has no text.
            if (categoriesCB.Text != null)
            {
                category = categoriesCB.Text;
            }

            // The filter is reapplied only when a priority is selected; otherwise closing the
            // category drop-down changes nothing.
            if (prioritiesCB.SelectedItem != null)
            {
                priority = (prioritiesCB.SelectedItem as Priority).Name;
                ScanResultsViewModel.Instance.FilterSuggestionsFor(category, priority);
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }

        private void SuggestionGridContextMenu_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            var onlySelected = (string)mi.Tag;
            // A menu item tagged "All" copies every alert; any other tag copies only the selected
            // row.
            CopySuggestions("All".Equals(onlySelected) ? true : false);
        }

        private void CopySuggestions(bool copyAllSuggestions)
        {
            try
            {
                List<WFSAlert> selectedAlerts = new List<WFSAlert>();
                if (copyAllSuggestions)
                {
                    selectedAlerts = new List<WFSAlert>(ScanResultsViewModel.Instance.DetectedAlertsAP);
                }
                else
                {
                    // Reads the alert from DetectedAlertsAP at the grid's selected index, so grid
                    // rows must follow that collection's order; -1 means no row is selected and
                    // nothing is added.
                    int selectedIndex = AlertsDataGrid.SelectedIndex;
                    if (selectedIndex != -1)
                    {
                        WFSAlert wFSAlert = ScanResultsViewModel.Instance.DetectedAlertsAP[selectedIndex];
                        selectedAlerts.Add(wFSAlert);
                    }
                }

                var sb = "";
                foreach (WFSAlert alert in selectedAlerts)
                {
                    string str = alert.ToString();
                    // If stripping fails, the error is logged and the unstripped ToString text is
                    // copied instead.
                    try
                    {
                        str = WFSUtils.StripHTML(str);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e.ToString());
                    }
                    // Each alert is followed by a blank line, so alerts stay separated when
                    // pasted.
                    sb = sb + str + Environment.NewLine + Environment.NewLine;
                }

                // Empty text, from no selection or no alerts, leaves the clipboard unchanged and
                // shows no flyout.
                if (!string.IsNullOrEmpty(sb))
                {
                    Clipboard.SetText(sb);
                    MainWindowViewModel.Instance.ShowFlyout("Suggestions copied to Clipboard.", FlyoutMessageType.Success, 3);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                MainWindowViewModel.Instance.ShowFlyout("Suggestions could not be copied to Clipboard. Please try again.", FlyoutMessageType.Error, 3);
            }
        }
    }
}
