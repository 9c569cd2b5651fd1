using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using Scripts.Application;
using Scripts.Application.Models;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;

namespace Host
{
    /// <summary>
    /// Plays the engine's part: one main thread whose SynchronizationContext the frame loop pumps,
    /// the framework's modules, <c>Entry.Initialize()</c> and <c>Entry.Startup()</c>, then frames.
    /// The console is the screen and the touch: see <see cref="ConsoleScreen"/>.
    /// </summary>
    public static class Program
    {
        private const float FrameSeconds = 1f / 30f;

        /// <summary>Where the app's settings put its servers by default.</summary>
        private const string DefaultServer = "http://127.0.0.1:8080";

        public static int Main(string[] args)
        {
            var context = new FrameSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(context);

            PointSettingsAtServer(Environment.GetEnvironmentVariable("HOTFIX_SERVER"));
            AppModule.Initialize();
            UIModule.Initialize();
            // The engine finds the hot-update assembly's entry by name, as it loads the assembly at run time.
            Type entry = typeof(AppModule).Assembly.GetType("Scripts.Hotfix.Entry");
            if (entry == null)
            {
                Console.WriteLine("host: Scripts.Hotfix.Entry is not in this build (README: Left out of the build)");
            }
            else
            {
                TableLoader.OnTableLoaded = (Action<string, byte[]>)Delegate.CreateDelegate(
                    typeof(Action<string, byte[]>), entry.GetMethod("LoadTable"));
                entry.GetMethod("Initialize").Invoke(null, null);
                entry.GetMethod("Startup").Invoke(null, null);
            }

            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.Add("quit");
            });
            reader.IsBackground = true;

            var screen = new ConsoleScreen();
            // Start-up runs until the first screen stands (or a few seconds pass), then two seconds
            // more for what that screen opens at once; then the tree is shown.
            RunFrames(context, 150, () => screen.HasScreen);
            RunFrames(context, 60, () => false);
            screen.PrintTree();
            reader.Start();
            Console.WriteLine("commands: tree, click <path>, type <path> <text>, quit");
            while (!EngineLoop.QuitRequested)
            {
                RunFrames(context, 1, () => false);
                while (lines.TryTake(out string line))
                {
                    if (!screen.Execute(line))
                    {
                        EngineLoop.Shutdown();
                        return 0;
                    }
                    RunFrames(context, 5, () => false);
                }
            }
            EngineLoop.Shutdown();
            return 0;
        }

        /// <summary>
        /// With HOTFIX_SERVER set, the app's servers that its settings name on this machine
        /// (<see cref="GlobalSettings"/>: the gateway, the pages it links to) are the server stand-in.
        /// </summary>
        private static void PointSettingsAtServer(string server)
        {
            if (string.IsNullOrEmpty(server))
            {
                return;
            }
            foreach (Type settings in new[] { typeof(GlobalSettings), typeof(GlobalSetting) })
            {
                foreach (FieldInfo field in settings.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    string value = field.FieldType == typeof(string) ? (string)field.GetValue(null) : null;
                    if (value != null && value.StartsWith(DefaultServer, StringComparison.Ordinal))
                    {
                        field.SetValue(null, server.TrimEnd('/') + value.Substring(DefaultServer.Length));
                    }
                }
            }
        }

        /// <summary>Runs up to <paramref name="count"/> frames, stopping early once <paramref name="done"/> holds.</summary>
        internal static void RunFrames(FrameSynchronizationContext context, int count, Func<bool> done)
        {
            for (int i = 0; i < count && !done() && !EngineLoop.QuitRequested; i++)
            {
                Frame(context);
                Thread.Sleep((int)(FrameSeconds * 1000));
            }
        }

        private static void Frame(FrameSynchronizationContext context)
        {
            context.Pump();
            EngineLoop.Tick(FrameSeconds);
            context.Pump();
        }
    }
}
