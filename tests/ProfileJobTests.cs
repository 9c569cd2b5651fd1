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
                app.Do("click HomepageView.Universal/root/tabCom/tabList/#3");
                app.Do("click HomepageView.Universal/root/contentList/n3/btnEdit");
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
                Assert.Contains("\"FaceUrl\":\"https://cdn.example/head/dog.png\"", sent);

                app.Do("click UserProfile.Universal/btnNavBack");
                string home = app.WaitFor("userName [GTextField] \"Xiaoyu\"");
                for (int i = 0; i < 50 && home.Contains("UserProfile.Universal"); i++)
                {
                    Thread.Sleep(200);
                    home = app.Tree();
                }
                Assert.DoesNotContain("UserProfile.Universal", home);
            }
        }
    }
}
