using System;
using System.IO;
using System.Linq;
using System.Threading;
using FairyGUI;
using Google.Protobuf;
using LitJson;
using Scripts.Hotfix;
using Server;
using VeryFS.Framework.Runtime.MVC;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Live class chat: a room message's JSON becomes an entry of the chat list, the chat filter
    /// picks which entries show, and the chat panels show them.
    /// </summary>
    public class LiveMessageTests
    {
        private static AppProxy App()
        {
            // Reuses the AppProxy already held by the facade, and registers a test app only when
            // none is there (or the held proxy is not an AppProxy), so tests run in any order
            // share one app.
            return VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy ?? TestApp.Register();
        }

        private static LivePlayerManager EnterRoom(AppProxy app, LiveClassInfo room)
        {
            // What LivePlayerManager.InitAll sets for a class, less the video and audio.
            app.CurLiveClassInfo = room;
            // The room goes to both the app proxy and the manager singleton, which each keep their
            // own CurLiveClassInfo.
            LivePlayerManager.Instance.CurLiveClassInfo = room;
            LiveDataBase.Facade = VeryFacade.Instance;
            // Clearing drops chat and vote data left in the singleton by an earlier test before
            // any message of this one arrives.
            LivePlayerManager.Instance.ClearLiveData();
            return LivePlayerManager.Instance;
        }

        /// <summary>
        /// Builds a LetterContent message whose expand version equals its time. For example, time
        /// 1000 gives expand {"version":1000} and from "x" gives nickName "nx".
        /// </summary>
        private static JsonData ChatMessage(string msgId, int role, string from, long time, string msgText)
        {
            var json = new JsonData();
            json["msgType"] = (int)Common.MsgType.LetterContent;
            json["msgId"] = msgId;
            json["from"] = from;
            json["nickName"] = "n" + from;
            json["role"] = role;
            json["time"] = time;
            json["msgText"] = msgText;
            json["expand"] = "{\"version\":" + time + "}";
            return json;
        }

        [Fact]
        public void ChatMessagesJoinTheListAndTheTeacherFilterShowsOnlyTeacherAndOwn()
        {
            AppProxy app = App();
            var room = new LiveClassInfo { liveId = "room-" + Guid.NewGuid().ToString("N") };
            LivePlayerManager manager = EnterRoom(app, room);

            // Times start one minute past now, and each message gets a small offset, which sets
            // its place in the list.
            long later = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 60000;
            // Messages whose from equals the signed-in user's id are expected to be flagged as the
            // user's own.
            string me = app.UserId.ToString();
            manager.OnReceivedLiveMsg(ChatMessage("m1", 2, "other", later + 1, "{\"type\":\"text\",\"data\":{\"text\":\"hi\"}}"));
            manager.OnReceivedLiveMsg(ChatMessage("m2", 1, "teacher", later + 3, "{\"type\":\"image\",\"data\":{\"text\":\"\",\"src\":\"//img/a.gif\"}}"));
            manager.OnReceivedLiveMsg(ChatMessage("m3", 2, me, later + 2, "{\"type\":\"text\",\"data\":{\"text\":\"mine\"}}"));
            // A message delivered twice is kept once.
            manager.OnReceivedLiveMsg(ChatMessage("m3", 2, me, later + 2, "{\"type\":\"text\",\"data\":{\"text\":\"mine\"}}"));

            // Live data is looked up by message type, so the chat list is the one kept for
            // LetterContent.
            LivePlayerChat chat = manager.GetLiveData<LiveDataChat>(Common.MsgType.LetterContent).Chat;
            // The list follows time rather than arrival: m1 (later+1), m3 (later+2), m2 (later+3).
            // The repeated m3 adds nothing, and an image entry's text is its src.
            Assert.Equal(new[] { "hi", "mine", "//img/a.gif" }, chat.Contents.ConvertAll(c => c.text));
            Assert.True(chat.Contents[1].me);
            Assert.False(chat.Contents[0].me);

            chat.SetFilterType(room.liveId, ChatMsgFilterType.Teacher);
            // The Teacher filter drops the role-2 line from "other" but keeps the role-2 line sent
            // by the user.
            Assert.Equal(new[] { "mine", "//img/a.gif" }, chat.GetFilterContents().ConvertAll(c => c.text));
            chat.SetFilterType(room.liveId, ChatMsgFilterType.All);
            manager.ClearLiveData();
        }

        [Fact]
        public void AnImageOfTheHistoryIsShownWithTheOpenChatPanelsImagesEachTimeThePanelOpens()
        {
            LivePlayerManager manager = EnterRoom(App(), new LiveClassInfo { liveId = "room-image" });
            manager.OnReceivedLiveMsg(ChatMessage("i1", 1, "teacher", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), "{\"type\":\"image\",\"data\":{\"text\":\"\",\"src\":\"//img/star.png\"}}"));
            UIPackage.AddPackage("Main");
            UIPackage.AddPackage("Emoji");
            GComponent chat = UIPackage.CreateObject("Main", "LiveChat").asCom;
            GComponent groupChat = UIPackage.CreateObject("Main", "LiveChat").asCom;
            var module = new LiveChatModule(chat);
            var groupModule = new LiveChatModuleNoUsers(groupChat);
            // The first row of the panel's listChats is the single image message, and its "image"
            // child is the object that should be registered.
            GObject Image(GComponent panel) => panel.GetChild("listChats").asList.GetChildAt(0).asCom.GetChild("image");

            // The image loads are left pending: no frames run here.
            SynchronizationContext context = SynchronizationContext.Current;
            // FrameContext queues posted continuations until Frame() is called. Nothing here calls
            // Frame(), so every queued continuation stays unrun.
            SynchronizationContext.SetSynchronizationContext(new FrameContext());
            try
            {
                // Opened, closed and opened again: the panel's image item takes its image from the
                // images of the panel as it is open.
                for (int open = 0; open < 2; open++)
                {
                    module.Register();
                    groupModule.Register();
                    // This check runs after each Register, so a second opening must add the
                    // panel's image object to RefObjects again.
                    Assert.Contains(Image(chat), module.ImageProvider.RequireImage("//img/star.png").RefObjects);
                    Assert.Contains(Image(groupChat), groupModule.ImageProvider.RequireImage("//img/star.png").RefObjects);
                    module.UnRegister();
                    groupModule.UnRegister();
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
                manager.ClearLiveData();
            }
        }

        [Fact]
        public void HeartbeatReplacesTheChatListWithTheOneItCarries()
        {
            LivePlayerManager manager = EnterRoom(App(), new LiveClassInfo { liveId = "room-heartbeat" });

            // Builds one heartbeat chat entry from the teacher (role 1) with its own version.
            JsonData Entry(int version, string text)
            {
                var entry = new JsonData();
                entry["version"] = version;
                entry["role"] = 1;
                entry["from"] = "t";
                entry["msgText"] = "{\"type\":\"text\",\"data\":{\"text\":\"" + text + "\"}}";
                return entry;
            }
            var chats = new JsonData();
            // Entries arrive with version 4 ("b") before version 3 ("a").
            chats.Add(Entry(4, "b"));
            chats.Add(Entry(3, "a"));
            var chatPart = new JsonData();
            chatPart["version"] = 9;
            chatPart["chats"] = chats;
            var expand = new JsonData();
            // The heartbeat's expand is keyed by the message type number as text. Its chat part
            // carries a version of its own (9) besides the entries.
            expand[((int)Common.MsgType.LetterContent).ToString()] = chatPart;
            var heartbeat = new JsonData();
            heartbeat["msgType"] = (int)Common.MsgType.LiveHeartbeat;
            heartbeat["expand"] = expand.ToJson();
            manager.OnReceivedLiveMsg(heartbeat);

            LivePlayerChat chat = manager.GetLiveData<LiveDataChat>(Common.MsgType.LetterContent).Chat;
            // The list follows entry version: 3 ("a") comes before 4 ("b"), which reverses the
            // order in the heartbeat.
            Assert.Equal(new[] { "a", "b" }, chat.Contents.ConvertAll(c => c.text));
            manager.ClearLiveData();
        }

        [Fact]
        public void AProtobufMessageIsPostedAsItsOwnBytes()
        {
            string data = Path.Combine(Path.GetTempPath(), "hotfix-livemsg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            string log = Path.Combine(data, "requests.log");
            SynchronizationContext context = SynchronizationContext.Current;
            var frames = new FrameContext();
            using (var server = new StandInServer(data, AppRun.FreePort(), log))
            {
                server.Start();
                Environment.SetEnvironmentVariable("HOTFIX_SERVER", server.Url);
                // With FrameContext installed, each continuation of the send runs only when the
                // loop below calls Frame().
                SynchronizationContext.SetSynchronizationContext(frames);
                try
                {
                    App();
                    // The time 200 is the varint C8 01 and the expand holds 00 FF: bytes that are no UTF-8 text.
                    var msg = new Common.Msg { MsgType = Common.MsgType.LetterContent, Time = 200, Expand = ByteString.CopyFrom(0, 0xFF) };
                    LivePlayerManager.Instance.SendLiveMsg(msg);
                    DateTime end = DateTime.UtcNow.AddSeconds(10);
                    // Polls the log and runs one frame per pass until the post appears, for up to
                    // 10 seconds.
                    while (!File.Exists(log) || !File.ReadAllText(log).Contains("/live.message"))
                    {
                        Assert.True(DateTime.UtcNow < end, "the message was never posted");
                        frames.Frame();
                    }
                    // The request must be the log's only line, and its logged size must equal the
                    // message's protobuf length. The 00 FF expand bytes are not valid UTF-8, so
                    // passing the body through text would very likely change that size.
                    Assert.EndsWith("/kids-app-api/v2/live.message <" + msg.ToByteArray().Length + " bytes>", File.ReadAllLines(log).Single());
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(context);
                    Environment.SetEnvironmentVariable("HOTFIX_SERVER", null);
                }
            }
            // Deletes the directory only after the using block has disposed the server.
            Directory.Delete(data, true);
        }

        [Fact]
        public void AVoteKeepsTheUsersCommittedAnswerAndTheTeachersCappedCountsAndRatesAPartlyRightPick()
        {
            LivePlayerManager manager = EnterRoom(App(), new LiveClassInfo { liveId = "room-vote" });
            // The per-test suffix gives every vote message an id of its own.
            string run = Guid.NewGuid().ToString("N");
            JsonData Vote(string id, string expand)
            {
                var json = new JsonData();
                json["msgType"] = (int)Common.MsgType.Msg_Vote;
                json["msgId"] = id + run;
                json["role"] = 1;
                json["expand"] = expand;
                return json;
            }

            manager.OnReceivedLiveMsg(Vote("start", "{\"status\":\"startVote\",\"voteId\":\"v1\",\"questionType\":\"multi_choice\",\"options\":[\"A\",\"B\",\"C\",\"D\"],\"answers\":[\"A\",\"C\"]}"));
            LiveVoteData vote = manager.GetLiveData<LiveDataQuestion>(Common.MsgType.Msg_Vote).VoteData;
            Assert.True(vote.IsInVote);
            Assert.Equal(LiveVoteData.VoteType.MultiChoice, vote.Type);
            // Options A to D become indexes 0 to 3.
            Assert.Equal(new[] { 0, 1, 2, 3 }, vote.Options);

            // The server's echo of the user's commit: A right, B wrong, C missed. In a live class
            // the own pick counts only within the server's commit total, none yet.
            manager.OnReceivedLiveMsg(Vote("commit", "{\"status\":\"commitVote\",\"voteId\":\"v1\",\"answers\":[\"A\",\"B\"]}"));
            Assert.True(vote.SelfIsCommit);
            // A result of 2 stands for the partly right pick: one right option, one wrong, one
            // missed.
            Assert.Equal(2, vote.GetAnswerResult());
            // A's count stays 0 because no server commit total has arrived yet.
            Assert.Equal(0, vote.OptionCommitNumDic[0]);

            // The teacher's stop carries the counts; one above the commit total is capped.
            manager.OnReceivedLiveMsg(Vote("stop", "{\"status\":\"stopVote\",\"voteId\":\"v1\",\"result\":{\"openNum\":3,\"commitNum\":2,\"optionNums\":{\"A\":2,\"B\":3,\"C\":0,\"D\":0},\"correctNum\":1}}"));
            Assert.Equal(LiveVoteData.VoteStatus.Finish, vote.Status);
            // A keeps its reported 2, while B's reported 3 is capped at the commitNum of 2.
            Assert.Equal(2, vote.OptionCommitNumDic[0]);
            Assert.Equal(2, vote.OptionCommitNumDic[1]);
            manager.ClearLiveData();
        }
    }
}
