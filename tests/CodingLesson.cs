using System;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace Hotfix.Tests
{
    /// <summary>
    /// A coding lesson opened from the start as a teacher's preview link opens it: the course of
    /// tests/data/&lt;job&gt;/course zipped into the served data, the app started with the preview's
    /// launch argument; what an earlier session left in the persistent folder (the IDE pages' web
    /// code, settings: tests/data/&lt;job&gt;/persistent); and the page side of those pages, which
    /// the browser stand-in takes from the folder that HOTFIX_BROWSER_PAGE names.
    /// </summary>
    internal sealed class CodingLesson : IDisposable
    {
        private readonly string job;
        private int step;

        public CodingLesson(string job)
        {
            this.job = job;
            App = new AppRun(job);
            PageSide = Path.Combine(Path.GetTempPath(), "hotfix-page-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(PageSide);
            Environment.SetEnvironmentVariable("HOTFIX_BROWSER_PAGE", PageSide);
        }

        public AppRun App { get; }

        /// <summary>The folder the browser stand-in takes the page side from.</summary>
        public string PageSide { get; }

        /// <summary>Zips tests/data/&lt;job&gt;/<paramref name="folder"/> to <paramref name="servedPath"/> of the served data.</summary>
        public void Serve(string folder, string servedPath)
        {
            string target = Path.Combine(App.Data, servedPath);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            ZipFile.CreateFromDirectory(Path.Combine(AppRun.Root, "tests", "data", job, folder), target);
        }

        /// <summary>
        /// Installs what an earlier session left (tests/data/&lt;job&gt;/persistent into the persistent
        /// folder), then starts the preview of course <paramref name="courseId"/>.
        /// </summary>
        public void Preview(int courseId)
        {
            AppRun.Copy(Path.Combine(AppRun.Root, "tests", "data", job, "persistent"), Path.Combine(App.RunData, "persistent"));
            Serve("course", "preview/" + courseId + ".zip");
            App.Start("{\"type\":\"PrewMorton\",\"data\":{\"objectType\":\"Question\",\"objectId\":" + courseId
                + ",\"zipUrl\":\"https://cdn.eduapp.example/preview/" + courseId + ".zip\"}}");
        }

        /// <summary>The page whose URL holds <paramref name="page"/> answers these scripts from now on (JSON object).</summary>
        public void Answers(string page, string answers)
        {
            Put("{\"page\":\"" + page + "\",\"answers\":" + answers + "}");
        }

        /// <summary>The page whose URL holds <paramref name="page"/> calls the app's function with the JSON arguments.</summary>
        public void Calls(string page, string function, string args)
        {
            Put("{\"page\":\"" + page + "\",\"call\":\"" + function + "\",\"args\":" + args + "}");
        }

        /// <summary>Asks for the tree until <paramref name="text"/> has left it; gives that tree.</summary>
        public string WaitForGone(string text, int seconds = 60)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            string tree = App.Tree();
            while (tree.Contains(text) && DateTime.UtcNow < end)
            {
                Thread.Sleep(500);
                tree = App.Tree();
            }
            Xunit.Assert.DoesNotContain(text, tree);
            return tree;
        }

        /// <summary>Waits until the host has printed <paramref name="text"/>; gives all it printed.</summary>
        public string WaitForOutput(string text, int seconds = 30)
        {
            return App.WaitForOutput(text, seconds);
        }

        public void Dispose()
        {
            App.Dispose();
            Environment.SetEnvironmentVariable("HOTFIX_BROWSER_PAGE", null);
            try
            {
                Directory.Delete(PageSide, true);
            }
            catch (IOException)
            {
            }
        }

        private void Put(string action)
        {
            step++;
            string file = Path.Combine(PageSide, step.ToString("D4") + ".json");
            File.WriteAllText(file + ".part", action);
            File.Move(file + ".part", file);
        }
    }
}
