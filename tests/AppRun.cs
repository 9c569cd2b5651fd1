using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Server;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// The app as a user runs it: the server stand-in in this process, serving a copy of
    /// tests/data/signin with tests/data/&lt;job&gt; laid over it (and the server time of now), and
    /// the host started as <c>dotnet run --project host</c> starts it, on fresh run data, its
    /// console taking the commands.
    /// </summary>
    internal sealed class AppRun : IDisposable
    {
        /// <summary>The repository's root (the folder of Hotfix.sln).</summary>
        internal static readonly string Root = FindRoot();
        private readonly StringBuilder output = new StringBuilder();
        private readonly StringBuilder screen = new StringBuilder();
        private readonly StandInServer server;
        private Process host;

        public AppRun(string job)
        {
            Data = Temp("data");
            RunData = Temp("run");
            Copy(Path.Combine(Root, "tests", "data", "signin"), Data);
            if (job != null)
            {
                Copy(Path.Combine(Root, "tests", "data", job), Data);
            }
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            File.WriteAllText(Path.Combine(Data, "client-prepare-service", "v1", "systemTime.json"),
                "{\"result\": {\"currentTimestamp\": " + now + "}, \"data\": {\"timestamp\": " + now / 1000 + "}}");
            RequestsLog = Path.Combine(Data, "..", Path.GetFileName(Data) + "-requests.log");
            server = new StandInServer(Data, FreePort(), RequestsLog);
            server.Start();
        }

        /// <summary>The server stand-in's data folder (a copy: a test may add answers to it).</summary>
        public string Data { get; }

        /// <summary>The engine's writable data (HOTFIX_DATA): PlayerPrefs, caches.</summary>
        public string RunData { get; }

        public string RequestsLog { get; }

        /// <summary>Every line the server stand-in logged: method, host, path and query, body.</summary>
        public string[] Requests
        {
            get { return File.Exists(RequestsLog) ? File.ReadAllLines(RequestsLog) : new string[0]; }
        }

        /// <summary>All that the host printed so far.</summary>
        public string Output
        {
            get
            {
                lock (output)
                {
                    return output.ToString();
                }
            }
        }

        /// <summary>Starts the host (again, on the same run data, after <see cref="Quit"/>); waits for its first screen.</summary>
        public void Start()
        {
            string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string dll = Path.Combine(Root, "host", "bin", configuration, "net10.0", "Host.dll");
            Assert.True(File.Exists(dll), dll);
            var start = new ProcessStartInfo("dotnet", "\"" + dll + "\"" + launchArguments)
            {
                WorkingDirectory = Root,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Environment["HOTFIX_DATA"] = RunData;
            start.Environment["HOTFIX_SERVER"] = server.Url;
            host = Process.Start(start);
            host.OutputDataReceived += OnScreen;
            host.ErrorDataReceived += OnOutput;
            host.BeginOutputReadLine();
            host.BeginErrorReadLine();
            WaitForOutput("commands: tree", 60);
        }

        /// <summary>Signs in on the login screen as a new user does, by phone and SMS code; waits for the home page.</summary>
        public string SignIn()
        {
            WaitFor("PopupProtocol.Common [PopupWindow]");
            Do("click PopupProtocol.Common/PopupProtocol/agreeButton");
            Do("type Login.Universal/loginInput/inputPhone 13800001111");
            Do("click Login.Universal/loginInput/checkAgree");
            Do("click Login.Universal/loginInput/btnSMS");
            Do("type Login.Universal/loginInput/inputVeryfyCode 123456");
            Do("click Login.Universal/loginInput/btnLoginWithCode");
            return WaitFor("  HomepageView.Universal [", 60);
        }

        /// <summary>Types one console command (click, type, ...).</summary>
        public void Do(string command)
        {
            host.StandardInput.WriteLine(command);
            Thread.Sleep(300);
        }

        /// <summary>The display tree now.</summary>
        public string Tree()
        {
            int from;
            lock (output)
            {
                from = screen.Length;
            }
            host.StandardInput.WriteLine("tree");
            DateTime end = DateTime.UtcNow.AddSeconds(20);
            int start = -1;
            while (start < 0 && DateTime.UtcNow < end && !host.HasExited)
            {
                Thread.Sleep(100);
                lock (output)
                {
                    start = screen.ToString().IndexOf("GRoot [GRoot]", from, StringComparison.Ordinal);
                }
            }
            Assert.True(start >= 0, "the host printed no tree; log tail:\n" + Tail());
            // The tree is printed at once, on the console's output: its lines are the indented ones
            // after the root (log lines, which start with "[", may come between them).
            Thread.Sleep(300);
            string[] lines;
            lock (output)
            {
                lines = screen.ToString().Substring(start).Split('\n');
            }
            var tree = new StringBuilder(lines[0].TrimEnd('\r')).Append('\n');
            for (int i = 1; i < lines.Length && (lines[i].StartsWith("  ") || lines[i].StartsWith("[")); i++)
            {
                if (lines[i].StartsWith("  "))
                {
                    tree.Append(lines[i].TrimEnd('\r')).Append('\n');
                }
            }
            return tree.ToString();
        }

        /// <summary>Asks for the tree until it holds <paramref name="text"/>; gives that tree.</summary>
        public string WaitFor(string text, int seconds = 30)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            string tree;
            do
            {
                tree = Tree();
                if (tree.Contains(text))
                {
                    return tree;
                }
                Thread.Sleep(300);
            }
            while (DateTime.UtcNow < end);
            Assert.Fail("the screen never showed \"" + text + "\"; last tree:\n" + tree + "\nlog tail:\n" + Tail());
            return null;
        }

        /// <summary>Waits until the server stand-in has logged a request holding <paramref name="text"/>; gives that line.</summary>
        public string WaitForRequest(string text, int seconds = 30)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            do
            {
                string line = Requests.FirstOrDefault(r => r.Contains(text));
                if (line != null)
                {
                    return line;
                }
                Thread.Sleep(200);
            }
            while (DateTime.UtcNow < end);
            Assert.Fail("no request \"" + text + "\" reached the server stand-in; log tail:\n" + Tail());
            return null;
        }

        /// <summary>Quits the host and waits for it to end.</summary>
        public void Quit()
        {
            if (host == null)
            {
                return;
            }
            try
            {
                host.StandardInput.WriteLine("quit");
                if (!host.WaitForExit(30000))
                {
                    host.Kill(true);
                }
            }
            catch (InvalidOperationException)
            {
            }
            host.Dispose();
            host = null;
        }

        public void Dispose()
        {
            Quit();
            server.Dispose();
            TryDelete(Data);
            TryDelete(RunData);
            if (File.Exists(RequestsLog))
            {
                File.Delete(RequestsLog);
            }
        }

        public string WaitForOutput(string text, int seconds = 30, int from = 0)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                string all = Output;
                if (all.IndexOf(text, Math.Min(from, all.Length), StringComparison.Ordinal) >= 0)
                {
                    return all;
                }
                if (host.HasExited)
                {
                    break;
                }
                Thread.Sleep(100);
            }
            Assert.Fail("the host never printed \"" + text + "\"; log tail:\n" + Tail());
            return null;
        }

        private string Tail()
        {
            string all = Output;
            return all.Length > 6000 ? all.Substring(all.Length - 6000) : all;
        }

        /// <summary>The console's output (the trees and the log), kept apart from its errors too.</summary>
        private void OnScreen(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                lock (output)
                {
                    screen.AppendLine(e.Data);
                }
            }
            OnOutput(sender, e);
        }

        private void OnOutput(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                lock (output)
                {
                    output.AppendLine(e.Data);
                }
            }
        }

        private static string FindRoot()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Hotfix.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            return root;
        }

        private static string Temp(string what)
        {
            string path = Path.Combine(Path.GetTempPath(), "hotfix-" + what + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Copies every file of <paramref name="from"/> (when it is there) into <paramref name="to"/>, keeping their paths.</summary>
        internal static void Copy(string from, string to)
        {
            if (!Directory.Exists(from))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        /// <summary>A free port of this machine for a server stand-in.</summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void TryDelete(string dir)
        {
            try
            {
                Directory.Delete(dir, true);
            }
            catch (IOException)
            {
            }
        }

        private string launchArguments = "";

        /// <summary>
        /// Starts the host as a launcher starts the app for a special mode (a course preview, ...):
        /// with <c>-launchArgument</c> and the mode's JSON; waits for its first screen.
        /// </summary>
        public void Start(string launchArgument)
        {
            launchArguments = " -launchArgument \"" + launchArgument.Replace("\"", "\\\"") + "\"";
            Start();
        }
    }
}
