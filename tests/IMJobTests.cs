using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// IM from the start, from the IM entry of a live replay: the user's question is sent and the AI
    /// teacher's answer follows it (listed by the web IM page, streamed over the IM WebSocket of the
    /// server stand-in), a next question goes out and its waiting answer is drawn, and a screenshot is sent;
    /// in a course, the class teacher's message and its recall come through the web IM page, and the
    /// teacher's audio call, once answered, gets its RTC token and joins the call's channel, and
    /// rings after a radio clip that fails to download.
    /// </summary>
    public class IMJobTests
    {
        [Fact]
        public void TheAITeachersAnswerArrivesOverTheIMSocketAndTheUsersMessageAndAScreenshotAreSent()
        {
            using (var app = new AppRun("replay"))
            {
                AppRun.Copy(Path.Combine(AppRun.Root, "tests", "data", "im"), app.Data);
                app.Start();
                app.SignIn();
                app.Do("click HomepageView.Universal/root/contentList/#0/toolbar/btnLive/icon");
                app.WaitFor("PopupOpenedLiveView.Universal [");
                app.Do("click PopupOpenedLiveView.Universal/PopupOpenedLiveView/btnClose");
                app.Do("click LiveClassList.Universal/classList/#0/btnReplay");
                app.WaitFor("  LiveRoomPrepare.Main [");
                app.Do("click LiveRoomPrepare.Main/btn_enter");

                // The teacher of the class is the AI helper, whose socket opens with the room.
                app.WaitForRequest("WS im.school.example /im-business/v1/ws", 90);
                // The class's teacher is asked of the live service.
                Assert.StartsWith("GET live.school.example ", app.WaitForRequest("/live-api/v1/crm/teacherInfo?classId="));

                app.Do("click LiveReplaySmallClassPC.Main/imEntry");
                app.WaitFor("PopupIMView.PCIM [");
                // Whether the class's teacher is online is asked of the IM service.
                Assert.Contains("\"user\":\"student:10001\",\"users\":[\"teacher:90001\"]", app.WaitForRequest("/im-business/v1/getBusiOnlineStatus "));
                // The web IM page connects with the user's token before the user asks.
                app.WaitForRequest(" /rcim/rc-10001", 60);
                app.Do("type PopupIMView.PCIM/PopupIMView/IMView/msgView/TextUI/Input Which star is the brightest?");
                app.Do("click PopupIMView.PCIM/PopupIMView/IMView/msgView/TextUI/BtnSend");
                string sent = app.WaitForRequest("\"txtMsg\":{\"txt\":\"Which star is the brightest?\"}");
                Assert.StartsWith("POST im.school.example /im-business/v1/sensitive/msgSend {\"sender\":\"student:10001\",\"receivers\":[\"teacher:90001\"]", sent);
                string im = app.WaitFor("msg [GRichTextField] \"Which star is the brightest?\"");
                Assert.Contains("chatRightText [GButton]", im);
                // The AI teacher's answer follows the question: the page lists it below, and its
                // text streams in over the socket.
                string answered = app.WaitFor("msg [GRichTextField] \"Hi! The brightest star in the night sky is Sirius.\"");
                Assert.True(answered.IndexOf("Which star is the brightest?") < answered.IndexOf("Sirius."), answered);
                // A next question goes out, and its answer, listed but not streamed, is drawn waiting.
                app.Do("type PopupIMView.PCIM/PopupIMView/IMView/msgView/TextUI/Input And the nearest?");
                app.Do("click PopupIMView.PCIM/PopupIMView/IMView/msgView/TextUI/BtnSend");
                app.WaitForRequest("\"txtMsg\":{\"txt\":\"And the nearest?\"}");
                Assert.Contains("chatLeftAIAnalysis [GComponent]", app.WaitFor("retryBtn [GButton] hidden"));
                Assert.DoesNotContain("RenderAIAnswerWaitMsg", app.Output);

                // A screenshot: the send-image popup opens with the capture, the picture is put to
                // the storage stand-in and its URL sent as an image message, shown on the user's side.
                app.Do("click PopupIMView.PCIM/PopupIMView/IMView/msgView/TextUI/BtnScreenshot");
                app.WaitFor("PopupSendImageView.PCIM [");
                app.Do("click PopupSendImageView.PCIM/PopupSendImageView/btnSend");
                Assert.EndsWith(" bytes>", app.WaitForRequest("PUT works.oss.example /appUploads/10001/"));
                string image = app.WaitForRequest("\"msgBody\":{\"contentType\":\"IMG\",\"imgMsg\":{\"url\":\"https://works.example/appUploads/10001/\"}");
                Assert.StartsWith("POST im.school.example /im-business/v1/msgSend {\"sender\":\"student:10001\",\"receivers\":[\"teacher:90001\"]", image);
                Assert.DoesNotContain("PopupSendImageView.PCIM [", app.WaitFor("chatRightImage [GButton]"));
            }
        }

        [Fact]
        public void InACourseTheTeachersMessageAndItsRecallComeThroughTheWebIMPageAndTheChatShowsItTakenBack()
        {
            using (var app = new AppRun("player-questions"))
            {
                StartTheCourse(app, "im-course");
                app.WaitFor("txtContent [GRichTextField] \"Welcome to the star map!\"", 90);

                // The page's IM client connects with the user's token; the class teacher's message
                // comes in, then the teacher's recall of it, which the app answers.
                app.WaitForRequest(" /rcim/rc-10001", 60);
                Assert.StartsWith("GET im.school.example /im-business/v1/msgReply {\"sender\":\"student:10001\",\"targets\":[],\"replyMsgId\":7001}", app.WaitForRequest("/im-business/v1/msgReply "));

                app.Do("click Stage.Morton/dialogue/default/btnReturn");
                app.WaitFor("txtContent [GRichTextField] \"Let us begin with the planets.\"");
                app.Do("click Stage.Morton/dialogue/default/btnReturn");
                app.WaitFor("txtStem [GTextField] \"Which planet is nearest to the Sun? Type its name.\"");
                app.Do("click PopupQuestion.Morton/PopupQuestion/classView/imEntry");
                string chat = app.WaitFor("chatLeftRecall [GButton]");
                Assert.Contains("msg [GRichTextField] \"Ms. Zhou    撤回了一条消息\"", chat);
                Assert.DoesNotContain("Try the drag question next!", chat);
            }
        }

        [Fact]
        public void InACourseTheTeachersAudioCallIsAnsweredGetsItsRtcTokenAndJoinsTheChannel()
        {
            using (var app = new AppRun("player-questions"))
            {
                StartTheCourse(app, "im-course", "im-call");

                // The class teacher's view_communicate (audio) comes through the page's IM client
                // and rings: the call panel with the teacher's name, the calling panel hidden.
                string ringing = app.WaitFor("  ConnectMicphone.Morton [", 90);
                Assert.Contains("name [GTextField] \"Ms. Zhou\"", ringing);
                Assert.Contains("calling [GComponent] hidden", ringing);

                app.Do("click ConnectMicphone.Morton/call/agree");
                Assert.StartsWith("POST im.school.example /im-business/v1/rtc/token {\"appName\":\"onlineclass\",\"userId\":10001,\"channel\":\"call-10001\"}",
                    app.WaitForRequest("/im-business/v1/rtc/token "));
                // The answer's appId and token join the call's channel; the calling panel shows.
                app.WaitForOutput("OnJoinChannelSuccess 10001");
                Assert.Contains("_app_id:star-rtc-app", app.Output);
                Assert.Contains("JoinLiveRoom call-10001 10001", app.Output);
                string calling = app.WaitFor("    calling [GComponent]\n");
                Assert.Contains("    call [GComponent] hidden", calling);
            }
        }

        [Fact]
        public void InACourseTheTeachersCallAfterARadioClipThatFailsToDownloadStillRings()
        {
            using (var app = new AppRun("player-questions"))
            {
                // The teacher's radio clip plays, the next one queued behind it is not there; then
                // the teacher calls (tests/data/im-radio).
                StartTheCourse(app, "im-course", "im-call", "im-radio");
                app.WaitForRequest("GET cdn.example /radio/again.mp3", 90);

                // The radio's run ends with the failed clip: the status goes off again and the call
                // is not hung up as if a clip still played.
                app.WaitFor("  ConnectMicphone.Morton [", 30);
                Assert.Contains("SetInterphoneStatus ON", app.Output);
                Assert.Contains("SetInterphoneStatus OFF", app.Output);
                Assert.DoesNotContain("WalkieTalkie Playing hang up", app.Output);
            }
        }

        [Fact]
        public void InACourseTheTeachersVideoCallShowsItsCameraListOnlyOnceAskedFor()
        {
            using (var app = new AppRun("player-questions"))
            {
                StartTheCourse(app, "im-course", "im-call", "im-call-video");

                // The teacher's video call rings, then is answered: the camera list stays closed.
                Assert.Contains("    device [GComponent] hidden", app.WaitFor("  ConnectVideo.Morton [", 90));
                app.Do("click ConnectVideo.Morton/call/btn_agree");
                app.WaitForOutput("OnJoinChannelSuccess 10001");
                Assert.Contains("    device [GComponent] hidden", app.WaitFor("    calling [GComponent]\n"));

                // Its change button opens the list of the cameras; a click beside it closes it.
                app.Do("click ConnectVideo.Morton/calling/btnChange");
                Assert.Contains("    device [GComponent]\n      btn0 [GButton] \"Camera\"", app.WaitFor("btn0 [GButton] \"Camera\""));
                app.Do("click ConnectVideo.Morton/bgClick");
                app.WaitFor("    device [GComponent] hidden");
            }
        }

        [Fact]
        public void InACourseTheIMGuideShowsTheChatStepOnceAndGoesOnToTheCloseButton()
        {
            using (var app = new AppRun("player-questions"))
            {
                // A rule of the course's first node starts the IM guide (tests/data/im-guide).
                StartTheCourse(app, "im-course", "rules", "im-guide");
                app.WaitForOutput("[Guide] NextStep name=ClickImEntry", 90);
                app.Do("click Stage.Morton/classView/imEntry");
                app.WaitForOutput("[Guide] NextStep name=ClickFaceIntry");
                app.Do("click PopupIMView.PCIM/PopupIMView/IMView/msgView/TextUI/BtnEmoji");
                app.WaitForOutput("[Guide] NextStep name=ClickFace ");
                Thread.Sleep(1000);
                // The chat's step comes once, from the opened chat view.
                Assert.Equal(2, app.Output.Split("[Guide] NextStep name=ShowImView ").Length);

                // Once the send view's step ends (the panel's own complete control, step 21), the
                // close button's step follows.
                app.Do("type PopupGeneGuidePanel.Common/PopupGeneGuidePanel/debug_input 21");
                app.Do("click PopupGeneGuidePanel.Common/PopupGeneGuidePanel/debug_complete");
                app.WaitForOutput("[Guide] NextStep name=ClickIMClose ");
            }
        }

        /// <summary>
        /// Lays the data of <paramref name="jobs"/> over the app's, starts it, signs in and starts
        /// the home page's course.
        /// </summary>
        private static void StartTheCourse(AppRun app, params string[] jobs)
        {
            foreach (string job in jobs)
            {
                AppRun.Copy(Path.Combine(AppRun.Root, "tests", "data", job), app.Data);
            }
            app.Start();
            app.SignIn();
            app.WaitForRequest("GET cdn.example /course/601/morton.json");
            app.Do("click HomepageView.Universal/root/contentList/n0/recommend/btnStart");
        }
    }
}
