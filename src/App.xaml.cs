using log4net;
using MahApps.Metro;
using NSpeedTest;
using System;
using System.IO;
using System.Resources;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WiFiScanner.Classes;
using WiFiScanner.Classes.Database;
using WiFiScanner.Classes.SSH;
using WiFiScanner.Classes.Utils;
using WiFiScanner.Properties;

namespace WiFiScanner
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Application.Startup" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.StartupEventArgs" /> that contains the event data.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Ensure that log4net will write the log file in our private application data folder.
            log4net.GlobalContext.Properties["LOG_FILE_FOLDER"] = CommonApplicationData.Instance.ApplicationFolderPath;
            // The folder property must be set before Configure, so the log file path can use
            // LOG_FILE_FOLDER.
            log4net.Config.XmlConfigurator.Configure();
            ILog logger = LogManager.GetLogger(typeof(App));
            

            logger.Info("\n" + "******************************************************");
            logger.Info("*************** Started WiFi Scanner (" + WFSUtils.GetAppVersion() + ") ***************");

            // Ensure that database file is present in application data.
            if (!File.Exists(CommonApplicationData.Instance.DatabaseFilePath))
            {
                logger.Debug("Default database file is not present, copying again...");
                // Restores the default database (the bundled template, or a new one when the
                // template is empty) when the file is missing, before any database work starts.
                DBUtils.CreateDatabaseFile(CommonApplicationData.Instance.DatabaseFilePath);
                logger.Debug("Copied default database file...");
            }

            string theme = Settings.Default.SelectedTheme;
            if (string.IsNullOrEmpty(theme))
            {
                // This fallback is "Light", but the view model defaults to "Dark" when no theme is
                // saved.
                theme = "Light";
            }
            ThemeManager.ChangeThemeBaseColor(System.Windows.Application.Current, theme);

            // Cleared on every start, so a file path is kept only when this launch passed one as
            // an argument.
            Settings.Default.USER_SELECTED_FILE_PATH = "";

            // Perform DB migration before loading AP list
            Task dbUpdateTask = new Task(obj =>
            {
                // The migration runs in the background and is not awaited. Code reading the
                // database right after startup may run before it finishes.
                DBUpdater.Instance.StartDBMigration();
            }, "DBUpdaterActionsExecutor");
            dbUpdateTask.Start();

            // Perform below actions when startup
            Action<object> ActionsOnStartup = async obj =>
            {
                // Perform this onstartup
                try
                {
                    // This blocks a pool thread for 2 seconds to delay the server lookup. The
                    // async lambda runs as a fire-and-forget Action, so errors after the first
                    // await go only to the catch.
                    Thread.Sleep(2000);
                    await Task.Run(() =>
                    {
                        SpeedTestNetManager.LoadAndSetNearestSpeedTestServer();
                        ScanTab.SpeedTestView.SpeedTestViewModel.Instance.ShowSelectedServer();
                    });
                }
                catch (Exception error)
                {
                    logger.Error(error);
                }
            };
            Task startUpTask = new Task(ActionsOnStartup, "StartUpActionsExecutor");
            startUpTask.Start();

            // Auto execute the OUI update if needed.
            AutoUpdateOUIDatabaseIfNeeded();

            // OnStartUp() args is a command-line arguments of current AppDomain.
            logger.Debug("Input arguments are: " + String.Join(", ", e.Args));
            if (e.Args.Length != 0)
            {
                // Only the first argument is used, as a file to open. It is saved so other
                // components can read it from settings.
                Settings.Default.USER_SELECTED_FILE_PATH = e.Args[0];
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// It will execute the OUI update if needed.
        /// </summary>
        private void AutoUpdateOUIDatabaseIfNeeded()
        {
            // Perform this onstartup
            bool performAutoOUIDBUpdate = Settings.Default.AUTO_EXECUTE_OUI_UPDATE;
            if (performAutoOUIDBUpdate)
            {
                Action<object> createAutoOUIUpdateAction = async obj =>
                {
                    // Perform this onstartup
                    try
                    {
                        // The delay gives startup time to finish. The update request itself checks
                        // isUpdating, and passing true skips the 24-hour check.
                        Thread.Sleep(2000);
                        await Task.Run(() =>
                        {
                            MainWindowViewModel.Instance.UpdateOUIRequested(true);
                        });
                    }
                    catch (Exception error)
                    {
                        LogManager.GetLogger(typeof(App)).Error(error);
                    }
                };
                Task auotUpdateOUITask = new Task(createAutoOUIUpdateAction, "OUIUpdateActionExecutor");
                auotUpdateOUITask.Start();
            }
        }
    }
}
