using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// The new C++ hardware IDE from the start: a hardware course chapter whose C++ question names
    /// its board opens PopupCppNewHardwareCodeIDE.CppNewIDE, whose page (the browser stand-in's page
    /// side) runs the code in real time on the board, or asks the app through the AI dog's JS bridge
    /// to show the dog.
    /// </summary>
    public class CppHardwareIdeJobTests
    {
        /// <summary>Puts one thing the page does into the page side's folder.</summary>
        internal static void Page(string folder, int step, string action)
        {
            string file = Path.Combine(folder, step.ToString("D4") + ".json");
            File.WriteAllText(file + ".part", action);
            File.Move(file + ".part", file);
        }

        /// <summary>
        /// Starts the app with the board <paramref name="board"/> plugged in (null: none), and the
        /// hub <paramref name="hub"/> (the wireless adapter; null: none), signs in
        /// and opens the hardware unit's chapter, whose question is that of tests/data/&lt;chapter&gt;;
        /// the IDE's web code is what an earlier session left in the persistent folder (from
        /// tests/data/aidog). The page answers that it has loaded and that its editor holds
        /// <paramref name="code"/>. Gives the tree once the connect widget shows.
        /// </summary>
        internal static string OpenChapter(AppRun app, string page, string chapter, string board, string code, string widget, string hub = null)
        {
            string dog = Path.Combine(AppRun.Root, "tests", "data", "aidog");
            AppRun.Copy(Path.Combine(dog, "hardware"), Path.Combine(app.Data, "hardware"));
            AppRun.Copy(Path.Combine(AppRun.Root, "tests", "data", chapter), app.Data);
            AppRun.Copy(Path.Combine(dog, "persistent"), Path.Combine(app.RunData, "persistent"));
            Page(page, 1, "{\"page\":\"ide.html\",\"answers\":{\"pageStatus\":\"loaded\",\"GetEditorValue\":\"" + code + "\"}}");
            Page(page, 2, "{\"page\":\"TaskTargetWeb/index.html\",\"answers\":{\"window.PageStatus\":\"loaded\"}}");

            Environment.SetEnvironmentVariable("HOTFIX_BROWSER_PAGE", page);
            Environment.SetEnvironmentVariable("HOTFIX_BOARD", board);
            Environment.SetEnvironmentVariable("HOTFIX_BOARD_HUB", hub);
            try
            {
                app.Start();
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOTFIX_BROWSER_PAGE", null);
                Environment.SetEnvironmentVariable("HOTFIX_BOARD", null);
                Environment.SetEnvironmentVariable("HOTFIX_BOARD_HUB", null);
            }
            app.SignIn();
            // The home page fetches the recommended unit's course first; a click before it is lost.
            app.WaitForRequest("GET cdn.example /course/601/morton.json");
            app.Do("click HomepageView.Universal/root/contentList/n0/recommend/btnStart");
            app.WaitFor("PopupCppNewHardwareCodeIDE.CppNewIDE [", 120);
            string ide = app.WaitFor(widget, 60);
            app.WaitForOutput("EmbeddedBrowser loaded True", 30);
            return ide;
        }

        internal static string NewPageSide()
        {
            string page = Path.Combine(Path.GetTempPath(), "hotfix-page-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(page);
            return page;
        }

        internal static void Remove(string page)
        {
            try
            {
                Directory.Delete(page, true);
            }
            catch (IOException)
            {
            }
        }

        [Fact]
        public void ARealTimeRunPutsTheBoardInRealTimeAndTakesThePagesRegisterWrites()
        {
            string page = NewPageSide();
            try
            {
                using (var app = new AppRun("hardware"))
                {
                    // The IDE's connect widget connects the chapter's board by itself.
                    OpenChapter(app, page, "hardware-realtime", "controlBoardGenie", "light.on();", "name [GTextField] \"");
                    app.WaitForOutput("[Board controlBoardGenie] connected, battery 1, version 1", 30);

                    // The pupil runs the code: it passes the server's word check, and the board goes
                    // into real time, where the page drives it by writing its registers.
                    Page(page, 3, "{\"page\":\"ide.html\",\"call\":\"window.RunCodeClick\",\"args\":[]}");
                    app.WaitForOutput("[Board controlBoardGenie] real time: on", 30);
                    Assert.Contains("\"code\":\"bGlnaHQub24oKTs=\"", app.WaitForRequest("/api/scratch/hardware/code/sensitive"));
                    Page(page, 4, "{\"page\":\"ide.html\",\"call\":\"window.WriteHardwareRegister\",\"args\":[3,[1,0]]}");
                    app.WaitForOutput("[Board controlBoardGenie] register 3: 01-00", 30);

                    Assert.DoesNotContain("[Board controlBoardGenie] download", app.Output);

                    // The page's simulation button stops the run and opens the virtual car.
                    Page(page, 5, "{\"page\":\"ide.html\",\"call\":\"MiniCarVirtualRun\",\"args\":[]}");
                    string car = app.WaitFor("PopupVirtualCarUI.CppNewIDE [PopupWindow]");
                    Assert.Contains("PopupVirtualCarUI_control_pad_listItem [GButton] \"1\"", car);
                }
            }
            finally
            {
                Remove(page);
            }
        }

        [Fact]
        public void CodeTheServerFindsASensitiveWordInIsNotRunOnTheBoard()
        {
            string page = NewPageSide();
            try
            {
                using (var app = new AppRun("hardware"))
                {
                    OpenChapter(app, page, "hardware-realtime", "controlBoardGenie", "light.on();", "name [GTextField] \"");
                    File.WriteAllText(Path.Combine(app.Data, "api", "scratch", "hardware", "code", "sensitive.json"), "{\"info\": {\"status\": 1}}");
                    app.WaitForOutput("[Board controlBoardGenie] connected", 30);

                    Page(page, 3, "{\"page\":\"ide.html\",\"call\":\"window.RunCodeClick\",\"args\":[]}");

                    string tree = app.WaitFor("PopupHardwareMsgBoxCommon.Hardware [PopupWindow]");
                    Assert.Contains("prompt [GTextField] \"代码中存在敏感词，请检查\"", tree);
                    Assert.DoesNotContain("[Board controlBoardGenie] real time", app.Output);
                }
            }
            finally
            {
                Remove(page);
            }
        }

        [Fact]
        public void TheDogConnectsThroughItsAdapterAndThePageShowsIt()
        {
            string page = NewPageSide();
            try
            {
                using (var app = new AppRun("hardware"))
                {
                    string ide = OpenChapter(app, page, "aidog", "aidog", "", "hubIcon [GButton]\n", "DraviLixBleHub");
                    ide = app.WaitFor("name [GTextField] \"小布主控板\"");
                    app.WaitForOutput("[Board aidog] connected, battery 1, version 1", 30);
                    Assert.DoesNotContain("PopupDogRunning.AIDog", ide);

                    Page(page, 3, "{\"page\":\"ide.html\",\"call\":\"window.WalnutDogShow\",\"args\":[\"开心\"]}");

                    string shown = app.WaitFor("PopupDogRunning.AIDog [PopupWindow]");
                    Assert.Contains("PopupCppNewHardwareCodeIDE.CppNewIDE [", shown);
                    Assert.Contains("chenmo--- 1 call window.Show with asjson [\"开心\"], show 开心", app.Output);

                    // The adapter's icon tells about the adapter.
                    app.Do("click PopupCppNewHardwareCodeIDE.CppNewIDE/PopupCppNewHardwareCodeIDE/hardwareWidget/status/hubIcon");
                    app.WaitFor("PopupHubPrompt.Hardware [PopupWindow]");
                }
            }
            finally
            {
                Remove(page);
            }
        }

        [Fact]
        public void WithNoBoardPluggedInABoardWithoutAGuideVideoTellsWhatToCheckInAMessageBox()
        {
            string page = NewPageSide();
            try
            {
                using (var app = new AppRun("hardware"))
                {
                    // The real-time chapter's board (controlBoardGenie) has no connect-guide video.
                    OpenChapter(app, page, "hardware-realtime", null, "", "Desc [GTextField] \"未找到可连接设备\"");

                    app.Do("click PopupCppNewHardwareCodeIDE.CppNewIDE/PopupCppNewHardwareCodeIDE/hardwareWidget/status/tryBtn");
                    string box = app.WaitFor("PopupHardwareMsgBoxWidth.Hardware [PopupWindow]");
                    Assert.Contains("title [GTextField] \"设备连接失败提示\"", box);
                    Assert.DoesNotContain("PopupConnectGuide.Hardware", box);
                }
            }
            finally
            {
                Remove(page);
            }
        }

        [Fact]
        public void WithoutItsAdapterTheDogIsNotLookedForAndTheWidgetAsksForTheAdapter()
        {
            string page = NewPageSide();
            try
            {
                using (var app = new AppRun("hardware"))
                {
                    string ide = OpenChapter(app, page, "aidog", "aidog", "", "Desc [GTextField] \"请先连接无线适配器\"");
                    Assert.Contains("hubIcon [GButton] hidden", ide);

                    app.Do("click PopupCppNewHardwareCodeIDE.CppNewIDE/PopupCppNewHardwareCodeIDE/hardwareWidget/status/tryBtn");
                    app.WaitFor("PopupConnectGuide.Hardware [PopupWindow]");
                    Assert.DoesNotContain("[Board aidog]", app.Output);
                }
            }
            finally
            {
                Remove(page);
            }
        }
    }
}
