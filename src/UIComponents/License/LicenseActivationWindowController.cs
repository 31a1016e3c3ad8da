/*
 * Keeps at most one license activation window through a lazily created shared controller; the
 * Closed handler clears the reference so the next call builds a fresh window.
 */
using System;

namespace WiFiScanner.UIComponents.License
{
    public class LicenseActivationWindowController
    {
        private static LicenseActivationWindowController _instance;
        public static LicenseActivationWindowController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LicenseActivationWindowController();
                }
                return _instance;
            }
        }

        private LicenseActivationWindow licenseActivationWindow;

        public void ShowLicenseActivationWindow()
        {
            if (licenseActivationWindow == null)
            {
                licenseActivationWindow = new LicenseActivationWindow();
                licenseActivationWindow.Closed += LicenseActivationWindow_Closed;
            }
            // A visible window means the dialog is already open, so it is only brought forward
            // rather than shown again.
            if (licenseActivationWindow.IsVisible)
            {
                licenseActivationWindow.Activate();
            }
            else
            {
                licenseActivationWindow.ShowActivated = true;
                // Blocks until the dialog closes.
                licenseActivationWindow.ShowDialog();
            }
        }

        private void LicenseActivationWindow_Closed(object sender, EventArgs e)
        {
            // Lets the next call create a new window.
            this.licenseActivationWindow = null;
        }
    }
}
