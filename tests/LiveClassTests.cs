using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Live classes from the start: the list of the server's live classes, a room entered over the
    /// RTC service stand-in, the teacher's messages of the room's IM socket, and what the user
    /// sends into the room.
    /// </summary>
    public class LiveClassTests
    {
        /// <summary>
        /// From the home page's live button to the prepare screen of the list's class
        /// <paramref name="item"/>, once its room's RTC <paramref name="player"/> has started.
        /// </summary>
        private static void EnterPrepare(AppRun app, int item, string player)
        {
            app.Do("click HomepageView.Universal/root/contentList/#0/toolbar/btnLive/icon");
            app.WaitFor("PopupOpenedLiveView.Universal [");
            app.Do("click PopupOpenedLiveView.Universal/PopupOpenedLiveView/btnClose");
            app.Do("click LiveClassList.Universal/classList/#" + item + "/btnEnterLive");
            app.WaitFor("  LiveRoomPrepare.Main [");
            app.WaitForOutput(player + " Init Success");
        }

        [Fact]
        public void AClassOfTheListIsEnteredTheTeachersChatLineAndQuizArriveAndTheAnswerIsSent()
        {
            using (var app = new AppRun("live"))
            {
                app.Start();
                app.SignIn();
                app.Do("click HomepageView.Universal/root/contentList/#0/toolbar/btnLive/icon");
                string list = app.WaitFor("PopupOpenedLiveView.Universal [");
                Assert.Contains("  LiveClassList.Universal [", list);
                Assert.Contains("title [GTextField] \"Loops and the cat's dance\"", list);
                Assert.Contains("title [GTextField] \"Small group: sprites say hello\"", list);

                // The class in progress is offered at once; entering it opens its room.
                app.Do("click PopupOpenedLiveView.Universal/PopupOpenedLiveView/single/btnEnter");
                string room = app.WaitFor("LiveChatOverlayOption [GButton] \"repeat 4\"", 60);
                Assert.Contains("msg [GRichTextField] \"Welcome! Today we make the cat dance with a loop.\"", room);
                Assert.Contains("title [GTextField] \"Loops and the cat's dance\"", room);
                Assert.Contains("nickName [GTextField] \"Ms. Zhou\"", room);
                app.WaitForRequest("/rtc/rc3101a");
                Assert.Contains(app.Requests, r => r.StartsWith("WS room.school.example /live-service/v1/im/rc3101a"));

                app.Do("click LiveRoom.Main/LiveChatOverlay/question/listQuestion/#0");
                app.Do("click LiveRoom.Main/LiveChatOverlay/question/okButton");
                app.WaitForOutput("\"msgType\":40");
                Assert.Contains("\"expand\":\"{\\\"status\\\":\\\"commit\\\",\\\"answers\\\":[\\\"repeat 4\\\"],\\\"id\\\":7,\\\"role\\\":1}\"", app.Output);

                // The teacher's heartbeat keeps the room past the 38 s it waits for a message before
                // its network-error page: the teacher's line sent 42 s after the others still shows.
                app.WaitFor("msg [GRichTextField] \"Still with me? Now the cat dances twice.\"", 60);
            }
        }

        [Fact]
        public void ASmallGroupClassGoesThroughItsDeviceCheckToTheTencentRoomAndTheUsersChatLineIsSent()
        {
            using (var app = new AppRun("live"))
            {
                app.Start();
                app.SignIn();
                EnterPrepare(app, 1, "LivePlayerTencentSpecial");

                // The camera's toast, then at once the missing speaker's: the second one shows.
                app.Do("click LiveRoomPrepare.Main/btnCamera/bg");
                app.Do("click LiveRoomPrepare.Main/btnSound/bg");
                app.WaitFor("toastTips [GComponent]\n      title [GTextField] \"没有找到扬声器设备！\"");

                app.Do("click LiveRoomPrepare.Main/btn_enter");
                string room = app.WaitFor("msg [GRichTextField] \"Hello everyone, turn on your cameras please.\"", 60);
                Assert.Contains("  LiveRoomSpecial.Main [", room);
                app.WaitForOutput("Remote user joined 1090002");

                app.Do("click LiveRoomSpecial.Main/btnChat");
                app.WaitFor("PopupLiveChat.Main [");
                app.Do("type PopupLiveChat.Main/PopupLiveChat/chat/chatInput Hi teacher, my camera is on!");
                app.Do("click PopupLiveChat.Main/PopupLiveChat/chat/btnSend");
                app.WaitForOutput("\\\"text\\\":\\\"Hi teacher, my camera is on!\\\"");

                app.Do("click LiveRoomSpecial.Main/btnLeaveLive");
                string list = app.WaitFor("  LiveClassList.Universal [");
                Assert.DoesNotContain("LiveRoomSpecial.Main", list);
            }
        }

        [Fact]
        public void ASmallClassShowsItsTeacherAndChatLineTheUsersHandUpAndVoteAreSentAndLeavingReturnsHome()
        {
            using (var app = new AppRun("live-smallclass"))
            {
                app.Start();
                app.SignIn();
                EnterPrepare(app, 1, "LivePlayerTencentSpecial");

                // The teacher's socket sends a chat line, then starts a hand-up: the hand-up panel opens.
                app.Do("click LiveRoomPrepare.Main/btn_enter");
                string room = app.WaitFor("    handUpInfo [GComponent]\n", 60);
                Assert.Contains("  LiveRoomSmallClass.Main [", room);
                Assert.Contains("name [GTextField] \"Mr. Qian\"", room);
                app.WaitFor("msg [GRichTextField] \"Hello everyone, turn on your cameras please.\"");

                app.Do("click LiveRoomSmallClass.Main/handUpInfo/handUpBtn");
                app.WaitForOutput("\"msgType\":33");
                // The hand-up stage's empty seats take the preset players.
                Assert.DoesNotContain("at Scripts.Hotfix.HandUpScene", app.Output);
                Assert.Contains("{\\\"id\\\":\\\"h3102\\\",\\\"name\\\":\\\"handUp\\\",\\\"status\\\":\\\"partake\\\",\\\"handUpUserStatus\\\":{\\\"num\\\":1}}", app.Output);

                // Then the teacher starts a single-choice vote: the vote panel shows its options, the
                // user picks B and the choice goes over the live socket.
                string panel = app.WaitFor("    votePanel [GComponent]\n      info [GComponent]\n");
                Assert.Contains("VoteOptionButton [GButton] \"C\"", panel);
                app.Do("click LiveRoomSmallClass.Main/votePanel/info/list/#1");
                app.Do("click LiveRoomSmallClass.Main/votePanel/info/voteBtn");
                string vote = app.WaitForRequest("commitVote");
                Assert.StartsWith("WS> room.school.example /live-service/v1/message ", vote);
                Assert.Contains("\\\"msgType\\\":16,", vote);
                Assert.Contains("{\\\\\\\"status\\\\\\\":\\\\\\\"commitVote\\\\\\\",\\\\\\\"voteId\\\\\\\":\\\\\\\"v3102\\\\\\\",\\\\\\\"answers\\\\\\\":[\\\\\\\"B\\\\\\\"]}", vote);

                // A live exit of a small class goes to the dashboard (ExitLiveCourseCommand.NavBack).
                app.Do("click LiveRoomSmallClass.Main/btnLeaveLive");
                app.WaitForOutput("OnBackView, from=LiveRoomSmallClass.Main,to=HomepageView.Universal");
                DateTime end = DateTime.UtcNow.AddSeconds(30);
                while (app.Tree().Contains("LiveRoomSmallClass.Main"))
                {
                    Assert.True(DateTime.UtcNow < end, "the small class room never closed");
                    Thread.Sleep(300);
                }
                Assert.Contains("  HomepageView.Universal [", app.Tree());
            }
        }

        /// <summary>
        /// The teacher hands the small class's brush to the user: choosing the shape tool opens its
        /// shape panel, and choosing it again closes the panel.
        /// </summary>
        [Fact]
        public void ChoosingTheShapeToolAgainClosesItsPanel()
        {
            using (var app = new AppRun("live-smallclass"))
            {
                File.WriteAllText(Path.Combine(app.Data, "live-service", "v1", "im", "rc3102b.ws"),
                    "{\"Version\": \"1\", \"conversationType\": 2, \"msgType\": 15, \"msgText\": \"\", \"from\": \"90002\", \"to\": \"rc3102b\", \"role\": 1, \"group\": \"gr3102\", \"msgId\": \"q-brush-1\", "
                    + "\"expand\": \"{\\\"config\\\": {\\\"authorizebrushesUsers\\\": \\\"[{\\\\\\\"userId\\\\\\\": \\\\\\\"10001\\\\\\\"}]\\\"}}\"}\n");
                app.Start();
                app.SignIn();
                EnterPrepare(app, 1, "LivePlayerTencentSpecial");
                app.Do("click LiveRoomPrepare.Main/btn_enter");
                app.WaitFor("    brushInfo [GComponent]\n", 60);

                app.Do("click LiveRoomSmallClass.Main/brushInfo/operateItem/shapeBtn");
                Assert.Contains("      shapeOperateItem [GComponent]\n", app.Tree());
                app.Do("click LiveRoomSmallClass.Main/brushInfo/operateItem/shapeBtn");
                Assert.Contains("      shapeOperateItem [GComponent] hidden\n", app.Tree());
            }
        }

        [Fact]
        public void ABigClassNamedByItsClientTagOpensThePCBigClassRoomAndLeavingReturnsHome()
        {
            using (var app = new AppRun("live-smallclass"))
            {
                app.Start();
                app.SignIn();
                EnterPrepare(app, 3, "LivePlayerTencentBigClass");

                // The answer's clientTag (Morton material, big-class view) picks the big class, PC
                // on a 16:9 screen. Its ENTER goes over the live socket; only the echo of it joins
                // the room, whose IM socket then brings the teacher's chat line.
                app.Do("click LiveRoomPrepare.Main/btn_enter");
                app.WaitFor("  LiveRoomBigClassPC.Main [", 60);
                string room = app.WaitFor("msg [GRichTextField] \"Welcome to the big class, everyone!\"", 60);
                Assert.Contains("name [GTextField] \"Ms. Sun\"", room);
                Assert.Contains("title [GTextField] \"Big class: the star map\"", room);
                Assert.Contains(app.Requests, r => r.StartsWith("WS> room.school.example /live-service/v1/message {\"type\":1,") && r.Contains("ENTER"));
                app.WaitForRequest("/rtc/rc3104d");

                app.Do("click LiveRoomBigClassPC.Main/root/btnLeaveLive");
                app.WaitForOutput("OnBackView, from=LiveRoomBigClassPC.Main,to=HomepageView.Universal", 60);
            }
        }

        [Fact]
        public void AnAdaptiveSmallClassTeachersQuizOpensItsUnitsQuestionTheAnswerIsSentAndTheRoomComesBack()
        {
            using (var app = new AppRun("live-smallclass"))
            {
                app.Start();
                app.SignIn();
                EnterPrepare(app, 4, "LivePlayerTencentSpecial");

                // The teacher's socket starts a quiz on node 3 of the class's unit: the quiz window
                // plays its start and the node's question opens in the course player.
                app.Do("click LiveRoomPrepare.Main/btn_enter");
                app.WaitFor("name [GTextField] \"Mr. Li\"", 60);
                app.WaitForOutput("[Live Course] [Quiz Window] play start quiz anim.");
                string question = app.WaitFor("txtStem [GTextField] \"Which planet is nearest to the Sun?\"", 90);
                Assert.Contains("  Stage.Morton [", question);
                // A live course's question hides its exit, and its chapter menu from a student.
                Assert.Contains("btnBack [GButton] hidden", question);
                Assert.Contains("btnChooseStage [GButton] hidden", question);

                app.Do("click PopupQuestion.Morton/PopupQuestion/canvas/content/ExamQuestionTemplete/#4");
                app.Do("click PopupQuestion.Morton/PopupQuestion/btnSubmit");
                string answer = app.WaitForRequest("{\"eventType\":\"end\",\"sourceId\":1001,\"sourceType\":\"question\"");
                Assert.Contains("\\\"answer\\\":[{\\\"type\\\":\\\"sequence\\\",\\\"data\\\":[\\\"2\\\"]", answer);
                Assert.Contains("\\\"liveRoomId\\\":\\\"rc3105e\\\"", answer);
                Assert.Contains("\\\"liveNodeType\\\":\\\"singleNode\\\"", answer);
                Assert.Contains("\"questionStage\":1", answer);

                // The quiz scene's end commits the quiz and the room, kept beside the course, shows again.
                app.WaitForOutput("Commit stop quiz 3");
                app.WaitFor("  LiveRoomAdaptSmallClass.Main [GComponent]\n");
            }
        }

        [Fact]
        public void TheTeachersScreenCaptureLiftsTheMobileCaptureBarUntilThePictureIsTaken()
        {
            // As the teacher's capture_screenshots command takes the learner's screen
            // (CaptureScreenshotCommand) while the mobile capture is barred.
            Scripts.Hotfix.UIUtil.DisableMobileCapture = true;
            try
            {
                var capture = Scripts.Hotfix.MortonMultiWindowUtils.GetMortonScreenCaptureData();
                // Waiting for the frame's end before the picture: the capture is let through.
                Assert.False(Scripts.Hotfix.UIUtil.DisableMobileCapture);
                for (int i = 0; i < 5 && !capture.IsCompleted; i++)
                {
                    UnityEngine.EngineLoop.Tick(1f / 30f);
                }
                Assert.True(capture.IsCompleted);
                Assert.True(Scripts.Hotfix.UIUtil.DisableMobileCapture);
            }
            finally
            {
                Scripts.Hotfix.UIUtil.DisableMobileCapture = false;
            }
        }

        [Fact]
        public void TheDeviceCheckReportsTheMissingSpeakerAndNotTheEnginesMicrophoneOrCamera()
        {
            using (var app = new AppRun(null))
            {
                app.Start();
                app.SignIn();
                app.Do("click HomepageView.Universal/root/tabCom/tabList/#3");
                app.Do("click HomepageView.Universal/root/contentList/n3/btnSettings/icon");
                app.WaitFor("  PopupSettings.Main [");
                app.Do("click PopupSettings.Main/PopupSettings/btn_deviceCheck");
                app.WaitFor("  PopupDeviceCheckSetting.Main [");

                // The speaker page's device button lists the devices the RTC engine reports.
                app.Do("click PopupDeviceCheckSetting.Main/PopupDeviceCheckSetting/audio/audioDevice");
                app.WaitFor("  PopupLiveRoomDevice.Main [");

                app.Do("click PopupDeviceCheckSetting.Main/PopupDeviceCheckSetting/tab3");
                // The RTC engine lists no speaker; its one recording device is the engine's
                // microphone, its one camera the engine's.
                string summary = app.WaitFor("title [GTextField] \"本次检测共发现以下1个问题\"");
                Assert.Contains("title [GTextField] \"扬声器检测异常\"", summary);
                Assert.DoesNotContain("摄像头检测异常", summary);
                Assert.DoesNotContain("麦克风检测异常", summary);
            }
        }
    }
}
