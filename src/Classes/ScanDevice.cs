/*
 * A source of scan results the user can pick: the system's Wi-Fi adapters (NIC) and, through the
 * SSHDevice subclass, remote Linux boards. A NIC is scanned by WFSManager through the Native Wi-Fi
 * API, so the base scan methods do nothing; a subclass that scans itself overrides them and
 * reports through the two events.
 */
using System.Collections.Generic;

namespace WiFiScanner.Classes
{
    /// <summary>
    /// A device that can be scanned from.
    /// </summary>
    public class ScanDevice
    {
        /// <summary>
        /// Handler of a notification the device wants shown (error text, level, whether scanning
        /// must stop).
        /// </summary>
        public delegate void ShowScanNotification(string message, ErrorLevel level, bool stopScanning);

        /// <summary>
        /// Handler of a scan event; data carries e.g. "SCANNED_PACKETS".
        /// </summary>
        public delegate void PublishScanEvent(ScanEvent scanEvent, Dictionary<string, dynamic> data);

        /// <summary>
        /// Raised when the device has something to tell the user.
        /// </summary>
        public event ShowScanNotification ShowScanNotificationEvent = (a, b, c) => { };

        /// <summary>
        /// Raised on connection, packets received and scan completion.
        /// </summary>
        public event PublishScanEvent PublishScanEventAlert = (a, b) => { };

        /// <summary>
        /// A device shown as name until the caller sets the other names.
        /// </summary>
        public ScanDevice(string name)
        {
            UserFriendlyName = name;
            DeviceType = ScanDeviceType.NIC;
        }

        /// <summary>
        /// Name shown in the device lists.
        /// </summary>
        public string UserFriendlyName { get; set; }

        /// <summary>
        /// The system's name of the adapter; GetAPInfo scans the interface of this name.
        /// </summary>
        public string DeviceControlPanelName { get; set; }

        /// <summary>
        /// The adapter's description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// NIC for the system's adapters, Linux for remote boards.
        /// </summary>
        public ScanDeviceType DeviceType { get; set; }

        /// <summary>
        /// Raises ShowScanNotificationEvent.
        /// </summary>
        protected void RaiseShowScanNotificationEvent(string message, ErrorLevel level, bool stopScanning)
        {
            ShowScanNotificationEvent(message, level, stopScanning);
        }

        /// <summary>
        /// Raises PublishScanEventAlert.
        /// </summary>
        protected void RaisePublishScanEventAlert(ScanEvent scanEvent, Dictionary<string, dynamic> data)
        {
            PublishScanEventAlert(scanEvent, data);
        }

        /// <summary>
        /// Prepares the device for scanning; nothing to do for a NIC.
        /// </summary>
        public virtual void StartScan()
        {
        }

        /// <summary>
        /// Runs one scan; nothing to do for a NIC.
        /// </summary>
        public virtual void Scan()
        {
        }

        /// <summary>
        /// Stops scanning; nothing to do for a NIC.
        /// </summary>
        public virtual void StopScan()
        {
        }

        /// <summary>
        /// Pauses scanning; nothing to do for a NIC.
        /// </summary>
        public virtual void PauseScan()
        {
        }

        /// <summary>
        /// Resumes scanning; nothing to do for a NIC.
        /// </summary>
        public virtual void ResumeScan()
        {
        }
    }
}
