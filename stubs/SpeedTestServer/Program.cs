/*
 * Runs the loopback speed-test server stand-in by hand: SpeedTestServer.exe [port]. The server
 * list holds this server only; the process runs until Enter is pressed.
 */
using System;

namespace SpeedTestServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            using (LoopbackSpeedTestServer server = new LoopbackSpeedTestServer(port))
            {
                server.Start();
                server.AddServer(1, "Loopback", 0, 0);
                Console.WriteLine("Speed-test server on " + server.Host + ", base URL " + server.BaseUrl);
                Console.ReadLine();
            }
        }
    }
}
