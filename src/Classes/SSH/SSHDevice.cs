/*
 * A remote Linux board reached over SSH, used as a scan device: StartScan connects and puts the
 * board's Wi-Fi interface into monitor mode; each Scan hops the configured channels, capturing
 * beacons and probe responses with tcpdump for ChannelScanTime seconds on each, and hands the
 * captured frames (radiotap first) to the listeners as Dictionary<string, WFSPcapPacket> under
 * "SCANNED_PACKETS". The commands are SSHConfig's Command_* format strings: {0} is the quoted
 * interface name, {1} the channel (Command_SetChannel) or the seconds (Command_StartCapture).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using log4net;
using Renci.SshNet;
using Renci.SshNet.Common;
using WiFiScanner.Classes.pcap;

namespace WiFiScanner.Classes.SSH
{
    /// <summary>
    /// A saved remote capture board; ID is -1 until it is stored.
    /// </summary>
    public sealed class SSHDevice : ScanDevice
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SSHDevice));

        /// <summary>
        /// Link type of 802.11 frames with a radiotap header in pcap files.
        /// </summary>
        private const uint LINKTYPE_IEEE802_11_RADIOTAP = 127;

        private readonly object clientLock = new object();
        private SshClient client;
        private SshCommand runningCommand;
        private volatile bool isPaused;
        private volatile bool isStopped = true;

        /// <summary>
        /// Row id in ssh_devices; -1 while the device is not saved.
        /// </summary>
        public int ID { get; set; } = -1;

        /// <summary>
        /// Connection details and the scan commands.
        /// </summary>
        public SSHConfig SshConfig { get; } = new SSHConfig
        {
            SelectedAdapterName = "wlan0",
            Channels = new List<int> { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 36, 40, 44, 48, 52, 56, 60, 64, 100, 104, 108, 112, 116, 120, 124, 128, 132, 136, 140, 149, 153, 157, 161, 165 },
            ChannelScanTime = 1,
            Command_PutDown = "sudo ifconfig {0} down",
            Command_MonitorMode = "sudo iw dev {0} set type monitor",
            Command_BringUp = "sudo ifconfig {0} up",
            Command_SetChannel = "sudo iw {0} set channel {1} HT20",
            Command_StartCapture = "sudo timeout {1} tcpdump -i {0} -U -w - subtype beacon or subtype probe-resp"
        };

        /// <summary>
        /// A Linux device with the given display name.
        /// </summary>
        public SSHDevice(string name) : base(name)
        {
            DeviceType = ScanDeviceType.Linux;
            SshConfig.name = name;
        }

        /// <summary>
        /// Connects and prepares monitor mode, then raises SSHDevice_Connected; a failure is
        /// reported through ShowScanNotificationEvent and stops the scan.
        /// </summary>
        public override void StartScan()
        {
            StopScan();
            isStopped = false;
            isPaused = false;
            try
            {
                SshClient sshClient = CreateClient();
                sshClient.Connect();
                lock (clientLock)
                {
                    client = sshClient;
                }
                string iface = QuoteShellArgument(SshConfig.SelectedAdapterName);
                foreach (string command in new[] { SshConfig.Command_PutDown, SshConfig.Command_MonitorMode, SshConfig.Command_BringUp })
                {
                    RunCommand(string.Format(command, iface), true);
                }
                logger.Info("SSH device '" + UserFriendlyName + "' is connected and in monitor mode.");
                RaisePublishScanEventAlert(ScanEvent.SSHDevice_Connected, new Dictionary<string, dynamic>());
            }
            catch (Exception ex)
            {
                logger.Error("SSH device '" + UserFriendlyName + "' can't start scanning", ex);
                Disconnect();
                RaiseShowScanNotificationEvent("Unable to start scanning on " + UserFriendlyName + ": " + ex.Message, ErrorLevel.Error, true);
            }
        }

        /// <summary>
        /// One sweep over the channels; the frames of each channel are published as they come,
        /// then SSHDevice_ScanCompleted.
        /// </summary>
        public override void Scan()
        {
            try
            {
                string iface = QuoteShellArgument(SshConfig.SelectedAdapterName);
                foreach (int channel in SshConfig.Channels)
                {
                    if (isStopped || isPaused)
                    {
                        break;
                    }
                    string command = string.Format(SshConfig.Command_SetChannel, iface, channel) + " > /dev/null && "
                        + string.Format(SshConfig.Command_StartCapture, iface, SshConfig.ChannelScanTime);
                    byte[] capture = RunCapture(command);
                    Dictionary<string, WFSPcapPacket> packets = ReadPcap(capture);
                    logger.Debug("Channel " + channel + ": " + packets.Count + " frames from " + UserFriendlyName);
                    if (packets.Count > 0 && !isStopped)
                    {
                        RaisePublishScanEventAlert(ScanEvent.SSHDevice_PacketReceived, new Dictionary<string, dynamic> { { "SCANNED_PACKETS", packets } });
                    }
                }
                if (!isStopped)
                {
                    RaisePublishScanEventAlert(ScanEvent.SSHDevice_ScanCompleted, new Dictionary<string, dynamic>());
                }
            }
            catch (Exception ex)
            {
                if (isStopped)
                {
                    return;
                }
                logger.Error("SSH device '" + UserFriendlyName + "' scan failed", ex);
                Disconnect();
                RaisePublishScanEventAlert(ScanEvent.SSHDevice_Disconnected, new Dictionary<string, dynamic>());
                RaiseShowScanNotificationEvent("Scanning on " + UserFriendlyName + " failed: " + ex.Message, ErrorLevel.Error, true);
            }
        }

        /// <summary>
        /// Ends the running capture and the connection.
        /// </summary>
        public override void StopScan()
        {
            isStopped = true;
            Disconnect();
        }

        /// <summary>
        /// Lets the running sweep end after its current channel.
        /// </summary>
        public override void PauseScan()
        {
            isPaused = true;
        }

        /// <summary>
        /// Lets the next Scan sweep the channels again.
        /// </summary>
        public override void ResumeScan()
        {
            isPaused = false;
        }

        private SshClient CreateClient()
        {
            SshClient sshClient;
            if (SshConfig.HaveSSHKey && !string.IsNullOrEmpty(SshConfig.SSHKey))
            {
                // As in the configuration check: a password, when given, opens the key.
                MemoryStream stream = new MemoryStream(Encoding.ASCII.GetBytes(SshConfig.SSHKey));
                PrivateKeyFile keyFile = string.IsNullOrEmpty(SshConfig.Password) ? new PrivateKeyFile(stream) : new PrivateKeyFile(stream, SshConfig.Password);
                ConnectionInfo connectionInfo = new ConnectionInfo(SshConfig.IP, SshConfig.port, SshConfig.Username, new PrivateKeyAuthenticationMethod(SshConfig.Username, keyFile));
                sshClient = new SshClient(connectionInfo);
            }
            else
            {
                sshClient = new SshClient(SshConfig.IP, SshConfig.port, SshConfig.Username, SshConfig.Password);
            }
            sshClient.HostKeyReceived += delegate (object sender, HostKeyEventArgs e)
            {
                e.CanTrust = true;
            };
            return sshClient;
        }

        private SshClient ConnectedClient()
        {
            lock (clientLock)
            {
                if (client == null || !client.IsConnected)
                {
                    throw new SshConnectionException("The connection to the device is closed.");
                }
                return client;
            }
        }

        private void RunCommand(string commandText, bool mustSucceed)
        {
            using (SshCommand command = ConnectedClient().CreateCommand(commandText))
            {
                command.Execute();
                if (mustSucceed && command.ExitStatus != 0)
                {
                    throw new InvalidOperationException("'" + commandText + "' failed: " + command.Error.Trim());
                }
            }
        }

        /// <summary>
        /// Runs the capture command and returns what it wrote to its output (a pcap stream).
        /// </summary>
        private byte[] RunCapture(string commandText)
        {
            SshCommand command = ConnectedClient().CreateCommand(commandText);
            command.CommandTimeout = TimeSpan.FromSeconds(SshConfig.ChannelScanTime + 30);
            lock (clientLock)
            {
                runningCommand = command;
            }
            try
            {
                IAsyncResult result = command.BeginExecute();
                result.AsyncWaitHandle.WaitOne(command.CommandTimeout);
                if (!result.IsCompleted)
                {
                    command.CancelAsync();
                    throw new TimeoutException("'" + commandText + "' did not finish.");
                }
                Stream output = command.OutputStream;
                byte[] data = new byte[output.Length];
                int read = 0;
                while (read < data.Length)
                {
                    int count = output.Read(data, read, data.Length - read);
                    if (count <= 0)
                    {
                        break;
                    }
                    read += count;
                }
                if (data.Length == 0 && command.ExitStatus != 0 && command.ExitStatus != 124)
                {
                    // 124: the capture was ended by timeout, which is how it normally ends.
                    throw new InvalidOperationException("Capture failed: " + command.Error.Trim());
                }
                return data;
            }
            finally
            {
                lock (clientLock)
                {
                    runningCommand = null;
                }
                command.Dispose();
            }
        }

        /// <summary>
        /// The radiotap frames of a pcap stream, keyed by BSSID (the last frame of a BSSID wins).
        /// </summary>
        private static Dictionary<string, WFSPcapPacket> ReadPcap(byte[] capture)
        {
            Dictionary<string, WFSPcapPacket> packets = new Dictionary<string, WFSPcapPacket>();
            if (capture.Length < 24)
            {
                return packets;
            }
            uint magic = BitConverter.ToUInt32(capture, 0);
            bool swapped = magic == 0xd4c3b2a1 || magic == 0x4d3cb2a1;
            bool nanoseconds = magic == 0xa1b23c4d || magic == 0x4d3cb2a1;
            if (!swapped && magic != 0xa1b2c3d4 && magic != 0xa1b23c4d)
            {
                logger.Error("The capture is not a pcap stream.");
                return packets;
            }
            Func<int, uint> readUInt = offset =>
            {
                uint value = BitConverter.ToUInt32(capture, offset);
                return swapped ? (value >> 24) | ((value >> 8) & 0xff00) | ((value << 8) & 0xff0000) | (value << 24) : value;
            };
            if (readUInt(20) != LINKTYPE_IEEE802_11_RADIOTAP)
            {
                logger.Error("The capture has link type " + readUInt(20) + ", not 802.11 with radiotap.");
                return packets;
            }
            int position = 24;
            int number = 0;
            while (position + 16 <= capture.Length)
            {
                uint capturedLength = readUInt(position + 8);
                if (position + 16 + capturedLength > capture.Length)
                {
                    break;
                }
                byte[] data = new byte[capturedLength];
                Array.Copy(capture, position + 16, data, 0, capturedLength);
                WFSPcapPacket packet = new WFSPcapPacket
                {
                    Seconds = readUInt(position),
                    Microseconds = nanoseconds ? readUInt(position + 4) / 1000 : readUInt(position + 4),
                    Data = data
                };
                position += 16 + (int)capturedLength;
                number++;
                packets[BssidOf(data) ?? ("packet-" + number)] = packet;
            }
            return packets;
        }

        /// <summary>
        /// Address 3 (the BSSID of a beacon or probe response) after the radiotap header.
        /// </summary>
        private static string BssidOf(byte[] data)
        {
            if (data.Length < 4)
            {
                return null;
            }
            int start = BitConverter.ToUInt16(data, 2);
            if (start + 22 > data.Length)
            {
                return null;
            }
            return BitConverter.ToString(data, start + 16, 6).Replace('-', ':');
        }

        private void Disconnect()
        {
            lock (clientLock)
            {
                try
                {
                    runningCommand?.CancelAsync();
                }
                catch (Exception ex)
                {
                    logger.Debug("Cancelling the capture: " + ex.Message);
                }
                try
                {
                    if (client != null)
                    {
                        client.Disconnect();
                        client.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    logger.Debug("Closing the SSH connection: " + ex.Message);
                }
                client = null;
            }
        }

        static string QuoteShellArgument(string value)
        {
            if (value == null)
            {
                return "''";
            }
            return "'" + value.Replace("'", "'\\''") + "'";
        }
    }
}
