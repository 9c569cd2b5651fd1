/*
 * Runs the whole app through AppRun on the "profile" data, driving it with click and type commands
 * given by UI path. WaitFor returns the printed UI tree once it holds the given text, and
 * WaitForRequest returns a request that was sent. The first test edits the name and avatar from
 * the home page's profile tab, then checks the POST it sends and the home page after going back.
 * The second test turns on the old home page and writes a user born on 31 January. It then checks
 * that moving the month to February brings the day down to 28 and that saving still sends a POST.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>The profile from the home page's profile tab: a changed name and avatar are sent and kept.</summary>
    public class ProfileJobTests
    {
        [Fact]
        public void AChangedNicknameAndAvatarAreSentAndShownOnTheProfileTab()
        {
            using (var app = new AppRun("profile"))
            {
                app.Start();
                app.SignIn();
                // Item #3 of the tab list is the profile tab, as this class's summary describes.
                app.Do("click HomepageView.Universal/root/tabCom/tabList/#3");
                app.Do("click HomepageView.Universal/root/contentList/n3/btnEdit");
                // The two leading spaces match the screen as a top-level node of the printed tree,
                // as at the start of the Startup tests' tree lines.
                string profile = app.WaitFor("  UserProfile.Universal [");
                Assert.Contains("nickname [GTextInput] \"Lin Xiaoyu\"", profile);
                Assert.Contains("phoneNumTxt [GTextField] \"13800001111\"", profile);

                app.Do("type UserProfile.Universal/nickname Xiaoyu");
                app.Do("click UserProfile.Universal/btnSetHead");
                app.WaitFor("PopupSetHeadBox.Universal [");
                // The current (empty) avatar comes first, then the three of the answer.
                app.Do("click PopupSetHeadBox.Universal/PopupSetHeadBox/headList/#2");
                app.Do("click UserProfile.Universal/saveBtn");

                string sent = app.WaitForRequest("/api/scratch/school/10001/student");
                Assert.StartsWith("POST ", sent);
                Assert.Contains("\"Name\":\"Xiaoyu\"", sent);
                // The expected FaceUrl is that chosen head's address.
                Assert.Contains("\"FaceUrl\":\"https://cdn.example/head/dog.png\"", sent);

                app.Do("click UserProfile.Universal/btnNavBack");
                // The new name can appear before the profile screen has gone. The loop therefore
                // re-reads the tree up to 50 times, 200 ms apart (about 10 s), until the screen
                // leaves.
                string home = app.WaitFor("userName [GTextField] \"Xiaoyu\"");
                for (int i = 0; i < 50 && home.Contains("UserProfile.Universal"); i++)
                {
                    Thread.Sleep(200);
                    home = app.Tree();
                }
                Assert.DoesNotContain("UserProfile.Universal", home);
            }
        }

        [Fact]
        public void ABirthdayOnThe31stMovedToFebruaryIsSaved()
        {
            using (var app = new AppRun("profile"))
            {
                // The old home page's profile screen, for a user born on 31 January 2015.
                QuestJobTests.SwitchOn(app, Scripts.Hotfix.AppProxy.EABTestBatchType.UseOldHomePage);
                // The time between midnight on 1 January 1970 and midnight on 31 January 2015 in
                // milliseconds. That is 16466 days × 86 400 000 = 1 422 662 400 000. DateTime
                // subtraction ignores Kind, so the value does not depend on the time zone.
                long born = (long)(new DateTime(2015, 1, 31, 0, 0, 0, DateTimeKind.Local) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local)).TotalMilliseconds;
                // Replaces the answer to the user fetch for id 10001 with this birthday before the
                // app starts.
                File.WriteAllText(Path.Combine(app.Data, "einstein-logic", "v1", "users", "10001.json"),
                    "{\"errcode\": 0, \"data\": {\"id\": 10001, \"nickname\": \"Lin Xiaoyu\", \"childNickname\": \"Lin Xiaoyu\", \"childGender\": 0, \"childBirthday\": " + born + "}}");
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
                app.WaitFor("day [GComboBox] \"31日\"");

                app.Do("click UserProfile.Main/month");
                // Item #1 of the month dropdown is the second month, February.
                app.Do("click dropdown/list/#1");
                // February 2015 has 28 days, so the 31st is brought down to the 28th.
                app.WaitFor("day [GComboBox] \"28日\"");
                app.Do("click UserProfile.Main/saveBtn");
                Assert.StartsWith("POST ", app.WaitForRequest("/api/scratch/school/10001/student"));
            }
        }
    }
}
