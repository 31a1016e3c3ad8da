/*
 * Asks whether to save session data and records the answer in UserResponse. For a save it also
 * stores the chosen file path in SelectedFilePath. Each button sets the response and marks the
 * close as coming from a button before closing. OnClosing turns any other close into Cancel.
 * AskForSaveSessionData starts as the inverse of the stored ASK_FOR_SAVE_SESSION_DATA setting, and
 * a checkbox click writes the inverse of that field back.
 */
using log4net;
using System;
using System.ComponentModel;
using System.Windows;
using WiFiScanner.Classes.Database;

namespace WiFiScanner.UIComponents
{
    /// <summary>
    /// Interaction logic for SaveSessionWindow.xaml
    /// </summary>
    public partial class SaveSessionWindow : MahApps.Metro.Controls.MetroWindow
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SaveSessionWindow));
        private bool _AskForSaveSessionData;
        public SaveSessionDataResponse UserResponse { get; set; }
        public string SelectedFilePath { get; set; }
        private bool isCustomCloseButtonClicked = false;
        public bool AskForSaveSessionData
        {
            get
            {
                return this._AskForSaveSessionData;
            }
            set
            {
                this._AskForSaveSessionData = value;
            }
        }
        public SaveSessionWindow()
        {
            // The stored setting is inverted. Example: a stored "True" makes AskForSaveSessionData
            // false.
            this.AskForSaveSessionData = !Convert.ToBoolean(UserSettingsHelper.Instance.GetSettingsForKey(WFSConstant.ASK_FOR_SAVE_SESSION_DATA));
            InitializeComponent();
            this.DataContext = this;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            logger.Debug("Save session window is closing......");
            // Closes started by the three buttons skip this, so their chosen response is not
            // overwritten.
            if (!this.isCustomCloseButtonClicked)
            {
                this.UserResponse = SaveSessionDataResponse.Cancel;
            }
        }

        private void DontSaveButton_Click(object sender, RoutedEventArgs e)
        {
            isCustomCloseButtonClicked = true;
            this.UserResponse = SaveSessionDataResponse.DontSaveSessionData;
            this.Close();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            this.UserResponse = SaveSessionDataResponse.SaveSessionData;
            isCustomCloseButtonClicked = true;
            // If no path comes back, the window stays open with UserResponse still set to
            // SaveSessionData. Another button or a plain close replaces it later.
            this.SelectedFilePath = WFSUtils.GetSaveSessionFilePath();
            if (string.IsNullOrEmpty(this.SelectedFilePath))
            {
                logger.Debug("User canceled to save the session data...");
                // Closing the window now counts as Cancel, not as a save to an empty path.
                isCustomCloseButtonClicked = false;
                return;
            }
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.UserResponse = SaveSessionDataResponse.Cancel;
            isCustomCloseButtonClicked = true;
            this.Close();
        }

        private void DontShowCB_Click(object sender, RoutedEventArgs e)
        {
            // Stores the inverse of the field as it is at click time. Example: a field value of
            // false stores true.
            UserSettingsHelper.Instance.SaveSettingsForKey(WFSConstant.ASK_FOR_SAVE_SESSION_DATA, !(this._AskForSaveSessionData));
        }
    }
}
