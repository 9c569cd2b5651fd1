using Scripts.Hotfix;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// The creative space from the old home page (the experiment that keeps it): its categories'
    /// extended lessons of the answers, the one still open first and the locked one after it; and the
    /// old home page's extension lessons and its profile screen.
    /// </summary>
    public class CreativeSpaceJobTests
    {
        [Fact]
        public void TheOldHomePagesCreativeSpaceListsTheCategorysLessons()
        {
            using (var app = new AppRun("creativespace"))
            {
                QuestJobTests.SwitchOn(app, AppProxy.EABTestBatchType.UseOldHomePage);
                app.Start();
                // Signed in as AppRun.SignIn does; the old home page comes instead of HomepageView.
                app.WaitFor("PopupProtocol.Common [PopupWindow]");
                app.Do("click PopupProtocol.Common/PopupProtocol/agreeButton");
                app.Do("type Login.Universal/loginInput/inputPhone 13800001111");
                app.Do("click Login.Universal/loginInput/checkAgree");
                app.Do("click Login.Universal/loginInput/btnSMS");
                app.Do("type Login.Universal/loginInput/inputVeryfyCode 123456");
                app.Do("click Login.Universal/loginInput/btnLoginWithCode");
                app.WaitFor("  Main.Main [", 60);
                app.Do("click Main.Main/btn_creativeSpace");

                string lessons = app.WaitFor("title [GTextField] \"Space Race\"");
                Assert.Contains("  CreativeSpace.Main [", lessons);
                Assert.True(lessons.IndexOf("\"Flappy Cat\"") < lessons.IndexOf("\"Space Race\""));
                Assert.Contains("combox [GComboBox] hidden \"Game studio\"", lessons);
                app.WaitForRequest("/einstein-logic/v1/extendedLessons?userId=10001&categoryId=31");
            }
        }

        /// <summary>
        /// The old home page's extension lessons ask for each lesson's homework in the class the
        /// answers give it.
        /// </summary>
        [Fact]
        public void TheOldHomePagesExtensionLessonsAskForHomeworkInTheirClass()
        {
            using (var app = new AppRun("extension"))
            {
                QuestJobTests.SwitchOn(app, AppProxy.EABTestBatchType.UseOldHomePage);
                app.Start();
                CourseJobTests.SignInToTheOldHomePage(app);
                app.Do("click Main.Main/btn_extension");

                app.WaitFor("title [GTextField] \"Maze Runner\"");
                app.WaitForRequest("\"unitId\":3001,\"classId\":5101");
            }
        }

        /// <summary>
        /// The old home page's head icon opens its profile screen with the signed-in user, and the
        /// profile's head button the head choice of the answers' head list.
        /// </summary>
        [Fact]
        public void TheOldHomePagesProfileShowsTheUserAndOpensTheHeadChoice()
        {
            using (var app = new AppRun("profile"))
            {
                QuestJobTests.SwitchOn(app, AppProxy.EABTestBatchType.UseOldHomePage);
                app.Start();
                app.WaitFor("PopupProtocol.Common [PopupWindow]");
                app.Do("click PopupProtocol.Common/PopupProtocol/agreeButton");
                app.Do("type Login.Universal/loginInput/inputPhone 13800001111");
                app.Do("click Login.Universal/loginInput/checkAgree");
                app.Do("click Login.Universal/loginInput/btnSMS");
                app.Do("type Login.Universal/loginInput/inputVeryfyCode 123456");
                app.Do("click Login.Universal/loginInput/btnLoginWithCode");
                app.WaitFor("  Main.Main [", 60);
                app.Do("click Main.Main/userProfile/headIcon");

                string profile = app.WaitFor("nickname [GTextInput] \"Lin Xiaoyu\"");
                Assert.Contains("  UserProfile.Main [", profile);
                Assert.Contains("phoneNumTxt [GTextField] \"13800001111\"", profile);
                app.Do("click UserProfile.Main/btnSetHead");
                app.WaitFor("  PopupSetHeadBox.Main [PopupWindow]");
            }
        }
    }
}
