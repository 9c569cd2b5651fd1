using System.IO;
using System.Linq;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>Sign-in from the start against the server stand-in, and the home page it opens.</summary>
    public class SignInTests
    {
        [Fact]
        public void PhoneCodeSignInOpensTheHomePageWithTheUsersOwnDataAndIsKeptForTheNextStart()
        {
            // The other tests here use null as well, except for one that passes the scenario name
            // "signin-refused".
            using (var app = new AppRun(null))
            {
                app.Start();
                app.SignIn();
                // WaitFor returns the tree once the text appears, so the assertions below check
                // that snapshot and not a later one.
                string home = app.WaitFor("level [GTextField] \"Scratch Basics L1\"");

                Assert.Contains("userName [GTextField] \"Lin Xiaoyu\"", home);
                Assert.Contains("userCoin [GTextField] \"120\"", home);
                Assert.Contains("name [GTextField] \"Unit 3: Animate a Sprite\"", home);
                Assert.Contains("level [GTextField] \"Scratch Basics L1\"", home);
                // The phone number 13800001111 and code 123456 are the values SignIn enters; the
                // checks below tie each step's request to them.
                Assert.Contains(app.Requests, r => r.StartsWith("POST api.eduapp.example /login/v3/account/oauth/verifyCode/send ") && r.Contains("\"phoneNumber\":\"13800001111\""));
                Assert.Contains(app.Requests, r => r.StartsWith("POST api.eduapp.example /login/v2/account/oauth/verifyCode ") && r.Contains("\"verifyCode\":\"123456\""));
                Assert.Contains(app.Requests, r => r.StartsWith("GET api.eduapp.example /einstein-logic/v1/users/10001"));

                // The home page's avatar is dressed from the equipment table and, the summary telling of a new user, its first outfit sent.
                app.WaitForOutput("[Player3d] HomepagePlayerShopTask InitAvatar done", 60);
                // The timeout here is shorter than for InitAvatar, since the equip step follows
                // avatar initialisation.
                app.WaitForOutput("[Player3D] OnEquipDone", 30);
                Assert.DoesNotContain("[Error] [Player3D]", app.Output);
                Assert.DoesNotContain("/v1/log/timer failed", app.Output);
                // The body is matched only by prefix, so later fields of the first outfit may
                // differ without failing the test.
                Assert.Contains(app.Requests, r => r.StartsWith("POST api.eduapp.example /mall-service/v1/avatar/init ") && r.Contains("{\"partId\":14,\"itemId\":1056,"));

                // Quit and Start reuse the same run, so whatever the first run kept is still there
                // at the second start.
                app.Quit();
                app.Start();
                string again = app.WaitFor("  HomepageView.Universal [", 60);
                Assert.DoesNotContain("Login.Universal", again);
                // A count of exactly one verify request shows that the second start did not sign
                // in again.
                Assert.Equal(1, app.Requests.Count(r => r.Contains("/login/v2/account/oauth/verifyCode ")));
            }
        }

        [Fact]
        public void ATenDigitNumberIsRefusedWithPlus86AndSentWithAnotherAreaCodeChosen()
        {
            using (var app = new AppRun(null))
            {
                app.Start();
                // The test waits until the combo box shows +86 before typing, so the refusal below
                // is tested against that area code.
                app.WaitFor("AreaCode [GComboBox] \"+86\"");
                app.Do("click PopupProtocol.Common/PopupProtocol/agreeButton");
                app.Do("type Login.Universal/loginInput/inputPhone 1369876543");
                app.Do("click Login.Universal/loginInput/checkAgree");
                app.Do("click Login.Universal/loginInput/btnSMS");
                app.WaitForOutput("[Hint] InputPhoneNumber");
                // The hint alone is not enough: no send request may reach the server while the
                // number is refused.
                Assert.DoesNotContain(app.Requests, r => r.Contains("/verifyCode/send "));

                app.Do("click Login.Universal/loginInput/AreaCode");
                // #0 is the first entry of the dropdown list, which the next wait confirms is +1.
                app.Do("click Login_areaCodeDropdown/list/#0");
                app.WaitFor("AreaCode [GComboBox] \"+1\"");
                app.Do("click Login.Universal/loginInput/btnSMS");
                // WaitForRequest returns the matching request line, so its body can be checked
                // directly.
                Assert.Contains("\"phoneNumber\":\"1369876543\"", app.WaitForRequest("/login/v3/account/oauth/verifyCode/send "));
                app.Do("type Login.Universal/loginInput/inputVeryfyCode 123456");
                app.Do("click Login.Universal/loginInput/btnLoginWithCode");
                string login = app.WaitForRequest("/login/v2/account/oauth/verifyCode ");
                Assert.Contains("\"phoneNumber\":\"1369876543\"", login);
                Assert.Contains("\"countryCode\":\"1\"", login);
            }
        }

        /// <summary>
        /// The scenario "signin-refused" makes the verify-code answer an error, and the screen must
        /// stay on Login.
        /// </summary>
        [Fact]
        public void TheLoginScreensChecksAndAnErrorAnswerKeepItOpenAndPasswordSignInGoesOnForAReturningUser()
        {
            using (var app = new AppRun("signin-refused"))
            {
                app.Start();
                app.WaitFor("PopupProtocol.Common [PopupWindow]");
                app.Do("click PopupProtocol.Common/PopupProtocol/agreeButton");
                app.Do("click Login.Universal/loginInput/checkAgree");
                // Pressing login before a phone number is typed produces the InputPhoneNumber
                // hint.
                app.Do("click Login.Universal/loginInput/btnLoginWithCode");
                app.Do("type Login.Universal/loginInput/inputPhone 13800001111");
                // With a phone number but no code, the same button produces the
                // InputVerifyCodeHint hint.
                app.Do("click Login.Universal/loginInput/btnLoginWithCode");
                app.Do("type Login.Universal/loginInput/inputVeryfyCode 123456");
                app.Do("click Login.Universal/loginInput/btnLoginWithCode");

                app.WaitForRequest("/login/v2/account/oauth/verifyCode ");
                string tree = app.WaitFor("The code is wrong or has expired");
                Assert.Contains("  Login.Universal [", tree);
                Assert.DoesNotContain("HomepageView.Universal", tree);
                Assert.Contains("[Hint] InputPhoneNumber", app.Output);
                Assert.Contains("[Hint] InputVerifyCodeHint", app.Output);
                // Only the third press got past the screen's checks, so exactly one verify request
                // was sent.
                Assert.Single(app.Requests, r => r.Contains("/login/v2/account/oauth/verifyCode "));

                app.Do("click Login.Universal/loginInput/btnPasswordMode");
                app.Do("type Login.Universal/loginInput/inputPassword secret12");
                app.Do("click Login.Universal/loginInput/btnLoginWithPwd");
                // The wait is 60 because password sign-in goes on to load the whole home page.
                string home = app.WaitFor("userName [GTextField] \"Lin Xiaoyu\"", 60);
                Assert.Contains("  HomepageView.Universal [", home);
                Assert.Contains(app.Requests, r => r.StartsWith("POST api.eduapp.example /login/v1/account/login ") && r.Contains("\"pwd\":\"secret12\""));

                // A returning user's summary (isInit): no first outfit goes out.
                app.WaitForOutput("[Player3d] HomepagePlayerShopTask InitAvatar done", 60);
                // This runs after InitAvatar done, so any avatar/init request would already have
                // been recorded.
                Assert.DoesNotContain(app.Requests, r => r.Contains("/mall-service/v1/avatar/init "));
            }
        }

        /// <summary>
        /// The banner answer fails on its own, while the rest of the home page must still fill in.
        /// </summary>
        [Fact]
        public void AnAnswerThatIsNotJsonFailsItsOwnRequestAndTheHomePageStillLoads()
        {
            using (var app = new AppRun(null))
            {
                // The banner answer is an HTML page (a 200 that is not JSON).
                File.WriteAllText(Path.Combine(app.Data, "einstein-logic", "v3", "banner.json"), "<html><body>Service unavailable</body></html>");
                app.Start();
                app.SignIn();
                string home = app.WaitFor("name [GTextField] \"Unit 3: Animate a Sprite\"", 60);
                Assert.Contains("userCoin [GTextField] \"120\"", home);
                Assert.Contains(app.Requests, r => r.StartsWith("GET api.eduapp.example /einstein-logic/v3/banner"));
            }
        }

        /// <summary>
        /// 3000000001 is larger than int.MaxValue (2147483647), so reading the id as an int would
        /// not hold it whole.
        /// </summary>
        [Fact]
        public void AUserWithALongIdAndNoPayTimeIsReadWhole()
        {
            using (var app = new AppRun(null))
            {
                // An id past the int range and the null pay time of a user who has not paid.
                string user = "\"id\": 3000000001, \"payTime\": null, \"nickname\": \"Lin Xiaoyu\", \"childNickname\": \"Lin Xiaoyu\", \"phoneNumber\": \"13800001111\", \"childGender\": 0, \"gender\": 0, \"age\": 8, \"avatar\": \"\", \"childAvatar\": \"\"";
                // The sign-in answer and the users answer carry the same user. The second one's
                // file is named by the id the app then asks for.
                File.WriteAllText(Path.Combine(app.Data, "login", "v2", "account", "oauth", "verifyCode.json"), "{\"errcode\": 0, \"data\": {\"token\": \"tok-10001\", \"user\": {" + user + "}}}");
                File.WriteAllText(Path.Combine(app.Data, "einstein-logic", "v1", "users", "3000000001.json"), "{\"errcode\": 0, \"data\": {" + user + "}}");
                app.Start();
                app.SignIn();
                Assert.Contains(app.Requests, r => r.StartsWith("GET api.eduapp.example /einstein-logic/v1/users/3000000001"));
                string home = app.WaitFor("userName [GTextField] \"Lin Xiaoyu\"", 60);
                // childGender 0 counts as a chosen gender, so the profile page must not open
                // first.
                Assert.DoesNotContain("UserProfile.Universal", home);
            }
        }

        [Fact]
        public void AMembersMaterialCheckSendsTheFreeMaterialsOwnVersion()
        {
            using (var app = new AppRun(null))
            {
                // A member (an agreement with second protocols) who holds free materials of version 7 and no paid ones.
                File.WriteAllText(Path.Combine(app.Data, "api", "scratch", "school", "user", "member_agreement", "info.json"),
                    "{\"info\": {\"status\": 0}, \"data\": [{\"multiBodyId\": 22, \"secondProtocols\": [{}]}]}");
                // The folder is created first because File.WriteAllText does not create missing
                // directories.
                Directory.CreateDirectory(Path.Combine(app.RunData, "persistent"));
                File.WriteAllText(Path.Combine(app.RunData, "persistent", "TeacherMaterialversion.json"), "{\"version\": 7}");
                app.Start();
                app.SignIn();
                // userID 10001 comes from the default sign-in. The 0 for paid materials reflects
                // that no paid version file was written.
                Assert.Contains("{\"userID\":10001,\"freeMemberVersionNum\":7,\"paidMemberVersionNum\":0}", app.WaitForRequest("/api/scratch/user/role/config "));
            }
        }
    }
}
