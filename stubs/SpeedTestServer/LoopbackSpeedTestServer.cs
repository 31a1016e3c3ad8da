/*
 * Stands in for the speed-test servers (a host the program talks to): one listener on 127.0.0.1
 * that answers both
 *  - HTTP GET of speedtest-config.php (<settings><client lat lon/></settings>) and
 *    speedtest-servers.php (<settings><servers><server .../></servers></settings>), and
 *  - the TCP line protocol: "HI" -> "HELLO\n" (one write of 6 bytes), "DOWNLOAD n" -> exactly n
 *    bytes, "UPLOAD n" -> reads n bytes less the command line, "PING x" -> "PONG x\n", "QUIT" or
 *    end of stream -> close.
 * Each connection runs on its own thread, with read timeouts so nothing waits forever.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;

namespace SpeedTestServer
{
    /// <summary>
    /// Loopback speed-test server. Add server list entries with AddServer (a null host means this
    /// server itself), then Start; BaseUrl is the address to give the client.
    /// </summary>
    public class LoopbackSpeedTestServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly List<string> serverEntries = new List<string>();
        private Thread acceptThread;
        private volatile bool stopping;

        /// <summary>Latitude of the client, as the configuration reports it.</summary>
        public double ClientLatitude { get; set; }

        /// <summary>Longitude of the client, as the configuration reports it.</summary>
        public double ClientLongitude { get; set; }

        /// <summary>Read timeout of a connection in ms.</summary>
        public int ReadTimeoutMs { get; set; } = 15000;

        /// <summary>Number of TCP test connections accepted so far.</summary>
        public int TestConnections;

        /// <summary>Listens on 127.0.0.1 at the port given, or a free one when 0.</summary>
        public LoopbackSpeedTestServer(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>Port listened on (after Start).</summary>
        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>"127.0.0.1:port" of this server's TCP test service.</summary>
        public string Host
        {
            get { return "127.0.0.1:" + Port; }
        }

        /// <summary>Base address for the configuration and server list.</summary>
        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        /// <summary>Adds a server list entry; host null means this server's own Host.</summary>
        public void AddServer(int id, string name, double lat, double lon, string host = null)
        {
            serverEntries.Add(string.Format(CultureInfo.InvariantCulture,
                "<server url=\"http://{0}/speedtest/upload.php\" lat=\"{1}\" lon=\"{2}\" name=\"{3}\" country=\"Loopback\" cc=\"LB\" sponsor=\"{4}\" id=\"{5}\" host=\"{0}\" />",
                SecurityElement.Escape(host ?? "{SELF}"), lat, lon, SecurityElement.Escape(name), SecurityElement.Escape(name + " sponsor"), id));
        }

        /// <summary>Starts listening and accepting connections.</summary>
        public void Start()
        {
            listener.Start(64);
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "SpeedTestServer accept" };
            acceptThread.Start();
        }

        /// <summary>Stops listening and closes every open connection.</summary>
        public void Stop()
        {
            stopping = true;
            listener.Stop();
            lock (clients)
            {
                foreach (TcpClient client in clients)
                {
                    client.Close();
                }
                clients.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void AcceptLoop()
        {
            while (!stopping)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (clients)
                {
                    clients.Add(client);
                }
                new Thread(() => Serve(client)) { IsBackground = true, Name = "SpeedTestServer connection" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                client.ReceiveTimeout = ReadTimeoutMs;
                client.SendTimeout = ReadTimeoutMs;
                NetworkStream stream = client.GetStream();
                string line = ReadLine(stream);
                if (line == null)
                {
                    return;
                }
                if (line.StartsWith("GET ", StringComparison.Ordinal))
                {
                    ServeHttp(stream, line);
                    return;
                }
                Interlocked.Increment(ref TestConnections);
                byte[] chunk = new byte[65536];
                new Random().NextBytes(chunk);
                while (line != null)
                {
                    string[] parts = line.Trim().Split(' ');
                    string command = parts[0].ToUpperInvariant();
                    if (command == "HI")
                    {
                        Write(stream, "HELLO\n");
                    }
                    else if (command == "PING")
                    {
                        Write(stream, "PONG " + (parts.Length > 1 ? parts[1] : "") + "\n");
                    }
                    else if (command == "DOWNLOAD" && parts.Length > 1)
                    {
                        long size = (long)double.Parse(parts[1], CultureInfo.InvariantCulture);
                        while (size > 0)
                        {
                            int n = (int)Math.Min(size, chunk.Length);
                            stream.Write(chunk, 0, n);
                            size -= n;
                        }
                    }
                    else if (command == "UPLOAD" && parts.Length > 1)
                    {
                        // The size counts the command line itself, as the client sends it.
                        long size = (long)double.Parse(parts[1], CultureInfo.InvariantCulture) - (line.Length + 1);
                        while (size > 0)
                        {
                            int n = stream.Read(chunk, 0, (int)Math.Min(size, chunk.Length));
                            if (n <= 0)
                            {
                                return;
                            }
                            size -= n;
                        }
                    }
                    else if (command == "QUIT")
                    {
                        return;
                    }
                    line = ReadLine(stream);
                }
            }
            catch (Exception)
            {
                // The client went away (reset, broken pipe) or timed out: end this connection.
            }
            finally
            {
                client.Close();
                lock (clients)
                {
                    clients.Remove(client);
                }
            }
        }

        private void ServeHttp(NetworkStream stream, string requestLine)
        {
            string line;
            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                // Skip the request headers.
            }
            string path = requestLine.Split(' ')[1];
            string body;
            string status = "200 OK";
            if (path.Contains("speedtest-config.php"))
            {
                body = string.Format(CultureInfo.InvariantCulture,
                    "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<settings><client ip=\"127.0.0.1\" lat=\"{0}\" lon=\"{1}\" isp=\"Loopback\" isprating=\"3.7\" rating=\"0\" ispdlavg=\"0\" ispulavg=\"0\" /></settings>\n",
                    ClientLatitude, ClientLongitude);
            }
            else if (path.Contains("speedtest-servers.php"))
            {
                body = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<settings><servers>\n"
                    + string.Join("\n", serverEntries).Replace("{SELF}", Host)
                    + "\n</servers></settings>\n";
            }
            else
            {
                status = "404 Not Found";
                body = "";
            }
            byte[] content = Encoding.UTF8.GetBytes(body);
            Write(stream, "HTTP/1.0 " + status + "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: "
                + content.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(content, 0, content.Length);
        }

        /// <summary>Reads one line ending in \n (a \r before it is dropped); null at end of stream.</summary>
        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return line.Length > 0 ? line.ToString() : null;
                }
                if (b == '\n')
                {
                    return line.ToString().TrimEnd('\r');
                }
                if (line.Length > 4096)
                {
                    throw new IOException("line too long");
                }
                line.Append((char)b);
            }
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
