/*
 * Checks the arguments (exit code 2 without an existing data folder), starts a StandInServer on
 * that folder, then blocks until Ctrl+C sets the stop event.
 */
using System;
using System.IO;
using System.Threading;

namespace Server
{
    /// <summary>
    /// <c>dotnet run --project stubs/Server -- &lt;data folder&gt; [port] [log file]</c>: serves the
    /// data folder on 127.0.0.1 (port 8765 unless named) until the input ends or Ctrl+C.
    /// </summary>
    public static class Program
    {
        public const int DefaultPort = 8765;

        public static int Main(string[] args)
        {
            if (args.Length < 1 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: Server <data folder> [port] [log file]");
                return 2;
            }
            int port = args.Length > 1 ? int.Parse(args[1]) : DefaultPort;
            string log = args.Length > 2 ? args[2] : "requests.log";
            using (StandInServer server = new StandInServer(args[0], port, log))
            {
                server.Start();
                Console.WriteLine("server stand-in: " + server.Url + " serving " + Path.GetFullPath(args[0]) + ", requests logged to " + Path.GetFullPath(log));
                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
