using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// The Python hardware IDE from the start: a hardware course chapter whose Python question names
    /// the Wi-Fi board (DRAVILIX_AI, tests/data/hardware-python) opens PopupPythonSoftIDE.PythonIDE
    /// with the Wi-Fi connect widget. The board is reached through the app's servers: the device
    /// registry says it is bound and online, a download is sent to the server and its status asked
    /// for; the question's scene config offers the virtual run, which opens the virtual board and
    /// starts the course host of the question's module.
    /// </summary>
    public class HardwarePythonJobTests
    {
        private const string Ide = "PopupPythonSoftIDE.PythonIDE/PopupPythonSoftIDE";

        /// <summary>
        /// Signs in and opens the recommended unit's chapter with the Python question of
        /// tests/data/hardware-python; the IDE's web code is what an earlier session left (from
        /// tests/data/coding-python), the virtual-run experiment is on for the user (the launcher's
        /// A/B results), and the editor page holds <c>screen.write("hi")</c>. Gives the tree once
        /// the widget shows the board.
        /// </summary>
        private static string OpenChapter(AppRun app, string page)
        {
            AppRun.Copy(Path.Combine(AppRun.Root, "tests", "data", "hardware-python"), app.Data);
            string persistent = Path.Combine(app.RunData, "persistent");
            AppRun.Copy(Path.Combine(AppRun.Root, "tests", "data", "coding-python", "persistent"), persistent);
            bool[] batch = new bool[40];
            batch[21] = true;
            File.WriteAllText(Path.Combine(persistent, "version-switcher.json"),
                "{\"abTestBatchGroup\": [" + string.Join(",", Array.ConvertAll(batch, b => b ? "true" : "false")) + "]}");
            CppHardwareIdeJobTests.Page(page, 1, "{\"page\":\"turtle.html\",\"answers\":{\"pageStatus\":\"loaded\"}}");
            CppHardwareIdeJobTests.Page(page, 2, "{\"page\":\"ide.html\",\"answers\":{\"pageStatus\":\"loaded\",\"GetEditorValue\":\"screen.write(\\\"hi\\\")\"}}");
            CppHardwareIdeJobTests.Page(page, 3, "{\"page\":\"TaskTargetWeb/index.html\",\"answers\":{\"window.PageStatus\":\"loaded\"}}");

            Environment.SetEnvironmentVariable("HOTFIX_BROWSER_PAGE", page);
            try
            {
                app.Start();
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOTFIX_BROWSER_PAGE", null);
            }
            app.SignIn();
            // The home page fetches the recommended unit's course first; a click before it is lost.
            app.WaitForRequest("GET cdn.example /course/601/morton.json");
            app.Do("click HomepageView.Universal/root/contentList/n0/recommend/btnStart");
            app.WaitFor("PopupPythonSoftIDE.PythonIDE [", 120);
            return app.WaitFor("boardName [GTextField] \"核桃人工智能控制器\"", 60);
        }

        [Fact]
        public void TheWifiBoardTakesTheCodeThroughTheServerAndTheDownloadPopupShowsItsProgressUntilDone()
        {
            string page = CppHardwareIdeJobTests.NewPageSide();
            try
            {
                using (var app = new AppRun("hardware"))
                {
                    OpenChapter(app, page);
                    // The widget polls the device registry: the board is bound and online.
                    app.WaitForOutput("-> device= mac=0C:8B:95:00:12:01 role= online=True", 30);

                    // A click within 3 s of the last run or download click (or the IDE's making) is
                    // taken as a repeat and dropped.
                    Thread.Sleep(3500);
                    app.Do("click " + Ide + "/btn_download");
                    string shown = app.WaitFor("PopupNewHardwareAction.Hardware [PopupWindow]");
                    Assert.Contains("Desc [GTextField] \"正在同步最新代码...\"", shown);
                    string sent = app.WaitForRequest("/api/scratch/hardware/code/download ");
                    Assert.Contains("\"macAddress\":\"0C:8B:95:00:12:01\"", sent);
                    Assert.Contains("\"code\":\"" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("screen.write(\"hi\")\n")) + "\"", sent);

                    // The next poll asks for the download's status; done, the popup closes by itself.
                    app.WaitForRequest("/api/scratch/hardware/code/download/status {\"codeId\":1}");
                    app.WaitForOutput("popup view hide=>PopupNewHardwareAction.Hardware", 30);
                    Assert.DoesNotContain("PopupNewHardwareAction.Hardware [", app.Tree());
                }
            }
            finally
            {
                CppHardwareIdeJobTests.Remove(page);
            }
        }

        [Fact]
        public void TheVirtualRunOpensTheVirtualBoardAndItsCourseHostLoadsTheModulesScene()
        {
            string page = CppHardwareIdeJobTests.NewPageSide();
            try
            {
                using (var app = new AppRun("hardware"))
                {
                    OpenChapter(app, page);
                    app.WaitForRequest("GET config.example /configure/hardware/privilio_scene_config.json");
                    app.WaitForOutput("[VirtualHardware] RefreshVirtualBtn: visible=True", 30);

                    app.Do("click " + Ide + "/titleBar/btn_virtual");
                    string shown = app.WaitFor("PopupVirtualHardware.VirtualHardware [PopupWindow]");
                    Assert.Contains("control_pad [GComponent]", shown);
                    // The question's config names the L1 module: its course scene is loaded.
                    app.WaitForOutput("[PriviLio] LoadScene: runtime start, url=hardwareplugin/privilio_python_l1", 30);
                }
            }
            finally
            {
                CppHardwareIdeJobTests.Remove(page);
            }
        }
    }
}
