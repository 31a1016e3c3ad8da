/*
 * Drives LexLicenseManager against in-memory licence data and a local licence server script. Each
 * manager gets a reader and a writer for that data, so a test can seed a first-start time, see
 * what is saved, or have saves dropped. The activation test starts the server through python3,
 * points the manager's static URLs at it and restores them in finally.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using WiFiScanner.License;
using WiFiScanner.Tests.Prefs;
using Xunit;

namespace WiFiScanner.Tests.Licence
{
    /// <summary>
    /// Trial counted from the first start, and activation against the refusing licence server.
    /// </summary>
    public class LicenceTests
    {
        /// <summary>
        /// The local licence data (usersettings USER_INFO) as the manager reads and saves it.
        /// </summary>
        private sealed class LicenceData
        {
            /// <summary>
            /// The stored licence text; it stays null until the manager saves something.
            /// </summary>
            public string Text;
            /// <summary>
            /// When false, saves are dropped, as if the storage can't keep data.
            /// </summary>
            public bool Keeps = true;

            public LexLicenseManager NewManager()
            {
                // The manager reads through the first delegate and saves through the second.
                return new LexLicenseManager(() => Text, data => { if (Keeps) { Text = data; } });
            }
        }

        private static string FirstStartDaysAgo(int days)
        {
            // A round-trip ISO 8601 UTC time; a negative day count puts the first start in the
            // future.
            return "{\"firstStart\":\"" + DateTime.UtcNow.AddDays(-days).ToString("o", CultureInfo.InvariantCulture) + "\"}";
        }

        [Fact]
        public void FirstStart_BeginsTheFullTrial_AndLaterStartsKeepIt()
        {
            LicenceData data = new LicenceData();

            LexLicenseManager manager = data.NewManager();

            Assert.Equal(LexLicenseManager.TRIAL_DAYS, manager.RemainingTrialDays);
            Assert.False(manager.IsTrialExpired);
            Assert.True(manager.IsSurveyEnabled());
            Assert.False(manager.HasGenuineLicense);
            string kept = data.Text;
            Assert.Contains("firstStart", kept);
            // A second manager over the same data must not rewrite the saved first start.
            data.NewManager();
            Assert.Equal(kept, data.Text);
        }

        [Theory]
        [InlineData("older than the trial")]
        [InlineData("in the future")]
        [InlineData("can't be kept")]
        public void TrialStart_OutsideTheTrial_IsExpired(string firstStart)
        {
            LicenceData data = new LicenceData();
            if (firstStart == "older than the trial")
            {
                data.Text = FirstStartDaysAgo(LexLicenseManager.TRIAL_DAYS + 1);
            }
            else if (firstStart == "in the future")
            {
                data.Text = FirstStartDaysAgo(-3);
            }
            else
            {
                // With saves dropped, no first start is ever recorded, and the manager reports the
                // trial as expired.
                data.Keeps = false;
            }

            LexLicenseManager manager = data.NewManager();

            Assert.Equal(0, manager.RemainingTrialDays);
            Assert.True(manager.IsTrialExpired);
            Assert.False(manager.IsSurveyEnabled());
        }

        [Fact]
        public void Activation_IsRefusedByTheLicenceServer_AndNoLicenceHolds()
        {
            // The server prints its port on its first output line, which is read below as PORT.
            ProcessStartInfo info = new ProcessStartInfo("python3", "\"" + StandIns.RepoPath("stubs/licenseserver/licenseserver.py") + "\" 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // Both URLs are static, so they are saved here and restored in finally for the tests
            // that follow.
            string savedUrl = LexLicenseManager.LicenseServerUrl;
            string savedAppcast = WFSConstant.APP_UPDATE_APPCAST_URL;
            using (Process server = Process.Start(info))
            {
                try
                {
                    string port = StandIns.ParseValues(server.StandardOutput.ReadLine())["PORT"];
                    LexLicenseManager.LicenseServerUrl = "http://127.0.0.1:" + port + "/api/v1";
                    WFSConstant.APP_UPDATE_APPCAST_URL = "http://127.0.0.1:" + port + "/appcast.txt";
                    // The trial has already run out, so only a genuine licence could count as
                    // valid.
                    LicenceData data = new LicenceData { Text = FirstStartDaysAgo(LexLicenseManager.TRIAL_DAYS + 1) };
                    LexLicenseManager manager = data.NewManager();
                    ManualResetEventSlim finished = new ManualResetEventSlim();
                    manager.FinishedLicenseKeyProcessingEvent += () => finished.Set();

                    Assert.True(WFSUtils.IsInternetReachable());
                    manager.StartLicensing("ABCD-EFGH-1234");

                    Assert.True(finished.Wait(30000));
                    Assert.False(manager.LicenseInfo.IsValid);
                    Assert.Equal("License key is not valid for this product.", manager.LicenseInfo.ErrorMessage);
                    Assert.False(manager.HasGenuineLicense);
                    Assert.True(manager.IsTrialExpired);
                    // The refused key must not be saved into the licence data.
                    Assert.DoesNotContain("ABCD", data.Text);
                }
                finally
                {
                    LexLicenseManager.LicenseServerUrl = savedUrl;
                    WFSConstant.APP_UPDATE_APPCAST_URL = savedAppcast;
                    // Kill ends the server process even when an assertion has failed.
                    server.Kill();
                }
            }
        }
    }
}
