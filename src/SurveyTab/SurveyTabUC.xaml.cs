/*
 * Code-behind for the survey tab. It passes clicks, grid selections and context-menu commands from
 * the XAML to the shared SurveyTabViewModel singleton and to the embedded SurveyComposerUC, which
 * draws projects, markers, lines and heatmaps. Project commands (import, create, edit, save-as,
 * export, delete, clear) use file pickers, MahApps dialogs and MainWindowViewModel flyouts. Each
 * heatmap request builds a string-keyed criteria dictionary and sends it to the composer with a
 * type name: "bssid", "ssid" or "connected". LastHeatmapMode is the state shared by the frequency
 * radio buttons, the BSSID request and the view model's selection refresh.
 */
using log4net;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WiFiScanner.Classes.Database.entity.survey;
using WiFiScanner.Classes.Helpers;
using WiFiScanner.ScanTab;
using WiFiScanner.SurveyTab;

namespace WiFiScanner.SurveyTab
{
    /// <summary>
    /// Interaction logic for SurveyTabUC.xaml
    /// </summary>
    public partial class SurveyTabUC : UserControl
    {

        /// <summary>
        /// Set from outside. The WiFiSurvey branch of the mode handler dereferences it without a
        /// null check, so it must be assigned before the composer can change mode.
        /// </summary>
        public ScanTabContainer ScanTabReference { get; internal set; }
        private static readonly ILog logger = LogManager.GetLogger(typeof(SurveyTabUC));
        /// <summary>
        /// Holds at most one project settings window. CreateProjectWindow_Closed sets it back to
        /// null, so the next open builds a fresh window with a fresh title.
        /// </summary>
        private CreateProjectWindow CreateProjectWindow;
        /// <summary>
        /// The Tag of the last frequency radio button clicked, starting at "3". It is sent as the
        /// "frequency" criterion for BSSID heatmaps and passed to HeatmapTypeSelectionChanged.
        /// </summary>
        private string LastHeatmapMode = "3";

        private SurveyTabViewModel vm;

        public SurveyTabUC()
        {
            InitializeComponent();
            // DataContext and vm are the same singleton instance, so XAML bindings and this code
            // read and write the same state.
            DataContext = SurveyTabViewModel.Instance;
            Loaded += SurveyTabUC_Loaded;
            vm = SurveyTabViewModel.Instance;
        }

        private void SurveyTabUC_Loaded(object sender, RoutedEventArgs e)
        {
            // The composer's events are subscribed here rather than in the constructor, once the
            // control has raised Loaded.
            SurveyComposerUC.ZoomBorderUI.DidReceiveMouseDownOnFloorPlanEvent += ZoomBorderUI_DidReceiveMouseDownOnFloorPlanEvent;
            SurveyComposerUC.SurveyModeChangedEvent += SurveyComposerUC_SurveyModeChangedEvent;
        }

        /// <summary>
        /// WiFiSurvey stops the scan tab's scan by calling its stop handler with null arguments.
        /// HeatMap switches to tab 1 (connected SSID). Every mode other than HeatMap resets to tab
        /// 0 and shows SurvayLineNames. In both cases heatmapTypeRadioButton_Click runs with a null
        /// sender, so the label falls back to 2.4 GHz and the view model is refreshed with the
        /// current LastHeatmapMode.
        /// </summary>
        private void SurveyComposerUC_SurveyModeChangedEvent(SurveyProjectMode mode)
        {
            if (mode == SurveyProjectMode.WiFiSurvey)
            {
                ScanTabReference.scanTabTopView.buttonStopScan_Click(null, null);
            }
            else if (mode == SurveyProjectMode.HeatMap)
            {
                HeatmapTypeTabControl.SelectedIndex = 1;
                HeatmapTypeTabControl.SelectedItem = ByConnectedSSIDTabItem;
                heatmapTypeRadioButton_Click(null, null);
            }

            if (mode != SurveyProjectMode.HeatMap)
            {
                HeatmapTypeTabControl.SelectedIndex = 0;
                HeatmapTypeTabControl.SelectedItem = SurvayLineNames;
                SurvayLineNames.Visibility = Visibility.Visible;
                heatmapTypeRadioButton_Click(null, null);
            }

        }

        private void ZoomBorderUI_DidReceiveMouseDownOnFloorPlanEvent(Point point, double zoomLevel)
        {
        }

