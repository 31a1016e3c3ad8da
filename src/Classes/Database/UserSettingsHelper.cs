/*
 * Reads and writes user settings by key, opening a new DBUtils on the shared database path for
 * each call and always calling PerformCleanup in the finally block. Failures are logged and never
 * thrown to the caller. Saving first reads the key to choose between insert and update. The
 * age-out reset writes the same index to the saved application settings and to the preferences
 * view model.
 */
using System;
using WiFiScanner.Classes.Utils;

namespace WiFiScanner.Classes.Database
{
    public class UserSettingsHelper
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(UserSettingsHelper));

        private static UserSettingsHelper _instance;
        public static UserSettingsHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UserSettingsHelper();
                }
                return _instance;
            }
        }
        public void SaveSettingsForKey(string keyName, object value, bool isMemoColumn = false)
        {
            DBUtils dbUtils = null;

            try
            {
                dbUtils = new DBUtils(CommonApplicationData.Instance.DatabaseFilePath);
                string userSettings = dbUtils.GetUserSettings(keyName, isMemoColumn);
                // An existing but empty value counts as missing, so the insert path is taken. A
                // null value throws at ToString, and the catch below logs it, so nothing is
                // stored.
                if (string.IsNullOrEmpty(userSettings))
                {
                    dbUtils.InsertUserSettings(keyName, value.ToString(), isMemoColumn);
                }
                else
                {
                    dbUtils.UpdateUserSettings(keyName, value.ToString(), isMemoColumn);
                }
            }
            catch (Exception e)
            {
                logger.Error("can't get property value for (" + keyName + "): ", e);
            }
            finally
            {
                if (dbUtils != null)
                {
                    dbUtils.PerformCleanup();
                }
            }

        }

        public string GetSettingsForKey(string keyName, object defaultValue = null, bool isMemoColumn = false)
        {
            // The default is returned if opening or reading throws, or if the key was never saved.
            // Otherwise the stored value replaces it. For example, a defaultValue of 5 yields "5"
            // for a key that was never saved, and a null default yields null.
            string result = defaultValue?.ToString() ?? "";
            DBUtils dbUtils = null;

            try
            {
                dbUtils = new DBUtils(CommonApplicationData.Instance.DatabaseFilePath);
                result = dbUtils.GetUserSettings(keyName, isMemoColumn) ?? defaultValue?.ToString();
            }
            catch (Exception e)
            {
                logger.Error("can't get property value for (" + keyName + "): ", e);
            }
            finally
            {
                if (dbUtils != null)
                {
                    dbUtils.PerformCleanup();
                }
            }

            return result;
        }

        public void ResetNetworkAgeOutToNever()
        {
            WiFiScanner.Properties.Settings.Default.NetworkAgeoutIntervalSelectedIndex = 9;
            // Save must follow the assignment, or the new index is not persisted.
            WiFiScanner.Properties.Settings.Default.Save();
            // The view model is set as well, so the open preferences show the same index that was
            // saved.
            WiFiScanner.Preferences.GeneralPerfsViewModel.Instance.NetworkAgeoutIntervalSelectedIndex = 9;
        }
    }
}
