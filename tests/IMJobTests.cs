using System;
using System.IO;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// IM from the start, from the IM entry of a live replay: the AI teacher's answer arrives over
    /// the IM WebSocket of the server stand-in, and the user's message is sent.
    /// </summary>
    public class IMJobTests
    {
        /// <summary>Lays tests/data/&lt;job&gt; over the served data (the IM answers over the replay's).</summary>
        private static void LayOver(AppRun app, string job)
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Hotfix.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            string from = Path.Combine(root, "tests", "data", job);
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(app.Data, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        [Fact]
        public void TheAITeachersAnswerArrivesOverTheIMSocketAndTheUsersMessageIsSent()
        {
            using (var app = new AppRun("replay"))
            {
                LayOver(app, "im");
                app.Start();
                app.SignIn();
                app.Do("click HomepageView.Universal/root/contentList/#0/toolbar/btnLive/icon");
                app.WaitFor("PopupOpenedLiveView.Universal [");
                app.Do("click PopupOpenedLiveView.Universal/PopupOpenedLiveView/btnClose");
                app.Do("click LiveClassList.Universal/classList/#0/btnReplay");
                app.WaitFor("  LiveRoomPrepare.Main [");
                app.Do("click LiveRoomPrepare.Main/btn_enter");

                // The teacher of the class is the AI helper: its answer streams in over the socket
                // and the IM entry counts it unread.
                app.WaitForRequest("WS im.school.example /im-business/v1/ws", 90);
                app.WaitFor("count [GTextField] \"1\"", 30);

                app.Do("click LiveReplaySmallClassPC.Main/imEntry");
                app.WaitFor("PopupIMView.PCIM [");
                app.Do("type PopupIMView.PCIM/PopupIMView/IMView/msgView/TextUI/Input Which star is the brightest?");
                app.Do("click PopupIMView.PCIM/PopupIMView/IMView/msgView/TextUI/BtnSend");
                string sent = app.WaitForRequest("\"txtMsg\":{\"txt\":\"Which star is the brightest?\"}");
                Assert.StartsWith("POST im.school.example /im-business/v1/sensitive/msgSend {\"sender\":\"student:10001\",\"receivers\":[\"teacher:90001\"]", sent);
                string im = app.WaitFor("msg [GRichTextField] \"Which star is the brightest?\"");
                Assert.Contains("chatRightText [GButton]", im);
            }
        }
    }
}
