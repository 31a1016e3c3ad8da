/*
 * Runs the loopback file server stand-in by hand: FileServer.exe FOLDER [port] serves each file of
 * FOLDER at "/name" (e.g. the OUI lists, the appcast and the suggestions) until Enter is pressed.
 */
using System;
using System.IO;

namespace FileServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int port = args.Length > 1 ? int.Parse(args[1]) : 0;
            using (LoopbackFileServer server = new LoopbackFileServer(port))
            {
                foreach (string file in Directory.GetFiles(args[0]))
                {
                    server.Put("/" + Path.GetFileName(file), File.ReadAllBytes(file));
                }
                Console.WriteLine("Serving " + args[0] + " at " + server.BaseUrl);
                Console.ReadLine();
            }
        }
    }
}
