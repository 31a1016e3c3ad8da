/*
 * Logs in to a Linux device over SSH with a private key or a password, then runs a fixed series of
 * probes and reports each one as a line through DidFinishConfigCheckWithResultsEvent. The probes
 * cover the hardware model, USB devices, sudo group membership, the iw, iwlist, ifconfig and
 * tcpdump tools, the network interfaces, monitor mode, capture and band support. Some probes run
 * as one-shot SshCommand calls, and others are typed into the shellStream field through
 * sendCommand, which writes, sleeps and reads back whatever the terminal printed. TestConnection
 * keeps the text of the last problem found in outMessage and returns it. A "Finished" event closes
 * the run after a failed connection, after an exception and after a normal end.
 */
using MahApps.Metro.IconPacks;
using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace WiFiScanner.Classes.SSH
{
    public class SSHDeviceConfigChecker
    {
        /// <summary>
        /// checkType takes "LoginCheck", "CommandsCheck" or "Finished" in this class, and result is
        /// the text line to show.
        /// </summary>
        public delegate void DidFinishConfigCheckWithResults(string checkType, string result, bool isPassed);
        /// <summary>
        /// Starting from an empty delegate lets every raise below run without a null check, even
        /// with no subscribers.
        /// </summary>
        public event DidFinishConfigCheckWithResults DidFinishConfigCheckWithResultsEvent = delegate (string checkType, string result, bool isPassed) { };
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SSHDeviceConfigChecker));
        /// <summary>
        /// TestConnection assigns this, and every later sendCommand in the same run types into it,
        /// so shell state such as the monitor mode set earlier carries into later probes.
        /// </summary>
        ShellStream shellStream;
        public string TestConnection(string host, string username, string password, int port = 22, string interfaceName = "wlan0", string sshKey = null)
        {
            string outMessage = "";
            SshClient client = null;
            try
            {

                // Selects which pair of success or failure messages is reported after Connect.
                bool haveSSHKey = false;
                if (!string.IsNullOrEmpty(sshKey))
                {
                    // The key text is read as ASCII bytes. When a password is also given, it
                    // serves only as the key's passphrase and is not offered as a login password.
                    MemoryStream stream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(sshKey));
                    PrivateKeyFile keyFile = null;
                    if (!string.IsNullOrEmpty(password))
                    {
                        keyFile = new PrivateKeyFile(stream, password);
                    }
                    else
                    {
                        keyFile = new PrivateKeyFile(stream);
                    }

                    var keyFiles = new[] { keyFile };

                    haveSSHKey = true;
                    var authenticationMethods = new List<AuthenticationMethod>();
                    // Public-key authentication is the only method given to the client, so no
                    // password fallback is tried.
                    authenticationMethods.Add(new PrivateKeyAuthenticationMethod(username, keyFiles));
                    var connectionInfo = new ConnectionInfo(host, port, username, authenticationMethods.ToArray());
                    client = new SshClient(connectionInfo);
                }
                else
                {
                    client = new SshClient(host, port, username, password);
                }

                // Each host key the server presents is accepted without comparison, so the first
                // connection to a new device needs no prior known-hosts entry.
                client.HostKeyReceived += delegate (object sender, HostKeyEventArgs e)
                {
                    e.CanTrust = true;
                };

                logger.Info("Testing SSH Device connection for IP:" + host + " Port:" + port.ToString() + " Username:" + username + " Password: ******");
                // Refused connections, bad credentials and unreachable hosts make Connect throw,
                // and the catch at the end of the method turns that into the returned message.
                client.Connect();

                if (client.IsConnected)
                {
                    // Cleared here, so a run in which no later probe records a problem returns
                    // null.
                    outMessage = null;
                    if (haveSSHKey)
                    {
                        DidFinishConfigCheckWithResultsEvent("LoginCheck", "Checking SSH connection to IP: " + host + " Port:" + port.ToString() + "....: Pass", true);
                        DidFinishConfigCheckWithResultsEvent("LoginCheck", "Checking Username: " + username + " using SSH Key (Password): ........: Pass", true);
                    }
                    else
                    {
                        DidFinishConfigCheckWithResultsEvent("LoginCheck", "Checking SSH connection to IP: " + host + " Port:" + port.ToString() + "....: Pass", true);
                        DidFinishConfigCheckWithResultsEvent("LoginCheck", "Checking  Username: " + username + " Password: ****** ..........: Pass", true);
                    }


                }
                else
                {
                    // Reached only when Connect returns without throwing but the client still
                    // reports itself disconnected. The run ends right after these messages.
                    DidFinishConfigCheckWithResultsEvent("LoginCheck", "Checking SSH connection to IP: " + host + " Port:" + port.ToString() + "....: Fail", true);
                    if (haveSSHKey)
                    {
                        DidFinishConfigCheckWithResultsEvent("LoginCheck", "Please check Host, Port, Username and SSHKey (password) are correct.", true);
                    }
                    else
                    {
                        DidFinishConfigCheckWithResultsEvent("LoginCheck", "Please check Host, Port, Username and password are correct.", true);

                    }

                    DidFinishConfigCheckWithResultsEvent("Finished", "", true);
                    return "SSH connection to the device failed.";
                }



                // Runs as its own one-shot command, separate from the interactive shell opened
                // below.
                string cmdResult = client.CreateCommand("cat /proc/device-tree/model ").Execute();
                if (!String.IsNullOrEmpty(cmdResult))
                {
                    // Removes every character outside tab, LF, CR and printable ASCII, such as the
                    // trailing NUL that device-tree strings carry, so the model prints as plain
                    // text.
                    cmdResult = Regex.Replace(cmdResult, "[^\u0009\u000A\u000D\u0020-\u007E]", "");
                }
                logger.Info("sudo command output : " + cmdResult);
                DidFinishConfigCheckWithResultsEvent("CommandsCheck", "Checking device hardware model........................: " + cmdResult, true);

                // Opens an interactive terminal of 80 columns by 24 rows with an 800 by 800 pixel
                // size and a 1024-byte buffer.
                shellStream = client.CreateShellStream("iwlist", 80, 24, 800, 800, 1024);
                // Its output is thrown away. The call only soaks up whatever the terminal printed
                // on login, so the next read starts from fresh output.
                sendCommand("cls", shellStream);

                cmdResult = sendCommand("lsusb", shellStream).ToString();

                if (!String.IsNullOrEmpty(cmdResult))
                {
                    // Keeps the second through fourth-from-last lines of the captured terminal
                    // text to trim the lines around the listing.
                    string formattedOutput = formatShellStreamOutput(cmdResult, 1, 3);
                    DidFinishConfigCheckWithResultsEvent("CommandsCheck", "Listing USB adapters / hardware connected to your device.: " + "\n" + formattedOutput, true);
                }
                else
                {
                    DidFinishConfigCheckWithResultsEvent("CommandsCheck", "Listing USB adapters / hardware connected to your device.: Fail", true);

                }

                // Run check for sudo
                cmdResult = client.CreateCommand("groups " + QuoteShellArgument(username)).Execute();
                logger.Info("sudo command output : " + cmdResult);
                string message = "Checking for root user access.....................:";
                // Tracks whether the "groups" output already proves sudo membership. When it does
                // not, the getent fallback below gets a second try.
                bool firstCommandExecuteSuccesful = true;
                // Failed to execute first command, fallback to alternative
                if (string.IsNullOrEmpty(cmdResult))
                {
                    message += " Fail";
                    firstCommandExecuteSuccesful = false;
                }
                else
                {
                    // Unexpected failed value
                    if (!cmdResult.Contains("sudo"))
                    {
                        // Set only when "groups" printed something without "sudo". An empty result
                        // leaves outMessage as it was.
                        outMessage = "Root user permissions are needed for scanning to work.";
                        message += " Fail";
                        firstCommandExecuteSuccesful = false;
                    }
                    else
                    {
                        message += " Pass";
                    }
                }

                if (!firstCommandExecuteSuccesful)
                {
                    // Fallbacks to check for sudo
                    message = "Checking for root user access.....................:";
                    logger.Error("first command to check sudo failed, falling back to alternative command...");

                    // Lists the root, wheel, adm and admin group entries and keeps the lines that
                    // contain the username, ignoring case. Any such line counts as root access and
                    // clears the earlier root-permission message.
                    cmdResult = client.CreateCommand("getent group root wheel adm admin | grep -i " + QuoteShellArgument(username)).Execute();
                    logger.Info("second sudo command output : " + cmdResult);

                    if (!string.IsNullOrEmpty(cmdResult))
                    {
                        message += " Pass";
                        outMessage = null;
                    }
                    else
                    {
                        message += " Fail";
                    }


                }

                // One combined access line is sent whichever path decided it.
                DidFinishConfigCheckWithResultsEvent("LoginCheck", message, false);
                logger.Info("Connection to device isSuccessful.. ");


                // Error output is appended, so the "command not found" text that the shell writes
                // to stderr becomes visible to the check below.
                cmdResult = ExecuteWithErrors(client, "sudo iw");
                message = "Checking for iw command...........................:";
                // Only that exact phrase fails a tool check. A tool that prints a usage text or
                // some other error still counts as Pass, and the same rule holds for iwlist,
                // ifconfig and tcpdump below. Each failure overwrites outMessage, so the last
                // missing tool is the one returned.
                if (!String.IsNullOrEmpty(cmdResult) && cmdResult.ToLower().Contains("command not found"))
                {
                    message += " Fail";
                    outMessage = "The iw command was not found on the device.";
                }
                else
                {
                    message += " Pass";
                }

                DidFinishConfigCheckWithResultsEvent("CommandsCheck", message, false);

                cmdResult = ExecuteWithErrors(client, "iwlist");
                message = "Checking for iwlist command.......................:";
                if (!String.IsNullOrEmpty(cmdResult) && cmdResult.ToLower().Contains("command not found"))
                {
                    message += " Fail";
                    outMessage = "The iwlist command was not found on the device.";
                }
                else
                {
                    message += " Pass";
                }

                DidFinishConfigCheckWithResultsEvent("CommandsCheck", message, false);

                cmdResult = ExecuteWithErrors(client, "ifconfig");
                message = "Checking for ifconfig command.....................:";
                if (!String.IsNullOrEmpty(cmdResult) && cmdResult.ToLower().Contains("command not found"))
                {
                    message += " Fail";
                    outMessage = "The ifconfig command was not found on the device.";
                }
                else
                {
                    message += " Pass";
                }

                DidFinishConfigCheckWithResultsEvent("CommandsCheck", message, false);

                cmdResult = ExecuteWithErrors(client, "sudo tcpdump -D");
                message = "Checking for tcpdump command......................:";
                if (!String.IsNullOrEmpty(cmdResult) && cmdResult.ToLower().Contains("command not found"))
                {
                    message += " Fail";
                    outMessage = "The tcpdump command was not found on the device.";
                }
                else
                {
                    message += " Pass";
                }

                DidFinishConfigCheckWithResultsEvent("CommandsCheck", message, false);

                // With -o each interface sits on one line such as "3: wlan0: <...>". Splitting on
                // ": " and printing field two leaves only the names.
                cmdResult = client.CreateCommand("sudo ip -o link show | awk -F': ' '{print $2}'").Execute();
                message = "Checking for network interfaces...................: ";
                if (!String.IsNullOrEmpty(cmdResult))
                {
                    // Puts the name list on one line, for example "lo\nwlan0\n" becomes "lo wlan0
                    // ".
                    cmdResult = cmdResult.Replace('\n', ' ');
                }
                DidFinishConfigCheckWithResultsEvent("CommandsCheck", message + cmdResult, true);


                message = "Checking for configured interface " + interfaceName + " on device.:";
                // All remaining interface probes run only when the configured name appears in that
                // list. Otherwise the else branch records the missing interface and skips them.
                if (!String.IsNullOrEmpty(cmdResult) && cmdResult.Contains(interfaceName))
                {
                    DidFinishConfigCheckWithResultsEvent("CommandsCheck", message + " Pass", true);

                    message = "Checking if " + interfaceName + " is available for use............: ";
                    // The grep pair keeps only lines that hold both "inet" and "netmask", meaning
                    // an address is assigned.
                    cmdResult = client.CreateCommand("ifconfig " + QuoteShellArgument(interfaceName) + " | grep -i \"inet\" | grep -i \"netmask\"").Execute();

                    logger.Debug("ifconfig output is: " + cmdResult);

                    // An interface with an address is reported as not available. Empty output
                    // means no IPv4 address is set, and that counts as Pass.
                    if (!String.IsNullOrEmpty(cmdResult) && (cmdResult.ToLower().Contains("inet") || cmdResult.ToLower().Contains("netmask")))
                    {
                        message += " Fail";
                    }
                    else
                    {
                        message += " Pass";
                    }

                    DidFinishConfigCheckWithResultsEvent("CommandsCheck", message, false);

                    logger.Debug("checking monitor mode on " + interfaceName + " interface..");
                    // Only stdout goes to /dev/null, so any error text from iw still reaches the
                    // terminal and can be matched on "failed" below.
                    cmdResult = sendCommand("sudo iw dev " + QuoteShellArgument(interfaceName) + " set type monitor > /dev/null", shellStream).ToString();
                    message = "Checking for monitor mode on " + interfaceName + " interface......:";
                    if (!String.IsNullOrEmpty(cmdResult) && cmdResult.ToLower().Contains("failed"))
                    {
                        message += " Fail";
                    }
                    else
                    {
                        message += " Pass";
                    }
                    DidFinishConfigCheckWithResultsEvent("CommandsCheck", message, true);
                    // Fixes the interface on channel 1 at 20 MHz width, then has tcpdump stop
                    // after five beacon or probe-response frames. The tcpdump part has no sudo
                    // prefix, so a capture permission error shows up in the terminal text.
                    string getChannel = "sudo iw " + QuoteShellArgument(interfaceName) + " set channel 1 HT20 > /dev/null" + " && " + "tcpdump -i " + QuoteShellArgument(interfaceName) + " -G 5 -c 5 subtype beacon or subtype probe-resp";

                    cmdResult = sendCommand(getChannel, shellStream).ToString();
                    logger.Debug("tcdpump output is: " + cmdResult);

                    // Only the permission message marks capture as failed. Any other output,
                    // including none, is reported as Pass.
                    if (!String.IsNullOrEmpty(cmdResult) && cmdResult.Contains("You don't have permission"))
                    {
                        // Trims the surrounding terminal lines for the report. If trimming leaves
                        // nothing, the raw text is shown instead.
                        string formattedOutput = formatShellStreamOutput(cmdResult, 1, 3);
                        if (!string.IsNullOrEmpty(formattedOutput))
                        {
                            cmdResult = formattedOutput;
                        }
                        DidFinishConfigCheckWithResultsEvent("CommandsCheck", "Checking for tcpdump capture on " + interfaceName + ".............: Fail (" + cmdResult + ")", false);
                    }
                    else
                    {
                        DidFinishConfigCheckWithResultsEvent("CommandsCheck", "Checking for tcpdump capture on " + interfaceName + ".............: Pass", false);
                    }


                    getChannel = "iwlist " + QuoteShellArgument(interfaceName) + " channel";
                    cmdResult = sendCommand(getChannel, shellStream).ToString();

                    if (!String.IsNullOrEmpty(cmdResult))
                    {
                        // The band test is a plain text search of the iwlist channel listing. A
                        // listing that contains "2.412" counts as 2.4 GHz support, and one that
                        // contains "5.18" counts as 5 GHz support.
                        if (cmdResult.Contains("2.412"))
                        {
                            DidFinishConfigCheckWithResultsEvent("CommandsCheck", "Checking if 2.4 GHz scanning is supported.........: " + "Supported", true);
                        }
                        else
                        {
                            DidFinishConfigCheckWithResultsEvent("CommandsCheck", "Checking if 2.4 GHz scanning is supported.........: " + "Not supported", true);
                        }

                        if (cmdResult.Contains("5.18"))
                        {
                            DidFinishConfigCheckWithResultsEvent("CommandsCheck", "Checking if 5 GHz scanning is supported...........: " + "Supported", true);
                        }
                        else
                        {
                            DidFinishConfigCheckWithResultsEvent("CommandsCheck", "Checking if 5 GHz scanning is supported...........: " + "Not supported", true);
                        }
                    }
                    else
                    {
                        DidFinishConfigCheckWithResultsEvent("CommandsCheck", "Checking if 2.4 GHz scanning is supported...........: " + "Not supported", true);
                        DidFinishConfigCheckWithResultsEvent("CommandsCheck", "Checking if 5 GHz scanning is supported...........: " + "Not supported", true);
                    }


                    logger.Debug("Checking for 6GHz support...");
                    // This probe queries phy0 by name, independent of interfaceName.
                    getChannel = "sudo iw phy phy0 channels";
                    cmdResult = sendCommand(getChannel, shellStream).ToString();
                    message = "Checking if 6 GHz scanning is supported............: ";
                    if (!String.IsNullOrEmpty(cmdResult))
                    {
                        // A listing that contains the text "6135" is reported as 6 GHz support.
                        if (cmdResult.Contains("6135"))
                        {
                            message += "Supported";
                        }
                        else
                        {
                            message += "Not supported";
                        }
                    }
                    else
                    {
                        message += "Not supported";
                    }
                    DidFinishConfigCheckWithResultsEvent("CommandsCheck", message, false);


                }
                else
                {
                    DidFinishConfigCheckWithResultsEvent("CommandsCheck", message + " Fail", true);
                    DidFinishConfigCheckWithResultsEvent("CommandsCheck", "\nConfigured interface " + interfaceName + " not found, no further checks can be performed.", true);
                    outMessage = "Configured interface " + interfaceName + " not found on the device.";
                }

                // The blank line and banner are sent on both the found and not-found interface
                // paths, before "Finished".
                DidFinishConfigCheckWithResultsEvent("CommandsCheck", "", true);
                DidFinishConfigCheckWithResultsEvent("CommandsCheck", "*****Configuration Check Completed *****", true);
                DidFinishConfigCheckWithResultsEvent("Finished", "", true);


                // Errors while closing the shell are ignored, so Disconnect still runs.
                if (shellStream != null)
                {
                    try
                    {
                        shellStream.Close();
                    }
                    catch (Exception)
                    {

                    }
                }
                if (client != null)
                {
                    client.Disconnect();
                }
            }
            catch (Exception ex)
            {
                // A key that cannot be parsed, a failed connection or any command error all end up
                // here. The exception text becomes both the return value and the "Finished"
                // result.
                logger.Error(ex);
                outMessage = ex.Message;
                DidFinishConfigCheckWithResultsEvent("CommandsCheck", ex.Message, true);
                DidFinishConfigCheckWithResultsEvent("Finished", ex.Message, true);
            }
            // null when the check ran through; otherwise what stopped it or is missing.
            return outMessage;
        }

        /// <summary>
        /// Runs a command and returns its output followed by its error output, where the shell
        /// reports a missing command.
        /// </summary>
        static string ExecuteWithErrors(SshClient client, string commandText)
        {
            SshCommand command = client.CreateCommand(commandText);
            string output = command.Execute();
            return output + command.Error;
        }

        /// <summary>
        /// Wraps the value in single quotes so the shell passes it as one literal word. Each
        /// embedded quote becomes '\'' (close, escaped quote, reopen), so O'Neil turns into
        /// 'O'\''Neil'. Null turns into an empty quoted argument.
        /// </summary>
        static string QuoteShellArgument(string value)
        {
            if (value == null)
            {
                return "''";
            }
            return "'" + value.Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Keeps lines startIndex through Length - linesToSkipFromLast - 1. For "a\nb\nc\nd\ne\n"
        /// with (1, 3), the split gives six entries including a trailing empty one, indices 1 and 2
        /// are kept, and the result is "b\nc\n".
        /// </summary>
        string formatShellStreamOutput(string output, int startIndex, int linesToSkipFromLast)
        {
            string formattedOutput = output;
            try
            {
                if (!string.IsNullOrEmpty(output))
                {
                    string[] lines = output.Split('\n');
                    string newOutput = "";

                    // Text with no newline comes back unchanged. With (1, 3) and four or fewer
                    // split entries, the loop never runs and an empty string is returned.
                    if (lines.Length > 1)
                    {
                        for (int i = startIndex; i < lines.Length - linesToSkipFromLast; i++)
                        {
                            string line = lines[i];
                            newOutput += line + "\n";
                        }
                        formattedOutput = newOutput;
                    }

                }
            }catch(Exception e)
            {
                logger.Error("formatShellStreamOutput: can't format - " + e.Message);
            }
            return formattedOutput;


        }

        /// <summary>
        /// The caller set AutoFlush, so the command line reaches the device at once. The loop then
        /// checks every 500 ms, with no time limit, until the stream holds data.
        /// </summary>
        void WriteStream(string cmd, StreamWriter writer, ShellStream stream)
        {
            writer.WriteLine(cmd);

            logger.Info("Wrote: " + cmd);
            while (stream.Length == 0)
                System.Threading.Thread.Sleep(500);
        }

        /// <summary>
        /// Gathers every line until ReadLine returns null. AppendLine ends each line with
        /// Environment.NewLine, not with the device's own line ending.
        /// </summary>
        StringBuilder ReadStream(StreamReader reader)
        {
            StringBuilder outResult = new StringBuilder();
            outResult.Clear();
            outResult.Length = 0;
            string result = "";
            logger.Info("waiting to read the line...");
            while ((result = reader.ReadLine()) != null)
            {
                logger.Debug("Line is: " + result);
                outResult.AppendLine(result);
            }

            return outResult;
        }

        /// <summary>
        /// The reader and writer are not disposed, because disposing either one would close the
        /// shared shell stream that later probes still use.
        /// </summary>
        public StringBuilder sendCommand(string customCMD, ShellStream stream)
        {
            StringBuilder outResult = new StringBuilder();
            outResult.Clear();
            outResult.Length = 0;
            StreamReader reader = new StreamReader(stream);
            StreamWriter writer = new StreamWriter(stream);
            writer.AutoFlush = true;

            logger.Info("waiting for data to be available on stream....");
            // When nothing is waiting, the command is written, WriteStream waits for the reply to
            // start, and a further 3 s pause lets more output arrive before the final read.
            if (!stream.DataAvailable)
            {
                while (!stream.DataAvailable) {
                    WriteStream(customCMD, writer, stream);
                    System.Threading.Thread.Sleep(3000);
                }
            }
            else
            {
                // When output is already waiting, it is read and thrown away after 3 s, so the
                // result holds only what follows this command. The command is then written, and a
                // 5 s pause lets its output build up.
                System.Threading.Thread.Sleep(3000);
                ReadStream(reader);
                WriteStream(customCMD, writer, stream);
                System.Threading.Thread.Sleep(5000);
            }

            logger.Info("reading stream...");
            // The returned text is everything read after the command was sent, whatever the
            // terminal printed along with the command's own output.
            outResult = ReadStream(reader);
            return outResult;

        }
    }
}
