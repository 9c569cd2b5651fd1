using Xunit;

namespace Hotfix.Tests
{
    /// <summary>Hardware boards from the start, as a user reaches them from the home page.</summary>
    public class HardwareJobTests
    {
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
