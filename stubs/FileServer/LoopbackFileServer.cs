/*
 * Stand-in for the hosts behind the program's OUI, appcast and suggestions URLs: a tiny HTTP
 * server on 127.0.0.1 (a free port) that answers GET requests with the files the test gives it,
 * and 404 for anything else. Tests start it in code; FileServer.exe serves a folder by hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FileServer
{
    /// <summary>
    /// Serves in-memory files over HTTP on the loopback address until disposed.
    /// </summary>
    public sealed class LoopbackFileServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private readonly Thread thread;
        private volatile bool stopped;

        /// <summary>
        /// Starts serving; BaseUrl is "http://127.0.0.1:port".
        /// </summary>
        public LoopbackFileServer(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public string BaseUrl { get; }

        /// <summary>
        /// Serves text (UTF-8) at path, e.g. "/manuf.json".
        /// </summary>
        public void Put(string path, string text)
        {
            Put(path, Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Serves bytes at path.
        /// </summary>
        public void Put(string path, byte[] content)
        {
            lock (files)
            {
                files[path] = content;
            }
        }

        private void Serve()
        {
            while (!stopped)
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
                using (client)
                {
                    try
                    {
                        client.ReceiveTimeout = 5000;
                        NetworkStream stream = client.GetStream();
                        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                        string requestLine = reader.ReadLine() ?? "";
                        string line;
                        while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                        {
                        }
                        string[] parts = requestLine.Split(' ');
                        string path = parts.Length > 1 ? parts[1].Split('?')[0] : "";
                        byte[] body;
                        lock (files)
                        {
                            files.TryGetValue(path, out body);
                        }
                        string status = body == null ? "404 Not Found" : "200 OK";
                        body = body ?? Encoding.ASCII.GetBytes("not found");
                        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: " + body.Length
                            + "\r\nContent-Type: application/octet-stream\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                        stream.Flush();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public void Dispose()
        {
            stopped = true;
            listener.Stop();
            thread.Join(5000);
        }
    }
}
