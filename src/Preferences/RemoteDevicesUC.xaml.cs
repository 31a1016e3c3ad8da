/*
 * Edits the list of remote SSH scan devices. The constructor copies the SSHDevice entries from the
 * main view model into ScanDevices. The SSHDevice property holds the device shown in the form, and
 * an ID of -1 marks a blank entry that has not been saved. Choosing a device in the combo box, or
 * pressing add, loads it through the property setter, which refills every field. Test runs a
 * config check on a worker thread and gathers its step messages in a shared buffer that the copy
 * button reads. Save checks the fields, writes them into the held device and announces it to the
 * main view model, while delete asks for confirmation and then removes the device from the
 * database and from both lists.
 */
using Accord;
using log4net;
using MahApps.Metro.Controls.Dialogs;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WiFiScanner.Classes;
using WiFiScanner.Classes.Database;
using WiFiScanner.Classes.SSH;
using WiFiScanner.Classes.Utils;

namespace WiFiScanner.Preferences
{
    /// <summary>
    /// Interaction logic for RemoteDevicesUC.xaml
    /// </summary>
    public partial class RemoteDevicesUC : UserControl
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(RemoteDevicesUC));
        private SSHDevice _sshDevice;
        public delegate void SSHDeviceSaved(SSHDevice device);
        public event SSHDeviceSaved SSHDeviceSavedEvent = delegate { };
        /// <summary>
        /// Backs the combo box list through DataContext; a device is appended here when it is first
        /// saved and removed from here when it is deleted.
        /// </summary>
        private ObservableCollection<SSHDevice> scanDevices;
        public ObservableCollection<SSHDevice> ScanDevices
        {
            get
            {
                return scanDevices;
            }
            set
            {
                scanDevices = value;
            }
        }
        /// <summary>
        /// Collects the step messages of one test run across callbacks; it is cleared when each
        /// test starts and read by the copy button.
        /// </summary>
        StringBuilder configCheckOutput = new StringBuilder();
        public RemoteDevicesUC()
        {
            ScanDevices = new ObservableCollection<SSHDevice>();
            foreach(var device in MainWindowViewModel.Instance.ScanDevices)
            {
                // The exact type comparison lists only objects whose runtime type is SSHDevice
                // itself, so subclasses are left out.
                if(device.GetType() == typeof(SSHDevice))
                {
                    ScanDevices.Add((SSHDevice)device);
                }
            }
            InitializeComponent();
            ScanningSpinner.Visibility = Visibility.Collapsed;
            this.DataContext = this;
            ErrorMessageLabel.Content = "";
            // Runs after InitializeComponent because the setter writes to the form controls; null
            // gives a blank device with ID -1, so the form opens in Save mode with Delete
            // disabled.
            SSHDevice = null;
        }
        void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Cancels typed input that contains any non-digit, so "8a" is refused while "8080"
            // passes.
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }
        public SSHDevice SSHDevice
        {
            get
            {
                return _sshDevice;
            }
            set
            {
                // Null is replaced by a fresh empty device tagged ID -1, so _sshDevice is never
                // null once the setter has run.
                if(value == null)
                {
                    _sshDevice = new SSHDevice("");
                    _sshDevice.ID = -1;
                }
                else
                {
                    _sshDevice = value;
                }
                SetDeviceDetails();
            }
        }

        void SetDeviceDetails()
        {
            ErrorMessageLabel.Content = "";
            DeviceNameTB.Text = _sshDevice.UserFriendlyName;
            UsernameTB.Text = _sshDevice.SshConfig.Username;
            PasswordTB.Password = _sshDevice.SshConfig.Password;
            PortTB.Text = _sshDevice.SshConfig.port.ToString() ?? "";
            AdapterNameTB.Text = _sshDevice.SshConfig.SelectedAdapterName;
            HostTB.Text = _sshDevice.SshConfig.IP;
            publicKeyCB.IsChecked = _sshDevice.SshConfig.HaveSSHKey;
            PublicKeyTB.Text = _sshDevice.SshConfig.SSHKey;
            // ID -1 is an unsaved device, so the button reads Save and Delete stays off; any other
            // ID is a stored device that can be updated or deleted.
            if(_sshDevice.ID != -1)
            {
                SaveConnectionButton.Content = "Update";
                DeleteButton.IsEnabled = true;
            }
            else
            {
                SaveConnectionButton.Content = "Save";   
                DeleteButton.IsEnabled = false;

            }
        }
        void TestConnectionButton_Click(object sender, RoutedEventArgs e)
        {
            // Reset the output view
            configCheckOutput.Clear();
            ConfigCheckOutputTB.Text = "";
            ErrorMessageLabel.Foreground = Brushes.Red;
            ErrorMessageLabel.Content = "";
            // Available input and validations
            string sshKey = PublicKeyTB.Text;
            bool isSSHKeyUsed = publicKeyCB.IsChecked.Value;
            // Because && binds tighter than ||, an empty password fails only when the key box is
            // unticked, while host, port and username are always required.
            if (string.IsNullOrEmpty(HostTB.Text) || string.IsNullOrEmpty(PortTB.Text) || string.IsNullOrEmpty(UsernameTB.Text) || string.IsNullOrEmpty(PasswordTB.Password) && !isSSHKeyUsed)
            {
                ErrorMessageLabel.Content = "Invalid connection details, all fields are required.";
                return;
            }

            if (isSSHKeyUsed && string.IsNullOrEmpty(sshKey))
            {
                ErrorMessageLabel.Content = "SSH Key is required.";
                return;
            }

            ErrorMessageLabel.Foreground = Brushes.Green;
            ErrorMessageLabel.Content = $"Checking device configuration";

            string host = HostTB.Text;
            string username = UsernameTB.Text;
            string password = PasswordTB.Password;
            // Only digits can be typed, yet an overlong value such as 99999999999 does not fit an
            // Int32 and is refused.
            int port;
            if (!int.TryParse(PortTB.Text, out port))
            {
                ErrorMessageLabel.Foreground = Brushes.Red;
                ErrorMessageLabel.Content = "Invalid port.";
                return;
            }
            string adapter = AdapterNameTB.Text;

            // The check runs in a thread-pool continuation after a 100 ms delay, which keeps the
            // UI thread free. TestConnection blocks on that thread, and its result returns through
            // the Dispatcher. The Finished callback hides the spinner, not this method.
            ScanningSpinner.Visibility = Visibility.Visible;
            Task.Delay(100).ContinueWith(t =>
            {
                SSHDeviceConfigChecker configCheker = new SSHDeviceConfigChecker();
                configCheker.DidFinishConfigCheckWithResultsEvent += ConfigCheker_DidFinishConfigCheckWithResultsEvent;
                // The key is used only when "Use SSH Key" is ticked; a stored key text is ignored.
                string res = configCheker.TestConnection(host, username, password, port, adapter, isSSHKeyUsed ? sshKey : null);
                this.Dispatcher.Invoke((() =>
                {
                    // A non-empty return string is an error message and is shown in red; null or
                    // empty counts as success.
                    if (!string.IsNullOrEmpty(res))
                    {
                        ErrorMessageLabel.Foreground = Brushes.Red;
                        ErrorMessageLabel.Content = res;
                    }
                    else
                    {
                        ErrorMessageLabel.Foreground = Brushes.Green;
                        ErrorMessageLabel.Content = "Connection verified and device is ready to use.";
                    }
                }));
            });
        }

        private void ConfigCheker_DidFinishConfigCheckWithResultsEvent(string checkType, string result,  bool isPassed)
        {
            if (checkType.Equals("Finished"))
            {
                this.Dispatcher.Invoke((() =>
                {
                    ScanningSpinner.Visibility = Visibility.Collapsed;
                }));
            }
            else
            {
                // Each step result becomes one line in the shared buffer. After a short delay the
                // whole buffer is redrawn through the Dispatcher and scrolled to the end, so the
                // latest step stays visible.
                configCheckOutput.Append(result);
                configCheckOutput.Append(Environment.NewLine);
                logger.Info(result);

                Task.Delay(100).ContinueWith(t =>
                {
                    this.Dispatcher.Invoke((() =>
                    {
                        ConfigCheckOutputTB.Text = configCheckOutput.ToString();
                        ConfigCheckOutputTBWrapperScroller.ScrollToEnd();
                    }));
                });
            }
        }

        void SaveConnectionButton_Click(object sender, RoutedEventArgs e)
        {
            // Available input and validations
            ErrorMessageLabel.Foreground = Brushes.Red;
            ErrorMessageLabel.Content = "";
            bool isSSHKeyUsed = publicKeyCB.IsChecked.Value;
            // Same rule as the test check, plus the device name; the grouping makes an empty name
            // fail whatever the key setting is.
            if (string.IsNullOrEmpty(HostTB.Text) || string.IsNullOrEmpty(PortTB.Text) || string.IsNullOrEmpty(UsernameTB.Text) || (string.IsNullOrEmpty(PasswordTB.Password) && !isSSHKeyUsed || string.IsNullOrEmpty(DeviceNameTB.Text)))
            {
                ErrorMessageLabel.Content = "Invalid connection details, all fields are required.";
                return;
            }

            // Only a new device is checked, and the comparison ignores case, so "Pi" clashes with
            // "pi".
            if (_sshDevice.ID == -1)
            {
                // This is an add to the list
                var matchingDevices = ScanDevices.ToList().Where(item => item.UserFriendlyName.ToLower().Equals(DeviceNameTB.Text.ToLower()));
                if (matchingDevices.Count() > 0)
                {
                    ErrorMessageLabel.Content = "Device name should be unique.";
                    return;
                }
            }
            // A port too long for an Int32 is refused before the device is changed.
            int port;
            if (!int.TryParse(PortTB.Text, out port))
            {
                ErrorMessageLabel.Content = "Invalid port.";
                return;
            }
            // Form values are copied into the held device only after every check has passed, so a
            // refused save leaves the device unchanged.
            _sshDevice.UserFriendlyName = DeviceNameTB.Text;
            _sshDevice.SshConfig.Username = UsernameTB.Text;
            _sshDevice.SshConfig.Password = PasswordTB.Password;
            _sshDevice.SshConfig.port = port;
            _sshDevice.SshConfig.IP = HostTB.Text;
            _sshDevice.SshConfig.HaveSSHKey = isSSHKeyUsed;
            _sshDevice.SshConfig.SSHKey = PublicKeyTB.Text;
            // An empty adapter name defaults to wlan0, and the value is written back into the
            // field so the form shows what is stored.
            if(string.IsNullOrEmpty(AdapterNameTB.Text))
            {
                AdapterNameTB.Text = "wlan0";
            }
            _sshDevice.SshConfig.SelectedAdapterName = AdapterNameTB.Text;

            // Read before the event is raised, so the decision to append depends on the state
            // before saving.
            bool isSavingNewDevice = _sshDevice.ID == -1;
            MainWindowViewModel.Instance.SSHDeviceSavedEvent(_sshDevice);
            
            if (isSavingNewDevice)
            {
                ScanDevices.Add(_sshDevice);
                // Refreshes the form, including the Save/Update caption and the Delete state, from
                // the device's current ID.
                SetDeviceDetails();
            }
        }

        private void EditDeviceButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Choosing the device that is already shown does nothing, which keeps unsaved edits in
            // the form.
            if(InterfacesCB.SelectedItem == _sshDevice)
            {
                return;
            }
            SSHDevice = (SSHDevice)InterfacesCB.SelectedItem;
            SetDeviceDetails();
        }

        private void InterfacesCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            logger.Debug("InterfacesCB_SelectionChanged: " + InterfacesCB.SelectedItem?.ToString());
            // SelectedItem becomes null when the add button clears the selection, and returning
            // here keeps the blank form that handler sets up.
            if(InterfacesCB.SelectedItem == null)
            {
                return;
            }
            SSHDevice = (SSHDevice)InterfacesCB.SelectedItem;
            SetDeviceDetails();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            //Delete the SSH device shown in the form (Delete is enabled only for a saved one)
            var sshDevice = _sshDevice;

            var window = (MahApps.Metro.Controls.MetroWindow)Window.GetWindow(this);

            // A device that the scan manager reports as the current one cannot be removed until
            // scanning stops.
            if (WFSManager.sharedManager().GetCurrentScanDevice() == sshDevice)
            {
                var result1 = DialogManager.ShowModalMessageExternal(window,
                    "Error!", "Device is in use, please stop scan to delete the device.",
                    MessageDialogStyle.Affirmative);
                return;
            }

            var settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "Delete",
                NegativeButtonText = "Cancel",
                ColorScheme = MetroDialogColorScheme.Theme
            };
            var result = DialogManager.ShowModalMessageExternal(window, "Alert!", "Are you sure you want to delete \"" + sshDevice.UserFriendlyName + "\"?", MessageDialogStyle.AffirmativeAndNegative, settings);
            if (result == MessageDialogResult.Affirmative)
            {
                logger.Info("User wants to delete the device named: " + sshDevice.UserFriendlyName);
                // The database row is removed before the in-memory lists are changed, and the
                // DBUtils instance is cleaned up after use.
                DBUtils dbUtils = new DBUtils(CommonApplicationData.Instance.DatabaseFilePath);
                dbUtils.DeleteSSHDevice(sshDevice);
                dbUtils.PerformCleanup();

                this.Dispatcher.Invoke((() =>
                {
                    MainWindowViewModel.Instance.RemoveScanDevice(sshDevice);
                    ScanDevices.Remove(sshDevice);
                    // The form falls back to a blank device, then selecting index 0 fires
                    // SelectionChanged, which loads the first remaining device.
                    SSHDevice = null;
                    if (ScanDevices.Count > 0)
                    {
                        InterfacesCB.SelectedIndex = 0;
                    }
                }));
            }
        }

        private void AddSSHDevice_Click(object sender, RoutedEventArgs e)
        {
            InterfacesCB.SelectedItem = null;
            SSHDevice = null;
            SetDeviceDetails();
        }

        private void CopyConfigOutputButton_Click(object sender, RoutedEventArgs e)
        {
            // Copies only when a check has produced output; the border then flashes blue for 500
            // ms as feedback.
            if(configCheckOutput.Length > 0)
            {
                Clipboard.SetText(configCheckOutput.ToString());
                ConfigCheckOutputTBWrapperBorder.BorderBrush = Brushes.DeepSkyBlue;
                Task.Delay(500).ContinueWith(t =>
                {
                    this.Dispatcher.Invoke((() =>
                    {
                        ConfigCheckOutputTBWrapperBorder.BorderBrush = Brushes.Gray;
                    }));
                });
            }
        }
    }

}
