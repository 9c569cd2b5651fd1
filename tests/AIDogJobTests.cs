using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// The AI dog from the start: a hardware course chapter whose C++ question is for the dog board
    /// opens the new C++ hardware IDE, whose page (the browser stand-in's page side) asks the app
    /// through the JS bridge to show the dog; the dog's running panel opens.
    /// </summary>
    public class AIDogJobTests
    {
        private static readonly string Root = FindRoot();

        private static string FindRoot()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Hotfix.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            return root;
        }

        /// <summary>Copies every file of <paramref name="from"/> into <paramref name="to"/>, keeping their paths.</summary>
        private static void CopyInto(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        /// <summary>Puts one thing the page does into the page side's folder.</summary>
        private static void Page(string folder, int step, string action)
        {
            string file = Path.Combine(folder, step.ToString("D4") + ".json");
            File.WriteAllText(file + ".part", action);
            File.Move(file + ".part", file);
        }

        [Fact]
        public void ThePageShowsTheDogAndItsRunningPanelOpens()
        {
            string page = Path.Combine(Path.GetTempPath(), "hotfix-page-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(page);
            Environment.SetEnvironmentVariable("HOTFIX_BROWSER_PAGE", page);
            Environment.SetEnvironmentVariable("HOTFIX_BOARD", "aidog");
            try
            {
                using (var app = new AppRun("hardware"))
                {
                    // The dog's chapter (tests/data/aidog) over the hardware unit; the IDE's web code
                    // is what an earlier session left in the persistent folder.
                    string dog = Path.Combine(Root, "tests", "data", "aidog");
                    CopyInto(Path.Combine(dog, "course"), Path.Combine(app.Data, "course"));
                    CopyInto(Path.Combine(dog, "hardware"), Path.Combine(app.Data, "hardware"));
                    CopyInto(Path.Combine(dog, "persistent"), Path.Combine(app.RunData, "persistent"));
                    Page(page, 1, "{\"page\":\"ide.html\",\"answers\":{\"pageStatus\":\"loaded\",\"GetEditorValue\":\"\"}}");
                    Page(page, 2, "{\"page\":\"TaskTargetWeb/index.html\",\"answers\":{\"window.PageStatus\":\"loaded\"}}");

                    app.Start();
                    app.SignIn();
                    app.Do("click HomepageView.Universal/root/contentList/n0/recommend/btnStart");
                    app.WaitFor("PopupCppNewHardwareCodeIDE.CppNewIDE [", 120);
                    // The IDE's connect widget is set for the dog, which connects only through the
                    // wireless adapter (not plugged in).
                    string ide = app.WaitFor("Desc [GTextField] \"请先连接无线适配器\"", 60);
                    Assert.Contains("name [GTextField] \"小布主控板\"", ide);
                    Assert.DoesNotContain("PopupDogRunning.AIDog", ide);
                    DateTime end = DateTime.UtcNow.AddSeconds(30);
                    while (!app.Output.Contains("EmbeddedBrowser loaded True") && DateTime.UtcNow < end)
                    {
                        Thread.Sleep(200);
                    }

                    Page(page, 3, "{\"page\":\"ide.html\",\"call\":\"window.WalnutDogShow\",\"args\":[\"开心\"]}");

                    string shown = app.WaitFor("PopupDogRunning.AIDog [PopupWindow]");
                    Assert.Contains("PopupCppNewHardwareCodeIDE.CppNewIDE [", shown);
                    Assert.Contains("chenmo--- 1 call window.Show with asjson [\"开心\"], show 开心", app.Output);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOTFIX_BROWSER_PAGE", null);
                Environment.SetEnvironmentVariable("HOTFIX_BOARD", null);
                try
                {
                    Directory.Delete(page, true);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
