/*
 * Tests web-view windows end to end. Some tests drive the whole app by tree paths and check the
 * exact HTTP requests the page makes. Others register one mediator, open its window through
 * VeryFacade and play the page's side directly on the EmbeddedBrowser. They then check that posted
 * messages or invoked JS functions close the window or record analytics events. The
 * learning-report test steers the browser with a page script named in the HOTFIX_BROWSER_PAGE
 * environment variable, and the tips test works through a CodingLesson preview.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FairyGUI;
using Scripts.Hotfix;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Xunit;
using ZenFulcrum.EmbeddedBrowser;

namespace Hotfix.Tests
{
    /// <summary>Web views: a page loaded from the server stand-in, and the JS bridges answering what a page sends.</summary>
    public class WebViewJobTests
    {
        [Fact]
        public void TheSettingsAccountClosingPageLoadsFromTheServerInItsWebView()
        {
            using (var app = new AppRun("webview"))
            {
                app.Start();
                app.SignIn();
                app.Do("click HomepageView.Universal/root/tabCom/tabList/#3");
                app.Do("click HomepageView.Universal/root/contentList/n3/btnSettings/icon");
                // Each click inside the settings popup waits first for its window to appear in the
                // tree, because the button does not exist until then.
                app.WaitFor("  PopupSettings.Main [");
                app.Do("click PopupSettings.Main/PopupSettings/btn_cancelAccount");

                string tree = app.WaitFor("  PopupWinWebView.Main [");
                Assert.Contains("webview [GImage]", tree);
                // The page request must carry the signed-in user's id and token in its query
                // string.
                string page = app.WaitForRequest("/fe-login/logout/step_1");
                Assert.StartsWith("GET api.eduapp.example /fe-login/logout/step_1?HT_PLATFORM=", page);
                Assert.Contains("userId=10001&token=tok-10001", page);
                Assert.Contains("page loaded", app.Output);

                // Back from the page: the app asks whether the account is still there.
                app.Do("click PopupWinWebView.Main/PopupWinWebView/btn_back");
                app.WaitForRequest("/api/v1/app/user/token/check");
                Assert.DoesNotContain("PopupWinWebView.Main", app.Tree());
            }
        }

        /// <summary>
        /// Factories are process-wide, so the HasFactory guard makes repeated registration from
        /// several tests a no-op. The component is assigned before OnCreate, so OnCreate can
        /// already reach the view.
        /// </summary>
        private static void Register<T>(string viewName) where T : VeryMediator, new()
        {
            // As HotViewName.RegisterMediatorFactory joins each mediator to its view.
            if (VeryMediator.HasFactory(viewName))
            {
                return;
            }
            VeryMediator.RegisterFactory(viewName, uiObject =>
            {
                T mediator = new T();
                mediator.ViewComponent = uiObject.Component;
                mediator.OnCreate();
                return mediator;
            });
        }

        /// <summary>
        /// Advances the engine loop a fixed number of 1/30 s frames without sleeping, for mediators
        /// driven only by ticks.
        /// </summary>
        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.Tick(1f / 30f);
            }
        }

        [Fact]
        public void AWindowClosePostedByThePageClosesTheWebView()
        {
            TestApp.Register();
            Register<PopupWinWebViewMediator>("PopupWinWebView.Main");
            var param = new LitJson.JsonData();
            param["url"] = "https://h5.example/help";
            // The task completes only when the window closes, so its IsCompleted state is how the
            // test sees the window's lifetime.
            Task<int> shown = VeryFacade.Instance.ShowWindowAsync("PopupWinWebView.Main", new object[] { param }).AsTask();
            Frames(5);
            Assert.False(shown.IsCompleted);
            // The window's browser must be loaded with the url passed in the JsonData parameter.
            EmbeddedBrowser browser = BrowserOf(VeryFacade.Instance.RetrieveMediator("PopupWinWebViewMediator"));
            Assert.Equal("https://h5.example/help", browser.Url);

            // Any other message name must leave the window open; only window.close completes the
            // show task.
            browser.PostMessage("window.other", new Dictionary<string, string>());
            Frames(5);
            Assert.False(shown.IsCompleted);

            browser.PostMessage("window.close", new Dictionary<string, string>());
            Frames(5);
            Assert.True(shown.IsCompleted);
        }

        /// <summary>The web view's browser (the mediator keeps it to itself).</summary>
        private static EmbeddedBrowser BrowserOf(object mediator)
        {
            // The field is private, so it is read by reflection. If it is renamed, GetField
            // returns null and the next line throws.
            var field = typeof(PopupWinWebViewMediator).GetField("mBrowser", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            return (EmbeddedBrowser)field.GetValue(mediator);
        }

        [Fact]
        public void ATrackingRequestOfTheTypingGameIsTrackedWithItsPropertiesPrefixedAndRounded()
        {
            TestApp.Register();
            Register<PopupTypewritingWebViewMediator>("PopupTypewritingWebView.Common");
            Task<int> shown = VeryFacade.Instance.ShowWindowAsync("PopupTypewritingWebView.Common").AsTask();
            Frames(5);
            var mediator = (PopupTypewritingWebViewMediator)VeryFacade.Instance.RetrieveMediator(PopupTypewritingWebViewMediator.Mname);
            Assert.Equal("https://cdn.example/u3d/typing-game/iframe/index.html", mediator.Browser.Url);
            // Opening the window must already have pushed the user id into the page with a
            // SetUserId script.
            Assert.Contains(mediator.Browser.EvaluatedScripts, s => s.StartsWith("SetUserId(\"", StringComparison.Ordinal));
            // Events are cleared so that Single below sees only the event from this call.
            SensorsDataAPI.ClearRecordedEvents();

            // Arguments are the event name and a JSON string of properties. Traced through the
            // asserts: score 0.123456 becomes context_score 0.1235, level 3 stays the integer 3,
            // and name is kept as text. The null skipped value is dropped rather than recorded.
            // Every kept key gets the context_ prefix.
            bool answered = mediator.Browser.InvokeFunction("window.RequestContentTrack",
                JSONNode.Parse("[\"typing_level_finish\", \"{\\\"score\\\": 0.123456, \\\"level\\\": 3, \\\"name\\\": \\\"home row\\\", \\\"skipped\\\": null}\"]"));
            Assert.True(answered);
            SensorsEvent tracked = SensorsDataAPI.RecordedEvents.Single(e => e.Name == "typing_level_finish");
            Assert.Equal(0.1235, Convert.ToDouble(tracked.Properties["context_score"]), 6);
            Assert.Equal(3, tracked.Properties["context_level"]);
            Assert.Equal("home row", tracked.Properties["context_name"]);
            Assert.False(tracked.Properties.ContainsKey("context_skipped"));

            // A call with only the event name and no properties string is still recorded.
            mediator.Browser.InvokeFunction("window.RequestContentTrack", JSONNode.Parse("[\"typing_game_open\"]"));
            Assert.Contains(SensorsDataAPI.RecordedEvents, e => e.Name == "typing_game_open");

            // window.ExitGame must close the window, which completes the show task.
            mediator.Browser.InvokeFunction("window.ExitGame", JSONNode.Parse("[]"));
            Frames(5);
            Assert.True(shown.IsCompleted);
        }

        /// <summary>
        /// The learning report of a finished unit (old home page, class centre) loads its page from
        /// the server; the page's share call (window.generateQR, its text URL-safe Base64) shows
        /// that text as a QR code in PopupQRCode.Common.
        /// </summary>
        [Fact]
        public void TheLearningReportPagesShareCallShowsItsQrCode()
        {
            // The page script's step makes the learning-report page call window.generateQR. Its
            // argument is the report address in URL-safe Base64: padding trimmed, + turned into -,
            // / turned into _.
            string page = CppHardwareIdeJobTests.NewPageSide();
            CppHardwareIdeJobTests.Page(page, 1, "{\"page\": \"learning-report\", \"call\": \"window.generateQR\", \"args\": [\""
                + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("https://m.example/report/1001")).TrimEnd('=').Replace('+', '-').Replace('/', '_') + "\"]}");
            // The variable is process-wide, so the finally block clears it and removes the script
            // for later tests.
            Environment.SetEnvironmentVariable("HOTFIX_BROWSER_PAGE", page);
            try
            {
                using (var app = new AppRun("courses"))
                {
                    // The first unit, finished, with its report chapter after its lessons.
                    string fetch = Path.Combine(app.Data, "live-service", "v2", "gwpub", "course", "unit-item-fetch.json");
                    LitJson.JsonData unit = LitJson.JsonMapper.ToObject(File.ReadAllText(fetch));
                    unit["data"]["id"] = 1001;
                    unit["data"]["finishFlag"] = true;
                    unit["data"]["parts"][0]["chapters"].Add(LitJson.JsonMapper.ToObject(
                        "{\"id\": 10014, \"name\": \"Learning report\", \"itemType\": \"LEARNING_REPORT\", \"arrangementId\": 0}"));
                    File.WriteAllText(fetch, unit.ToJson());
                    // Body returned for the learning-report page request.
                    File.WriteAllText(Path.Combine(app.Data, "learning-report"), "<html><body>report</body></html>");
                    CourseJobTests.OldHomePage(app);
                    foreach (int arrangementId in new[] { 501, 502, 503 })
                    {
                        CourseJobTests.MakePackage(app.Data, arrangementId);
                    }
                    app.Start();
                    CourseJobTests.SignInToTheOldHomePage(app);
                    app.Do("click Main.Main/btn_study");
                    app.WaitFor("lab_unitName [GTextField] \"Unit 1: Meet the Cat\"", 60);
                    app.Do("click ClassCenter2.Main/unitList/0/body");
                    app.WaitFor("name [GTextField] \"Learning report\"", 60);
                    app.Do("click UnitDetail.Main/chapterList/#3");

                    // The query carries unitId=1001 from the edited fetch and the signed-in user
                    // id 10001.
                    string report = app.WaitForRequest("/learning-report?");
                    Assert.Contains("/learning-report?templateId=1&userId=10001&flag=0&courseId=17&classId=0&mode=1&unitId=1001&t=", report);
                    string popup = app.WaitFor("  PopupQRCode.Common [PopupWindow]");
                    // The QR popup opens while the report's web view is still in the tree.
                    Assert.Contains("  PopupWebView.Common [PopupWindow]", popup);
                    Assert.Contains("qrcode [CustomGLoader]", popup);
                    // The logged QR text equals the original address, so the Base64 argument was
                    // decoded back before the QR code was shown.
                    Assert.Contains("qrUrl = https://m.example/report/1001", app.Output);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOTFIX_BROWSER_PAGE", null);
                CppHardwareIdeJobTests.Remove(page);
            }
        }

        /// <summary>
        /// A Scratch question whose item names an H5 tips page shows the tips button in the block
        /// IDE at once; the button opens the page from the server in PopupWebViewBare.Common, and the
        /// page's close call (window.CloseIframe) closes it.
        /// </summary>
        [Fact]
        public void AQuestionsTipsButtonOpensItsPageInTheBareWebViewAndThePageClosesIt()
        {
            using (var lesson = new CodingLesson("scratch-h5"))
            {
                lesson.Preview(9004);
                lesson.App.WaitFor("JinNangJump [GComponent]");
                // The click is sent only after the loading popup is gone.
                lesson.WaitForGone("PopupLoading.Common");
                lesson.App.Do("click PopupScratch2DMorton.Morton/PopupScratch2DMorton/JinNangJump");

                // The tips page request names the question's node id.
                string page = lesson.App.WaitForRequest("GET h5.example /tips/801?");
                Assert.Contains("&nodeId=2&", page);
                string tree = lesson.App.WaitFor("  PopupWebViewBare.Common [PopupWindow]");
                Assert.Contains("webview [GImage]", tree);
                // The mediator logs this line once its browser is ready; waiting for it keeps the
                // page's call below from arriving too early.
                lesson.WaitForOutput("[PopupWebViewBareMediator] Browser 就绪 url=https://h5.example/tips/801?");

                // Plays the page calling window.CloseIframe, which must close the bare web view
                // and log that the call was triggered.
                lesson.Calls("tips/801", "window.CloseIframe", "[]");
                lesson.WaitForGone("PopupWebViewBare.Common [");
                Assert.Contains("[PopupWebViewBare] window.CloseIframe triggered", lesson.App.Output);
            }
        }
    }
}
