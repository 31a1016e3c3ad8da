using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

namespace WiFiScanner.Tests.Prefs
{
    /// <summary>
    /// Starts the loopback stand-ins of stubs/ (SSH board, licence server) for the tests.
    /// </summary>
    internal static class StandIns
    {
        /// <summary>
        /// Path of a file under the repository root, found upwards from the test binaries or sources.
        /// </summary>
        public static string RepoPath(string relative, [CallerFilePath] string sourceFile = "")
        {
            // The binaries may be built outside the checkout; this source file is inside it.
            foreach (string start in new[] { AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(sourceFile) })
            {
                DirectoryInfo dir = new DirectoryInfo(start);
                while (dir != null && !File.Exists(Path.Combine(dir.FullName, relative)))
                {
                    dir = dir.Parent;
                }
                if (dir != null)
                {
                    return Path.Combine(dir.FullName, relative);
                }
            }
            throw new FileNotFoundException(relative);
        }

        /// <summary>
        /// The one condition for SSH tests: the board stand-in needs sshd and root (test user).
        /// </summary>
        public static bool SshBoardAvailable
        {
            get { return File.Exists("/usr/sbin/sshd") && Environment.UserName == "root"; }
        }

        /// <summary>
        /// Runs a command to its end (bounded) and returns its "KEY=value" output lines.
        /// </summary>
        public static Dictionary<string, string> Run(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                string errors = process.StandardError.ReadToEnd();
                if (!process.WaitForExit(60000) || process.ExitCode != 0)
                {
                    throw new InvalidOperationException(file + " " + arguments + " failed: " + errors);
                }
                return ParseValues(output);
            }
        }

        public static Dictionary<string, string> ParseValues(string output)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in output.Split('\n'))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    values[line.Substring(0, equals)] = line.Substring(equals + 1).Trim();
                }
            }
            return values;
        }
    }

    /// <summary>
    /// A fact that is skipped when the SSH board stand-in can't run here.
    /// </summary>
    public sealed class SshBoardFactAttribute : FactAttribute
    {
        public SshBoardFactAttribute()
        {
            if (!StandIns.SshBoardAvailable)
            {
                Skip = "SSH board stand-in needs root and openssh-server (bash stubs/sshboard/setup.sh install)";
            }
        }
    }

    /// <summary>
    /// A theory that is skipped when the SSH board stand-in can't run here.
    /// </summary>
    public sealed class SshBoardTheoryAttribute : TheoryAttribute
    {
        public SshBoardTheoryAttribute()
        {
            if (!StandIns.SshBoardAvailable)
            {
                Skip = "SSH board stand-in needs root and openssh-server (bash stubs/sshboard/setup.sh install)";
            }
        }
    }

    /// <summary>
    /// One sshd stand-in on 127.0.0.1 for a test class; stopped by its pid when done.
    /// </summary>
    public sealed class SshBoardFixture : IDisposable
    {
        public string StateFolder { get; }
        public int Port { get; }
        public string User { get; }
        public string Password { get; }
        public string PrivateKey { get; }

        public SshBoardFixture()
        {
            StateFolder = TestEnvironment.NewTempFolder();
            if (!StandIns.SshBoardAvailable)
            {
                return;
            }
            Dictionary<string, string> values = StandIns.Run("bash", "\"" + StandIns.RepoPath("stubs/sshboard/setup.sh") + "\" start \"" + StateFolder + "\"");
            Port = int.Parse(values["PORT"]);
            User = values["USER"];
            Password = values["PASSWORD"];
            PrivateKey = File.ReadAllText(values["KEY"]);
        }

        /// <summary>
        /// Makes the board report these tools as not installed.
        /// </summary>
        public void SetMissingTools(params string[] tools)
        {
            File.WriteAllText(Path.Combine(StateFolder, "missing"), string.Join("\n", tools) + "\n");
        }

        public void Dispose()
        {
            if (StandIns.SshBoardAvailable)
            {
                StandIns.Run("bash", "\"" + StandIns.RepoPath("stubs/sshboard/setup.sh") + "\" stop \"" + StateFolder + "\"");
            }
        }
    }
}
