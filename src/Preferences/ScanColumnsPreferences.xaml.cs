/*
 * Syncs column visibility settings between the database and the checkboxes held in six stack
 * panels, matching each checkbox by its Name. On construction, and whenever UpdateColumnsState is
 * called, the stored values are read and applied to the checkboxes. Saving walks the same panels,
 * writes back the state of every named checkbox and asks the scan grid to reapply column
 * visibility.
 */
using log4net;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WiFiScanner.Classes.Database;
using WiFiScanner.Classes.Utils;

namespace WiFiScanner.Preferences
{
    /// <summary>
    /// Interaction logic for ScanColumnsPreferences.xaml
    /// </summary>
    public partial class ScanColumnsPreferences : UserControl
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ScanColumnsPreferences));
        public ScanColumnsPreferences()
        {
            InitializeComponent();
            UpdateColumnsState();
        }
        public void UpdateColumnsState ()
        {
            
            // Get the values from the DB
            DBUtils dBUtils = new DBUtils(CommonApplicationData.Instance.DatabaseFilePath);
            var settings = dBUtils.GetColumnSettings(false);
            // The save handler lists the same six panels, so a checkbox placed in any other panel
            // is neither loaded nor saved.
            List<StackPanel> panelsList = new List<StackPanel>();
            panelsList.Add(ColumnsContrainerStack_1);
            panelsList.Add(ColumnsContrainerStack_2);
            panelsList.Add(ColumnsContrainerStack_3);
            panelsList.Add(ColumnsContrainerStack_4);
            panelsList.Add(ColumnsContrainerStack_5);
            panelsList.Add(ColumnsContrainerStack_6);

 
            foreach (var panel in panelsList)
            {
                foreach (var c in panel.Children)
                {
                    if (c is CheckBox)
                    {
                        CheckBox checkBox = c as CheckBox;
                        // A checkbox with no stored entry is shown unchecked instead of keeping
                        // its XAML default.
                        if(settings.ContainsKey(checkBox.Name))
                        {
                            checkBox.IsChecked = settings[checkBox.Name];
                        }
                        else
                        {
                            checkBox.IsChecked = false;
                        }
                    }
                }
            }
            logger.Debug("Updated scan columns preferences...");
            dBUtils.PerformCleanup();
        }

        private void SaveScanColumnSettings_ButtonClick(object sender, RoutedEventArgs e)
        {
            Dictionary<string, bool> saveData = new Dictionary<string, bool>();

            List<StackPanel> panels = new List<StackPanel>();
            panels.Add(ColumnsContrainerStack_1);
            panels.Add(ColumnsContrainerStack_2);
            panels.Add(ColumnsContrainerStack_3);
            panels.Add(ColumnsContrainerStack_4);
            panels.Add(ColumnsContrainerStack_5);
            panels.Add(ColumnsContrainerStack_6);
            foreach(var panel in panels)
            {
                foreach(var c in panel.Children)
                {
                    if (c is CheckBox)
                    {
                        CheckBox checkBox = c as CheckBox;
                        // An unnamed checkbox could never be matched on load, so it is skipped;
                        // GetValueOrDefault turns an indeterminate (null) state into false.
                        if(!string.IsNullOrEmpty(checkBox.Name))
                        {
                            saveData.Add(checkBox.Name, checkBox.IsChecked.GetValueOrDefault());
                        }
                        
                    }
                }
            }

            DBUtils dBUtils = new DBUtils(CommonApplicationData.Instance.DatabaseFilePath);
            dBUtils.SaveColumnSettings(saveData);
            dBUtils.PerformCleanup();

            // Applies the newly saved choices to the scan grid view.
            MainWindowViewModel.Instance.ScanGridView.SetupScanColumnsVisibility();
        }
    }
}
