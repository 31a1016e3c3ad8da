/*
 * Carries the settings for one SSH-reachable capture device. These cover where to connect, how to
 * log in (a password or private key text), the shell commands and channel list used for scanning,
 * and the device's known adapters. HaveSSHKey alone goes through the base class's Set, while the
 * other members are auto-properties that run no code when changed.
 */
using MahApps.Metro.IconPacks;
using System.Collections.Generic;
using WiFiScanner.Classes.Base;

namespace WiFiScanner.Classes.SSH
{
    public class SSHConfig : ViewModelBase
    {
        private bool haveSSHKey = false;
        public string IP { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Starts at the usual SSH port, which is also TestConnection's default.
        /// </summary>
        public int port { get; set; } = 22;
        public string details { get; set; } = "Linux OS Based Device";
        public string Username { get; set; }
        public string Password { get; set; }
        public List<int> Channels { get; set; }
        public int ChannelScanTime { get; set; }
        public string Command_MonitorMode { get; set; }
        public string Command_SetChannel { get; set; }
        public string Command_StartCapture { get; set; }
        public string Command_PutDown { get; set; }
        public string Command_BringUp { get; set; }
        public string SelectedAdapterName { get; set; }
        public List<DeviceAdapter> Adapters { get; set; } = new List<DeviceAdapter>();
        public bool HaveSSHKey
        {
            get { return haveSSHKey; }
            set { Set(ref haveSSHKey, value); }
        }
        public string SSHKey { get; set; }

    }


}
