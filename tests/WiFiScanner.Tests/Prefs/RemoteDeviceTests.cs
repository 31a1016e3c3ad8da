/*
 * Tests the Remote Devices code against an SSH board shared through SshBoardFixture, which
 * supplies a port, user, password, private key and state folder. The config checker runs with all
 * tools present, with tcpdump missing and with a wrong password. The scan test writes a pcap
 * capture into the state folder, runs one SSHDevice scan cycle, and checks the events, the packets
 * and the commands the board logged. Missing tools are board state shared across tests, so each
 * test that depends on them sets them first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using WiFiScanner.Classes;
using WiFiScanner.Classes.pcap;
using WiFiScanner.Classes.SSH;
using Xunit;

namespace WiFiScanner.Tests.Prefs
{
    /// <summary>
    /// Remote Devices: the configuration check and a scan through an SSH board (the sshd stand-in).
    /// </summary>
    public class RemoteDeviceTests : IClassFixture<SshBoardFixture>
    {
        /// <summary>
        /// xUnit creates one fixture for the whole class, so every test here talks to the same
        /// board.
        /// </summary>
        private readonly SshBoardFixture board;

        public RemoteDeviceTests(SshBoardFixture board)
        {
            this.board = board;
        }

        /// <summary>
        /// Runs the connection check on wlan0 and collects each reported check as "type: text". The
        /// returned result is null when every check passes and an error text otherwise.
        /// </summary>
        private List<string> RunCheck(string password, out string result)
        {
            List<string> lines = new List<string>();
            SSHDeviceConfigChecker checker = new SSHDeviceConfigChecker();
            checker.DidFinishConfigCheckWithResultsEvent += (checkType, text, passed) => lines.Add(checkType + ": " + text);
            result = checker.TestConnection("127.0.0.1", board.User, password, board.Port, "wlan0", null);
            return lines;
        }

        [SshBoardTheory]
        [InlineData("")]
        [InlineData("tcpdump")]
        public void ConfigCheck_ReportsEachCheck_AndAMissingTool(string missingTool)
        {
            // With an empty name no tool is missing and no check fails.
            board.SetMissingTools(missingTool);

            List<string> lines = RunCheck(board.Password, out string result);

            Assert.Equal(missingTool == "tcpdump" ? "The tcpdump command was not found on the device." : null, result);
            // The checker always ends with a Finished line whose text is empty.
            Assert.Equal("Finished: ", lines.Last());
            Assert.Contains(lines, l => l.Contains("root user access") && l.EndsWith("Pass"));
            Assert.Contains(lines, l => l.Contains("configured interface wlan0") && l.EndsWith("Pass"));
            Assert.Contains(lines, l => l.Contains("6 GHz scanning is supported") && l.EndsWith("Supported"));
            string tcpdumpLine = lines.Single(l => l.Contains("Checking for tcpdump command"));
            Assert.EndsWith(missingTool == "tcpdump" ? "Fail" : "Pass", tcpdumpLine);
            // Only the tcpdump check fails when tcpdump is missing.
            Assert.Equal(missingTool == "tcpdump" ? 1 : 0, lines.Count(l => l.EndsWith("Fail")));
        }

        [SshBoardFact]
        public void ConfigCheck_WrongPassword_IsRefused()
        {
            List<string> lines = RunCheck("wrong-" + board.Password, out string result);

            // A wrong password returns the server's Permission denied text, and the report still
            // ends with Finished.
            Assert.Contains("Permission denied", result);
            Assert.StartsWith("Finished", lines.Last());
        }

        [SshBoardFact]
        public void SSHDevice_Scan_HandsOnTheCapturedBeacons()
        {
            // Called with no arguments, this brings all tools back, since the fixture is shared.
            board.SetMissingTools();
            // The capture goes into the board's state folder and holds one beacon each for
            // channels 1 and 6.
            File.WriteAllBytes(Path.Combine(board.StateFolder, "capture.pcap"), Capture(
                Beacon(new byte[] { 0x02, 0x11, 0x22, 0x33, 0x44, 0x55 }, "LabNet", 1),
                Beacon(new byte[] { 0x02, 0x66, 0x77, 0x88, 0x99, 0xAA }, "Guest", 6)));
            SSHDevice device = new SSHDevice("board");
            device.SshConfig.IP = "127.0.0.1";
            device.SshConfig.port = board.Port;
            device.SshConfig.Username = board.User;
            // Key login instead of a password.
            device.SshConfig.HaveSSHKey = true;
            device.SshConfig.SSHKey = board.PrivateKey;
            // The channels the scan steps through; the switch to channel 6 shows up in the command
            // log below.
            device.SshConfig.Channels = new List<int> { 1, 6 };
            List<ScanEvent> events = new List<ScanEvent>();
            Dictionary<string, WFSPcapPacket> packets = null;
            // Scanned packets arrive in the event data under SCANNED_PACKETS, keyed by BSSID.
            device.PublishScanEventAlert += (scanEvent, data) =>
            {
                events.Add(scanEvent);
                if (data.ContainsKey("SCANNED_PACKETS"))
                {
                    packets = (Dictionary<string, WFSPcapPacket>)data["SCANNED_PACKETS"];
                }
            };
            string notification = null;
            device.ShowScanNotificationEvent += (message, level, stop) => notification = message;

            // StartScan, one Scan pass and StopScan are called in turn; a null notification below
            // means no message was raised.
            device.StartScan();
            device.Scan();
            device.StopScan();

            Assert.Null(notification);
            // One Connected event, one PacketReceived per beacon, then ScanCompleted.
            Assert.Equal(new[] { ScanEvent.SSHDevice_Connected, ScanEvent.SSHDevice_PacketReceived, ScanEvent.SSHDevice_PacketReceived, ScanEvent.SSHDevice_ScanCompleted }, events.ToArray());
            Assert.Equal(new[] { "02:11:22:33:44:55", "02:66:77:88:99:AA" }, packets.Keys.OrderBy(k => k));
            // Byte 8 comes right after the 8-byte radiotap header, so it is the beacon frame
            // control 0x80; each packet's Data keeps the radiotap header.
            Assert.All(packets.Values, p => Assert.Equal(0x80, p.Data[8]));
            // commands.log lists the commands the board received over SSH.
            string commands = File.ReadAllText(Path.Combine(board.StateFolder, "commands.log"));
            Assert.Contains("sudo iw dev 'wlan0' set type monitor", commands);
            Assert.Contains("sudo iw 'wlan0' set channel 6 HT20", commands);
        }

        private static byte[] Beacon(byte[] bssid, string ssid, byte channel)
        {
            List<byte> frame = new List<byte> { 0, 0, 8, 0, 0, 0, 0, 0 }; // radiotap: version, pad, length 8, no fields
            // Beacon frame control and zero duration, then a broadcast destination; the BSSID
            // follows as source and as BSSID address.
            frame.AddRange(new byte[] { 0x80, 0, 0, 0 });
            frame.AddRange(Enumerable.Repeat((byte)0xFF, 6));
            frame.AddRange(bssid);
            frame.AddRange(bssid);
            // Sequence control, then timestamp, interval 100, capability, the SSID element and a
            // DS parameter element with the channel; no FCS is added.
            frame.AddRange(new byte[] { 0x10, 0 });
            frame.AddRange(new byte[8]); // timestamp
            frame.AddRange(new byte[] { 100, 0, 0x31, 0x04 });
            frame.Add(0);
            frame.Add((byte)ssid.Length);
            frame.AddRange(Encoding.ASCII.GetBytes(ssid));
            frame.AddRange(new byte[] { 3, 1, channel });
            return frame.ToArray();
        }

        /// <summary>
        /// Classic pcap header with link type 127 (radiotap), then one record per frame, all at the
        /// same second, with captured and original lengths equal.
        /// </summary>
        private static byte[] Capture(params byte[][] frames)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(0xa1b2c3d4u);
            writer.Write((ushort)2);
            writer.Write((ushort)4);
            writer.Write(0);
            writer.Write(0u);
            writer.Write(65535u);
            writer.Write(127u);
            foreach (byte[] frame in frames)
            {
                writer.Write(1700000000u);
                writer.Write(0u);
                writer.Write((uint)frame.Length);
                writer.Write((uint)frame.Length);
                writer.Write(frame);
            }
            return stream.ToArray();
        }
    }
}
