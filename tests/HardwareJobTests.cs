using System;
using System.Threading;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Hardware boards from the start, as a user reaches them from the home page: the hardware
    /// workshop's board choice, and a hardware course chapter whose C++ IDE connects the board
    /// that HOTFIX_BOARD plugs in, has the code compiled by the server and downloads it.
    /// </summary>
    public class HardwareJobTests
    {
        /// <summary>Signs in and opens the recommended unit, a hardware course; gives the C++ hardware IDE's tree.</summary>
        private static string OpenHardwareChapter(AppRun app, string board)
        {
            Environment.SetEnvironmentVariable("HOTFIX_BOARD", board);
            try
            {
                app.Start();
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOTFIX_BOARD", null);
            }
            app.SignIn();
            // The home page fetches the recommended unit's course first; a click before it is lost.
            app.WaitForRequest("GET cdn.example /course/601/morton.json");
            app.Do("click HomepageView.Universal/root/contentList/n0/recommend/btnStart");
            return app.WaitFor("boardName [GTextField] \"OmniCore\"", 120);
        }

        [Fact]
        public void AHardwareChapterConnectsTheBoardAndDownloadsTheCompiledCodeToIt()
        {
            using (var app = new AppRun("hardware"))
            {
                OpenHardwareChapter(app, "OMNI");
                // The IDE's connect widget connects the course's board by itself.
                app.WaitForOutput("[Board OMNI] connected, battery 1, version 1", 30);

                app.Do("click PopupCppHardIDE.PythonIDE/PopupCppHardIDE/btn_download");
                app.WaitForOutput("[Board OMNI] download user.bin (13 bytes): USERBIN-BLINK", 60);

                Assert.Contains("light.on();", app.WaitForRequest("/online-judge-service/self/htoj/v1/async/compile"));
                app.WaitForRequest("/dubbing-api/v1/programming/result");
                string output = app.Output;
                Assert.True(output.IndexOf("[Board OMNI] reset into run mode 3", StringComparison.Ordinal)
                    < output.IndexOf("[Board OMNI] download user.bin", StringComparison.Ordinal));
                app.WaitForOutput("[Board OMNI] reset into run mode 0", 30);
            }
        }

        [Fact]
        public void ASecondDownloadListsTheProjectsFileInOneTab()
        {
            using (var app = new AppRun("hardware"))
            {
                OpenHardwareChapter(app, "OMNI");
                app.WaitForOutput("[Board OMNI] connected", 30);

                // Each download saves the project and lists its files again (one: blink.py).
                app.Do("click PopupCppHardIDE.PythonIDE/PopupCppHardIDE/btn_download");
                int first = app.WaitForOutput("[Board OMNI] reset into run mode 0", 90).Length;
                app.Do("click PopupCppHardIDE.PythonIDE/PopupCppHardIDE/btn_download");
                app.WaitForOutput("[Board OMNI] reset into run mode 0", 90, first);
                Assert.Single(app.Tree().Split('\n'), l => l.Contains("PopupCppHardIDE_fileTabItem"));
            }
        }

        [Fact]
        public void WithNoBoardPluggedInTheChapterShowsHowToConnectOne()
        {
            using (var app = new AppRun("hardware"))
            {
                OpenHardwareChapter(app, null);
                app.WaitFor("tips [GTextField] \"未找到可连接设备，请检查主板状态\"", 30);

                app.Do("click PopupCppHardIDE.PythonIDE/PopupCppHardIDE/connectWidget/btnTipsNarrow");
                string tree = app.WaitFor("PopupConnectGuide.Hardware [PopupWindow]");

                Assert.Contains("[GButton] \"第3步\"", tree);
                Assert.DoesNotContain("[Board", app.Output);
            }
        }

        [Fact]
        public void TheHomePageHardwareWorkshopOffersTheBoardsAndOpensTheChosenBoardsIde()
        {
            using (var app = new AppRun("hardware"))
            {
                app.Start();
                app.SignIn();

                // The home page's creation row: the fourth entry is the Python hardware workshop.
                app.Do("click HomepageView.Universal/root/contentList/n0/creation/list/#3");
                app.WaitFor("  FreeCreation.Universal [");
                app.Do("click FreeCreation.Universal/create_item");
                string tree = app.WaitFor("PopupSelectHardware.Main [PopupWindow]");
                Assert.Contains("[GButton] \"AlphaPi ZeroS\"", tree);
                Assert.Contains("[GButton] \"OmniCore\"", tree);

                app.Do("click PopupSelectHardware.Main/PopupSelectHardware/hardwareList/#1");
                app.Do("click PopupSelectHardware.Main/PopupSelectHardware/btnCreate");
                tree = app.WaitFor("PopupPythonIDE.PythonIDE [PopupWindow]");

                Assert.DoesNotContain("PopupSelectHardware.Main", tree);
                Assert.Contains("projectUrl=rabbitrobot/pythonFreeCreationProjects/omnicore.zip.bytes", app.Output);
            }
        }
    }
}
