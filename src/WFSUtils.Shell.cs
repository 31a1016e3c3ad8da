/*
 * Shell part of WFSUtils: the check for a newer program version. The appcast at
 * WFSConstant.APP_UPDATE_APPCAST_URL is a small text file whose first line is the latest version
 * (e.g. "1.4.2") and whose optional second line is the download page.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace WiFiScanner
{
    public static partial class WFSUtils
    {
        /// <summary>
        /// Outcome of an update check.
        /// </summary>
        internal enum UpdateCheckResult
        {
            NewerVersionAvailable,
            UpToDate,
            Unreachable
        }

        /// <summary>
        /// Checks in the background whether a newer version than GetAppVersion() exists. A newer
        /// version is always offered; "up to date" and failures are only told when the user asked
        /// (userRequested).
        /// </summary>
        public static void CheckForUpdate(bool userRequested)
        {
            // Runs on a thread-pool thread, so the caller does not wait on the download; only the
            // showing step is wrapped in try/catch, because GetUpdateCheckResult catches its own
            // download errors.
            Task.Run(() =>
            {
                string latestVersion;
                string downloadUrl;
                UpdateCheckResult result = GetUpdateCheckResult(out latestVersion, out downloadUrl);
                // For Unreachable, latestVersion is still null and is logged as an empty string.
                logger.Debug("Update check: " + result + " (latest " + latestVersion + ", current " + GetAppVersion() + ")");
                try
                {
                    // Only the newer-version branch switches to the UI dispatcher; the two flyout
                    // branches call MainWindowViewModel from this background thread.
                    ShowUpdateCheckResult(result, latestVersion, downloadUrl, userRequested);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            });
        }

        /// <summary>
        /// Reads the appcast and compares its version with GetAppVersion().
        /// </summary>
        internal static UpdateCheckResult GetUpdateCheckResult(out string latestVersion, out string downloadUrl)
        {
            // Both out values must be set before any return; they stay null whenever the result is
            // Unreachable.
            latestVersion = null;
            downloadUrl = null;
            string appcast;
            try
            {
                using (WebClient client = new WebClient())
                {
                    // Any failure here, including a WebException for an error status, is reported
                    // as Unreachable rather than thrown.
                    appcast = client.DownloadString(WFSConstant.APP_UPDATE_APPCAST_URL);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Unable to read the appcast: " + ex.Message);
                return UpdateCheckResult.Unreachable;
            }

            // Splitting on both '\r' and '\n' with RemoveEmptyEntries copes with either line
            // ending, and the trim step drops whitespace-only lines. For example,
            // "1.4.2\r\n\r\npage\r\n" gives ["1.4.2", "page"].
            string[] lines = appcast.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Trim()).Where(line => line.Length > 0).ToArray();
            Version latest;
            Version current;
            // Short-circuiting guarantees lines[0] exists before it is parsed; an unreadable
            // program version is also reported as Unreachable.
            if (lines.Length == 0 || !TryParseVersion(lines[0], out latest) || !TryParseVersion(GetAppVersion(), out current))
            {
                logger.Error("Appcast or program version can't be read: " + appcast);
                return UpdateCheckResult.Unreachable;
            }
            latestVersion = lines[0];
            downloadUrl = lines.Length > 1 ? lines[1] : null;
            return latest > current ? UpdateCheckResult.NewerVersionAvailable : UpdateCheckResult.UpToDate;
        }

        /// <summary>
        /// Parses "1.2", "1.2.3" or "v1.2.3.4"; missing parts count as 0, so "1.2" equals "1.2.0.0".
        /// </summary>
        private static bool TryParseVersion(string text, out Version version)
        {
            version = null;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            Version parsed;
            // TrimStart strips every leading 'v' or 'V'. Version.TryParse needs at least
            // major.minor, so a bare "1" fails.
            if (!Version.TryParse(text.Trim().TrimStart('v', 'V'), out parsed))
            {
                return false;
            }
            version = new Version(parsed.Major, parsed.Minor, Math.Max(parsed.Build, 0), Math.Max(parsed.Revision, 0));
            return true;
        }

        private static void ShowUpdateCheckResult(UpdateCheckResult result, string latestVersion, string downloadUrl, bool userRequested)
        {
            if (result == UpdateCheckResult.NewerVersionAvailable)
            {
                // Invoke blocks this background thread until the modal dialog on the UI thread is
                // closed.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    string message = "WiFi Scanner " + latestVersion + " is available, you are using " + GetAppVersion() + ".";
                    if (string.IsNullOrEmpty(downloadUrl))
                    {
                        // Without a second appcast line there is nothing to open, so only a plain
                        // message is shown.
                        DialogManager.ShowModalMessageExternal(System.Windows.Application.Current.MainWindow as MetroWindow, "Update Available", message);
                        return;
                    }
                    MetroDialogSettings settings = new MetroDialogSettings()
                    {
                        AffirmativeButtonText = "Download",
                        NegativeButtonText = "Later",
                        ColorScheme = MetroDialogColorScheme.Theme
                    };
                    MessageDialogResult answer = DialogManager.ShowModalMessageExternal(System.Windows.Application.Current.MainWindow as MetroWindow,
                        "Update Available", message + " Open the download page?", MessageDialogStyle.AffirmativeAndNegative, settings);
                    // Only the Download button opens the page; Later or closing the dialog does
                    // nothing.
                    if (answer == MessageDialogResult.Affirmative)
                    {
                        Process.Start(downloadUrl);
                    }
                });
            }
            else if (userRequested && result == UpdateCheckResult.UpToDate)
            {
                // Automatic checks stay silent when the program is current; the user is only told
                // when they asked.
                MainWindowViewModel.Instance.ShowFlyout("You are using the latest version of WiFi Scanner.", FlyoutMessageType.Success, 3);
            }
            else if (userRequested)
            {
                // Reached only for Unreachable on a user request, whether the network failed or
                // the appcast could not be read.
                MainWindowViewModel.Instance.ShowFlyout("Unable to check for update, please make sure Internet is reachable and try again.", FlyoutMessageType.Error, 5);
            }
        }
    }
}
