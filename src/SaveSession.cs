/*
 * Exports the current scan session into a new database file at a chosen path.
 * StartExportingSession runs three steps in order: networks, then speed test results, then device,
 * network and local system details. Each step opens its own DBUtils on the same path and releases
 * it in a finally block. Only the first step creates the file, and if it returns false the other
 * two are skipped. Each step logs and swallows its own exceptions, so a failure in one does not
 * stop the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using WiFiScanner.Classes.Database;
using log4net;
using WiFiScanner.Classes.Utils;


namespace WiFiScanner
{
    public class SaveSession
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SaveSession));
        /// <summary>
        /// Built from the application data folder and the settings file name, joined with the
        /// platform's directory separator.
        /// </summary>
        public static string pathOfDB = CommonApplicationData.Instance.ApplicationFolderPath + System.IO.Path.DirectorySeparatorChar + "WFSsettings.mdb";

        /// <summary>
        /// Set once by the constructor; an empty or null value makes the export stop at its first
        /// step.
        /// </summary>
        private string LocationToExport = "";
        public SaveSession(string targetPath)
        {
            LocationToExport = targetPath;

        }

        public void StartExportingSession()
        {
            if (!SaveCurrentAPInfoForExport(MainWindowViewModel.Instance.ScanGridView.Context.AllResultsForExport))
            {
                return;
            }
            logger.Debug("Total networks to export are: " + MainWindowViewModel.Instance.ScanGridView.Context.AllResultsForExport.Count.ToString());
            // ToList copies the results into a new list at this moment, so results added later are
            // not exported.
            SaveCurrentSpeedResultsForExport(MainWindowViewModel.Instance.SpeedTestViewModel.SpeedTestResults.ToList());
            SaveDeviceDetails();
        }

        public bool SaveCurrentAPInfoForExport(List<WirelessAPInfo> apInfos)
        {
            // With no target path nothing is written and false is returned, and
            // StartExportingSession then skips the other two steps.
            if (string.IsNullOrEmpty(LocationToExport))
                return false;

            // A new database is written over any existing file at the target, so every
            // export starts from an empty database with the expected schema; the later speed test
            // and device steps rely on this having run first.
            DBUtils.CreateDatabaseFile(LocationToExport);
            DBUtils dbUtils = null;

            try
            {
                dbUtils = new DBUtils(LocationToExport);
                foreach (var apInfo in apInfos)
                {
                    dbUtils.SaveNetworkInfo(apInfo);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            finally
            {
                // dbUtils stays null if its constructor threw, so cleanup runs only on an instance
                // that was actually created.
                if (dbUtils != null) dbUtils.PerformCleanup();
            }
            // Reached even when the try block caught an exception, so the caller still goes on to
            // the speed test and device steps.
            return true;
        }

        public void SaveCurrentSpeedResultsForExport(List<SpeedTestResultData> SpeedTestResults)
        {
            DBUtils dbUtils = null;

            try
            {
                dbUtils = new DBUtils(LocationToExport);
                // A null list throws here; the error is caught and logged like any other write
                // failure.
                foreach (var item in SpeedTestResults)
                {
                    dbUtils.SaveSpeedTestResult(item);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            finally
            {
                if (dbUtils != null) dbUtils.PerformCleanup();
            }
        }


        private void SaveDeviceDetails()
        {
            DBUtils dbUtils = null;

            try
            {
                dbUtils = new DBUtils(LocationToExport);
                // Each value is stored under a key from WFSConstant, and the local system info is
                // stored as its ToString text.
                dbUtils.InsertUserSettings(WFSConstant.DEVICE_INFO, WFSUtils.GetDeviceInformation(), true);
                dbUtils.InsertUserSettings(WFSConstant.NETWORK_INFO, WFSUtils.GetNetworkInformations(), true);
                dbUtils.InsertUserSettings(WFSConstant.LOCALHOST_INFO, WFSUtils.GetLocalSystemInfo().ToString(), true);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            finally
            {
                if (dbUtils != null) dbUtils.PerformCleanup();
            }
        }
    }
}