        #region "Manage Projects 
        #region Import     
        private void ImportPorjectButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A null or empty path means the picker was canceled.
            string fileName = WFSUtils.GetSurveyProjectFilePathForImport();
            if (string.IsNullOrEmpty(fileName))
            {
                logger.Debug("User canceled the survey project import...");
                return;
            }

            logger.Debug("Importing survey project from path - " + fileName);

            // The import runs in a continuation after a 10 ms delay, off the UI thread. The flyout
            // and the project list change are then marshalled back through Dispatcher.Invoke
            // because they touch UI-bound state.
            Task.Delay(10).ContinueWith((t) =>
            {
                ProjectModel pm = SurveyDBHelper.Instance.ImportSurveyProject(fileName);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // A null ProjectModel is how ImportSurveyProject reports failure here.
                    if (pm != null)
                    {
                        MainWindowViewModel.Instance.ShowFlyout("Project imported successfully.", 2, 3);
                        SurveyTabViewModel.Instance.AddImportedProjectToList(pm);
                    }
                    else
                    {
                        MainWindowViewModel.Instance.ShowFlyout("Unable to import the project, please try again.", 0, 3);
                    }
                });
            });
        }
        #endregion

        #region "Create Project"       
        private void CreateNewPorjectButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A blank model is passed. OpenProjectSettingsWindow picks the "create" or "edit"
            // title from this model's Id.
            OpenProjectSettingsWindow(new ProjectModel());
        }

        private void CreateProjectWindow_Closed(object sender, System.EventArgs e)
        {
            CreateProjectWindow = null;
        }
        #endregion

        private void EditProjectButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var obj = (MahApps.Metro.IconPacks.PackIconMaterial)sender;
            // Marking the event handled stops the mouse-up from bubbling to the parent row. The
            // Tag carries that row's ProjectModel.
            e.Handled = true;
            if (obj.Tag != null)
            {
                OpenProjectSettingsWindow((ProjectModel)obj.Tag);
            }
        }

        private bool lineEditable = true;
        private void EditLineButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            lineEditable = false;
        }

        private void ProjectsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, for example after the list is cleared,
            // and then nothing is loaded. Otherwise the view model loads first and the composer is
            // notified after, the same order ClearProjectButton_MouseUp uses.
            int index = ProjectsDataGrid.SelectedIndex;
            if (index < 0)
            {
                return;
            }
            SurveyTabViewModel.Instance.LoadProjectAtIndex(index);
            SurveyComposerUC.ProjectSelectionChanged();
        }

        /// <summary>
        /// Reuses the existing window if there is one. The title is set only when the window is
        /// created, so an already-open window keeps its title. The Owner is reassigned on every
        /// call.
        /// </summary>
        private void OpenProjectSettingsWindow(ProjectModel pm)
        {
            if (CreateProjectWindow == null)
            {
                CreateProjectWindow = new CreateProjectWindow();
                CreateProjectWindow.Closed += CreateProjectWindow_Closed;

                // For example, a model with Id -1 gets "Create a New Project", and a project with
                // Id 7 gets "Edit Project".
                if (pm == null || pm.Id == -1)
                {
                    CreateProjectWindow.Title = "Create a New Project";
                }
                else
                {
                    CreateProjectWindow.Title = "Edit Project";
                }
            }
            CreateProjectWindow.Owner = Application.Current.MainWindow;

            // If the window is already visible, it is only brought to the front and pm is not
            // applied. Otherwise SetProject runs before ShowDialog, which blocks until the window
            // closes.
            if (CreateProjectWindow.IsVisible)
            {
                CreateProjectWindow.Activate();
            }
            else
            {
                CreateProjectWindow.ShowActivated = true;
                logger.Debug("Presented and added project");
                CreateProjectWindow.SetProject(pm);
                CreateProjectWindow.ShowDialog();
            }
        }
        #endregion

        #region "Heatmap by BSSID"
        private void BssIDDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event. Handling it here keeps this grid's
            // selection from reaching HeatmapTypeTabControl_SelectionChanged on the enclosing
            // TabControl.
            e.Handled = true;
            // A calibration of zero or less blocks the heatmap: a flyout is shown and nothing is
            // generated.
            if (vm.Project.Calibration <= 0)
            {
                MainWindowViewModel.Instance.ShowFlyout("Please set project calibration.", 0, 5);
                return;
            }

            if (BssIDDataGrid.SelectedItem != null)
            {
                WiFiSurveyPointScanData scanInfo = BssIDDataGrid.SelectedItem as WiFiSurveyPointScanData;
                logger.Debug("User selected to generate Heatmap using: " + scanInfo.BSSID + " for SSID: " + scanInfo.SSID);
                Dictionary<String, String> criteria = new Dictionary<string, string>();
                criteria["bssid"] = scanInfo.BSSID;
                // For example, after the radio button tagged "5" is clicked, the criteria are
                // bssid plus frequency "5". Before any click, the frequency is "3".
                criteria["frequency"] = LastHeatmapMode;
                SurveyComposerUC.GenerateHeatmapOfTypeWithCriteria("bssid", criteria);
            }
        }
        #endregion

        #region "Delete and Clear Project, Heatmap Frequency"
        private void DeleteProjectButton_MouseUp(ProjectModel pm)
        {
            MetroDialogSettings s = new MetroDialogSettings();
            s.AffirmativeButtonText = "Yes";
            s.NegativeButtonText = "No";
            // ShowModalMessageExternal blocks until the user answers. Only Affirmative ("Yes")
            // continues.
            var result = DialogManager.ShowModalMessageExternal((MahApps.Metro.Controls.MetroWindow)Application.Current.MainWindow, "Alert!", "Are you sure you want to delete the project " + pm.Name.Trim() + "?",
                                                             MessageDialogStyle.AffirmativeAndNegative, s);
            if (result == MessageDialogResult.Affirmative)
            {
                // The project of the menu that was used, which need not be the selected row.
                int index = ProjectsDataGrid.Items.IndexOf(pm);
                // IndexOf returns -1 when the project is not in the grid's items, and then nothing
                // is deleted.
                logger.Debug("Project selected change to: " + index);
                if (index < 0)
                {
                    return;
                }

                // The composer drops the displayed project before the view model removes it at
                // that index.
                SurveyComposerUC.ClearExistingProject();
                SurveyTabViewModel.Instance.DeleteProject(index);
            }
        }



        private void ClearProjectButton_MouseUp(ProjectModel pm)
        {
            MetroDialogSettings s = new MetroDialogSettings();
            s.AffirmativeButtonText = "Yes";
            s.NegativeButtonText = "No";
            // Same confirmation pattern as delete, but the project stays in the list and only its
            // contents are cleared.
            var result = DialogManager.ShowModalMessageExternal((MahApps.Metro.Controls.MetroWindow)Application.Current.MainWindow, "Alert!", "Are you sure you want to remove everything from the project? This will delete all markers, survey paths, boundary, speed test etc?",
                                                             MessageDialogStyle.AffirmativeAndNegative, s);
            if (result == MessageDialogResult.Affirmative)
            {
                // The project of the menu that was used, which need not be the selected row.
                int index = ProjectsDataGrid.Items.IndexOf(pm);
                logger.Debug("Project selected change to: " + index);
                if (index < 0)
                {
                    return;
                }

                // After clearing, the same index is reloaded so the view model holds the emptied
                // project. The composer then redraws it.
                SurveyTabViewModel.Instance.ClearProjectData(index);
                SurveyTabViewModel.Instance.LoadProjectAtIndex(index);
                SurveyComposerUC.ProjectSelectionChanged();
            }
        }

        /// <summary>
        /// With a radio button as sender, its Tag becomes LastHeatmapMode, and the label shows the
        /// Tag, except "2", which is shown as "2.4". For example, Tag "2" gives "Selected 2.4 GHz
        /// BSSID/SSID" with mode "2", and Tag "5" gives "Selected 5 GHz BSSID/SSID". With a null
        /// sender, the label always says 2.4. LastHeatmapMode is kept unless it is empty, in which
        /// case it is reset to "3" and the 2.4 GHz button is checked.
        /// </summary>
        private void heatmapTypeRadioButton_Click(object sender, RoutedEventArgs e)
        {
            var rbutton = sender as RadioButton;
            var freqVal = "2.4";
            if (rbutton != null)
            {
                var tag = (string)rbutton.Tag;
                if ("2".Equals(tag))
                {
                    freqVal = "2.4";
                }
                else
                {
                    freqVal = tag;
                }
                LastHeatmapMode = tag;
            }
            else
            {
                if (string.IsNullOrEmpty(LastHeatmapMode))
                {
                    LastHeatmapMode = "3";
                    TwoPointFourGHzRadioButtonForHeatmap.IsChecked = true;
                }
            }

            heatmapTypeSelectionGridTitle.Content = "Selected " + freqVal + " GHz BSSID/SSID";
            // The view model is always refreshed, whether or not a radio button triggered the
            // call.
            SurveyTabViewModel.Instance.HeatmapTypeSelectionChanged(LastHeatmapMode);
        }
        #endregion

        #region "Heatmap by Connected SSID"
        private void HeatmapByConnectedSSIDButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            logger.Debug("User selected to generate Heatmap using Connected SSID...");

            // The values are "True" or "False" from concatenating bool?. A null IsChecked becomes
            // "". Keys "2", "5" and "6" are the three band checkboxes.
            Dictionary<String, String> criteria = new Dictionary<string, string>();
            criteria["2"] = "" + ConnSSIDTwoPointFourCheckBox.IsChecked;
            criteria["5"] = "" + ConnSSIDFiveCheckBox.IsChecked;
            criteria["6"] = "" + ConnSSIDSixCheckBox.IsChecked;
            // Only an explicit false on all three boxes blocks the request. An indeterminate
            // (null) box lets it through.
            if (ConnSSIDTwoPointFourCheckBox.IsChecked == false && ConnSSIDFiveCheckBox.IsChecked == false && ConnSSIDSixCheckBox.IsChecked == false)
            {
                MainWindowViewModel.Instance.ShowFlyout("Please select frequency.", 0, 3);
                return;
            }
            SurveyComposerUC.GenerateHeatmapOfTypeWithCriteria("connected", criteria);

        }
        #endregion

        #region "Heatmap by SSID"
        /// <summary>
        /// The handler branches on the tab index. Tab 1 fetches the connected network details only
        /// while ConnectedNetwork is still null, so they are looked up once and then reused. Tab 2
        /// refreshes with LastHeatmapMode, and any other tab refreshes with "byssid".
        /// </summary>
        private void HeatmapTypeTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            if (HeatmapTypeTabControl.SelectedIndex == 1)
            {
                if (vm.ConnectedNetwork == null)
                {
                    vm.ConnectedNetwork = Classes.Utils.ConnectedNetwork.GetConnectedNetworkDetails();
                }
            }
            else if (HeatmapTypeTabControl.SelectedIndex == 2)
            {
                vm.HeatmapTypeSelectionChanged(LastHeatmapMode);
            }
            else
            {
                vm.HeatmapTypeSelectionChanged("byssid");

            }
        }

        /// <summary>
        /// Called from outside when the application's own tab changes. Both methods only pass the
        /// call on to the composer.
        /// </summary>
        public void HideHeatmapOnTabChange()
        {
            SurveyComposerUC.HideHeatmapOnTabChange();
        }

        public void ShowHeatmapOnTabSelection()
        {
            SurveyComposerUC.ShowHeatmapOnTabSelection();
        }

        private void SSIDDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            // Same calibration guard as the BSSID grid. Handling the event keeps this grid's
            // selection from bubbling to the tab control.
            if (vm.Project.Calibration <= 0)
            {
                MainWindowViewModel.Instance.ShowFlyout("Please set project calibration.", 0, 5);
                return;
            }
            if (SSIDDataGrid.SelectedItem != null)
            {
                WiFiSurveyPointScanData scanInfo = SSIDDataGrid.SelectedItem as WiFiSurveyPointScanData;
                logger.Debug("User selected to generate Heatmap using SSID: " + scanInfo.SSID);
                Dictionary<String, String> criteria = new Dictionary<string, string>();
                criteria["ssid"] = scanInfo.SSID;
                // The SSID criteria combine the selected SSID with the three band flags, in the
                // same "True"/"False" format as the connected-SSID request.
                criteria["2"] = "" + BySSIDTwoPointFourCheckBox.IsChecked;
                criteria["5"] = "" + BySSIDFiveCheckBox.IsChecked;
                criteria["6"] = "" + BySSIDSixCheckBox.IsChecked;
                if (BySSIDTwoPointFourCheckBox.IsChecked == false && BySSIDFiveCheckBox.IsChecked == false && BySSIDSixCheckBox.IsChecked == false)
                {
                    MainWindowViewModel.Instance.ShowFlyout("Please select frequency.", 0, 3);
                    return;
                }
                SurveyComposerUC.GenerateHeatmapOfTypeWithCriteria("ssid", criteria);
            }
        }

        #endregion

        private void ProjectMoreOptionsButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the button's context menu on a left click, which WPF otherwise opens only on
            // right click. Handling the event stops further processing of the click.
            e.Handled = true;
            Button button = sender as Button;
            button.ContextMenu.IsOpen = true;
            button.ContextMenu.PlacementTarget = button;
        }

        #region "Project Data Basic Operations"
        /// <summary>
        /// async void so the input dialog can be awaited from the menu click. ShowInputAsync
        /// returns null on cancel, which the empty check catches.
        /// </summary>
        private async void SaveProjectAs(ProjectModel pm)
        {
            MetroDialogSettings mset = new MetroDialogSettings();
            mset.AffirmativeButtonText = "Yes";
            mset.NegativeButtonText = "No";
            var backup = await DialogManager.ShowInputAsync((MahApps.Metro.Controls.MetroWindow)Application.Current.MainWindow, $"Save Project \"{pm.Name}\" as", "Enter name of the Project", mset);
            string dp = backup;
            if (!string.IsNullOrEmpty(dp))
            {
                // modifiedName keeps the name exactly as typed, without the appended extension,
                // for SaveAsProjectFromPath. For example, "Site A" is written as "Site A."
                // followed by the extension, while the name stays "Site A".
                string modifiedName = dp;
                if (!dp.EndsWith(WFSConstant.WIFI_SURVEY_EXTENSION))
                {
                    dp = dp + "." + WFSConstant.WIFI_SURVEY_EXTENSION;
                }
                try
                {
                    string path = System.IO.Path.Combine(Classes.Utils.CommonApplicationData.Instance.SurveyProjectsFolderPath, dp);
                    // Copies the project's database file byte for byte into the projects folder.
                    // File.WriteAllBytes replaces any existing file with the same name.
                    File.WriteAllBytes(path, File.ReadAllBytes(pm.DBFilePath));
                    SurveyTabViewModel.Instance.SaveAsProjectFromPath(path, modifiedName);
                }
                catch (Exception ex)
                {
                    // A name that is no valid file name, or a locked project file, ends here
                    // instead of escaping this async void method.
                    logger.Error(ex);
                    MainWindowViewModel.Instance.ShowFlyout("Unable to save the project, please try again.", 0, 3);
                }
            }
            else
            {
                logger.Debug("User canceled save as...");
            }
        }

        private void ExportProjectAs(ProjectModel pm)
        {
            // The picker returns null or empty on cancel. Otherwise the database file is copied
            // whole to the chosen path.
            string fileName = WFSUtils.GetExportWiFiSurveyFilePath(pm.Name);
            if (!String.IsNullOrEmpty(fileName))
            {
                try
                {
                    File.WriteAllBytes(fileName, File.ReadAllBytes(pm.DBFilePath));
                    MainWindowViewModel.Instance.ShowFlyout("Project exported successfully.", 2, 3);
                }
                catch (Exception ex)
                {
                    // A locked project or target file is reported, not thrown at the menu.
                    logger.Error(ex);
                    MainWindowViewModel.Instance.ShowFlyout("Unable to export the project, please try again.", 0, 3);
                }
            }
            else
            {
                logger.Debug("User canceled to export...");
            }
        }

        private void ProjectOptionsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            // The menu item's Tag holds the project of the row whose menu was opened. Its Name
            // selects the operation, and an unmatched Name does nothing.
            ProjectModel pm = menuItem.Tag as ProjectModel;
            if (pm == null)
            {
                return;
            }
            var operationName = menuItem.Name;
            switch (operationName)
            {
                case "Edit":
                    OpenProjectSettingsWindow(pm);
                    break;
                case "SaveAs":
                    SaveProjectAs(pm);
                    break;
                case "Export":
                    ExportProjectAs(pm);
                    break;
                case "Delete":
                    DeleteProjectButton_MouseUp(pm);
                    break;
                case "Clear":
                    ClearProjectButton_MouseUp(pm);
                    break;
            }
        }
        #endregion

        #region "Visibility Of Markers"
        /// <summary>
        /// The Tag maps to the marker type: "SpeedCB" gives SpeedTest, "WiFiCB" gives WiFi, and any
        /// other Tag gives WiFiLinePoint.
        /// </summary>
        private void MarkersVisibilityCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            var markerType = MarkerType.WiFiLinePoint;
            var txt = (sender as CheckBox).Tag as String;
            if ("SpeedCB".Equals(txt))
            {
                markerType = MarkerType.SpeedTest;
            }
            else if ("WiFiCB".Equals(txt))
            {
                markerType = MarkerType.WiFi;
            }
            // The checked state is not passed on. The unchecked handler sends the same type, so
            // the composer gets the same call either way.
            SurveyComposerUC.UpdateMarkersVisibility(markerType);
        }

        private void MarkersVisibilityCheckbox_UnChecked(object sender, RoutedEventArgs e)
        {
            var markerType = MarkerType.WiFiLinePoint;
            var txt = (sender as CheckBox).Tag as String;
            if ("SpeedCB".Equals(txt))
            {
                markerType = MarkerType.SpeedTest;
            }
            else if ("WiFiCB".Equals(txt))
            {
                markerType = MarkerType.WiFi;
            }
            SurveyComposerUC.UpdateMarkersVisibility(markerType);
        }
        #endregion

        #region "Line Action Operations"
        /// <summary>
        /// Leaving the box commits the edit: the box becomes read-only again, its text (empty text
        /// included) is written to the LineModel in its Tag, and Update is called on that model.
        /// </summary>
        private void LineNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var obj = sender as TextBox;
            obj.IsReadOnly = true;
            LineModel lineModel = (LineModel)(obj.Tag);
            lineModel.LineName = obj.Text;
            lineModel.Update();
        }

        /// <summary>
        /// A double-click is what unlocks editing. The caret moves to the end of the text with no
        /// selection.
        /// </summary>
        private void LineNameTextBox_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var obj = sender as TextBox;
            obj.IsReadOnly = false;
            obj.SelectedText = "";
            obj.CaretIndex = obj.Text.Length;
        }

        private void DeleteCompleteLineButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // e.Source is cast to the icon, and its Tag carries the row's LineModel. A null Tag
            // returns before any dialog is shown.
            MahApps.Metro.IconPacks.PackIconMaterial obj = e.Source as MahApps.Metro.IconPacks.PackIconMaterial;
            LineModel lineModel = (LineModel)(obj.Tag);
            if (lineModel == null)
            {
                return;
            }
            MetroDialogSettings s = new MetroDialogSettings();
            s.AffirmativeButtonText = "Yes";
            s.NegativeButtonText = "No";
            var result = DialogManager.ShowModalMessageExternal((MahApps.Metro.Controls.MetroWindow)Application.Current.MainWindow, "Alert!", "Are you sure you want to delete the complete Line? Once deleted can't be recovered.",
                                                             MessageDialogStyle.AffirmativeAndNegative, s);
            if (result == MessageDialogResult.Affirmative)
            {
                SurveyComposerUC.DeleteCompleteLine(lineModel);
            }
        }

        private void HideCompleteLineButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            MahApps.Metro.IconPacks.PackIconMaterial obj = e.Source as MahApps.Metro.IconPacks.PackIconMaterial;
            // The ?. makes a null Tag log an empty value instead of throwing, before the null
            // check below.
            logger.Debug("Line Visibility Button Clicked: " + obj.Tag?.ToString());
            LineModel lineModel = (LineModel)(obj.Tag);
            if (lineModel == null)
            {
                return;
            }
            SurveyComposerUC.ToggleLineVisibility(lineModel);
        }

        private void LineNameTextBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The line comes from the grid's SelectedIndex through the view model, not from the
            // sender's Tag. Hidden lines are skipped and are never highlighted.
            int index = LinesDataGrid.SelectedIndex;
            if (index < 0)
            {
                return;
            }
            LineModel lineModel = SurveyTabViewModel.Instance.getSelectedLine(index);
            if (lineModel.IsHidden)
            {
                return;
            }
            logger.Debug("LinesDataGrid Selected Changed : " + lineModel.LineName);
            SurveyComposerUC.HighlightSelectedLine(lineModel);
        }
        #endregion
    }
}
