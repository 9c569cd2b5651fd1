using System;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Live replay from the start: a finished class of the live list is replayed, the recorded
    /// messages of its record show as the replay clock passes them, and leaving cleans the room up.
    /// </summary>
    public class LiveReplayTests
    {
        [Fact]
        public void AFinishedClassIsReplayedItsRecordedChatLinesShowInOrderAndLeavingCleansTheRoomUp()
        {
            using (var app = new AppRun("replay"))
            {
                app.Start();
                app.SignIn();
                app.Do("click HomepageView.Universal/root/contentList/#0/toolbar/btnLive/icon");
                app.WaitFor("PopupOpenedLiveView.Universal [");
                app.Do("click PopupOpenedLiveView.Universal/PopupOpenedLiveView/btnClose");
                app.Do("click LiveClassList.Universal/classList/#0/btnReplay");
                app.WaitFor("  LiveRoomPrepare.Main [");
                app.Do("click LiveRoomPrepare.Main/btn_enter");

                string replay = app.WaitFor("msg [GRichTextField] \"First, find the brightest star.\"", 90);
                Assert.Contains("  LiveReplaySmallClassPC.Main [", replay);
                int first = replay.IndexOf("msg [GRichTextField] \"Welcome back! Today we draw the star map.\"", StringComparison.Ordinal);
                int second = replay.IndexOf("msg [GRichTextField] \"First, find the brightest star.\"", StringComparison.Ordinal);
                Assert.InRange(first, 0, second - 1);
                app.WaitForRequest("/live/replay/rc3104d.json");
                app.WaitForRequest("/courseware/course/unit/showSchool");

                // At the end the end panel shows ("end" page 1) with the buttons of its state: a unit
                // with no AI chapter to enter next gets state 2, 去学习 and 结束学习.
                app.WaitFor("labTime [GTextField] \"00:03/00:03\"");
                string end = app.WaitFor("    replayEnd [GComponent]\n");
                Assert.Contains("      btnGoLearn [GButton]\n      btnEndLearn [GButton]\n      btnReplay [GButton] hidden\n      btnKeepLearn [GButton] hidden\n", end);

                // Leaving at the replay's end runs the room's clean-up and goes back to the list.
                app.Do("click LiveReplaySmallClassPC.Main/replayEnd/btnEndLearn");
                string list = app.WaitFor("  LiveClassList.Universal [");
                Assert.DoesNotContain("LiveReplaySmallClassPC.Main", list);
                Assert.Contains("[SensorsData] coding_live_watch_replay_end", app.Output);
            }
        }

        [Fact]
        public void OnANarrowScreenTheReplayOpensItsPadRoomWithTheRecordedChatLinesInItsChatPopupAndIsLeftMidway()
        {
            // EnterLiveCourseCommand picks the Pad room for a screen of 14:9 or narrower (an iPad's
            // 4:3); the host's screen size is the setting the app is started with. The replay
            // lasts as long as its video (60 s here).
            Environment.SetEnvironmentVariable("HOTFIX_SCREEN", "2048x1536");
            Environment.SetEnvironmentVariable("HOTFIX_VIDEO_SECONDS", "60");
            try
            {
                using (var app = new AppRun("replay"))
                {
                    app.Start();
                    app.SignIn();
                    app.Do("click HomepageView.Universal/root/contentList/#0/toolbar/btnLive/icon");
                    app.WaitFor("PopupOpenedLiveView.Universal [");
                    app.Do("click PopupOpenedLiveView.Universal/PopupOpenedLiveView/btnClose");
                    app.Do("click LiveClassList.Universal/classList/#0/btnReplay");
                    app.WaitFor("  LiveRoomPrepare.Main [");
                    app.Do("click LiveRoomPrepare.Main/btn_enter");

                    string replay = app.WaitFor("msg [GRichTextField] \"First, find the brightest star.\"", 90);
                    Assert.Contains("  LiveReplaySmallClassPad.Main [", replay);
                    Assert.DoesNotContain("LiveReplaySmallClassPC.Main", replay);
                    Assert.Contains("  PopupLiveChat.Main [", replay);
                    // Mid-replay the end panel is hidden: its "end" controller shows it only at the end.
                    Assert.Contains("    replayEnd [GComponent] hidden\n", replay);

                    // The back button asks 继续 / 离开 (its cancel answer); 离开 leaves for the list, tracked.
                    app.Do("click LiveReplaySmallClassPad.Main/btnBack");
                    Assert.Contains("cancelButton [GButton] \"离开\"\n", app.WaitFor("  MsgBoxStyle8.MultiWindowMain ["));
                    app.Do("click MsgBoxStyle8.MultiWindowMain/MsgBox/cancelButton");
                    Assert.DoesNotContain("LiveReplaySmallClassPad.Main", app.WaitFor("  LiveClassList.Universal ["));
                    Assert.Contains("[SensorsData] hfjxxx_click {\"an_name\":\"end_xx\"", app.Output);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOTFIX_SCREEN", null);
                Environment.SetEnvironmentVariable("HOTFIX_VIDEO_SECONDS", null);
            }
        }
    }
}
