using System;
using System.Text;
using System.Threading;
using LitJson;
using Scripts.Hotfix;
using VeryFS.Framework.Runtime.MVC;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// IM with the teacher and the AI helper: a message from the cloud becomes the message that
    /// the chat view draws, and the teacher's recall marks the message recalled.
    /// </summary>
    public class IMMessageTests
    {
        private static string RongCloudMessage(string msgId, string sender, string body)
        {
            string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
            var content = new JsonData();
            content["msgId"] = msgId;
            content["sender"] = Base64(sender);
            content["msgBody"] = Base64(body);
            var message = new JsonData();
            message["content"] = new JsonData();
            message["content"]["content"] = content.ToJson();
            return message.ToJson();
        }

        [Fact]
        public void CloudMessageBecomesTheMessageTheChatShows()
        {
            IMHelper im = IMHelper.Instance;

            IMMessage text = im.CreateRCMessage(RongCloudMessage("t1", "teacher_7", "{\"contentType\":\"TXT\",\"txtMsg\":{\"txt\":\"hello\"}}"));
            Assert.Equal(IMMessage.MessageType.Text, text.messageType);
            Assert.Equal("hello", ((TextMsgBody)text.msgBody).content);
            Assert.False(text.fromMe);
            Assert.True(im.CreateRCMessage(RongCloudMessage("t2", "student_8", "{\"contentType\":\"TXT\",\"txtMsg\":{\"txt\":\"hi\"}}")).fromMe);

            // An AI answer still being written shows a waiting placeholder, and keeps it when the
            // same message arrives again.
            string id = "ai-" + Guid.NewGuid().ToString("N");
            string waiting = "{\"contentType\":\"TXT\",\"txtMsg\":{\"txt\":\"\"},\"flowStatus\":1}";
            IMMessage first = im.CreateRCMessage(RongCloudMessage(id, "teacher_ai", waiting));
            IMMessage again = im.CreateRCMessage(RongCloudMessage(id, "teacher_ai", waiting));
            Assert.Equal(IMMessage.MessageType.AIAnswerWait, first.messageType);
            Assert.IsType<AIAnswerWaitMsgBody>(first.msgBody);
            Assert.Same(first.msgBody, again.msgBody);
            Assert.Same(again, im.curAIWaitMessageDict[id]);
            im.RemoveAIWaitMessage(id);

            Assert.Null(im.CreateRCMessage("{\"content\":{}}"));
        }

        [Fact]
        public void TheTeachersRecallCommandMarksTheMessageItNamesRecalled()
        {
            AppProxy app = TestApp.Register();
            if (!VeryFacade.Instance.HasCommand("recall"))
            {
                HotEvents.RegisterCommands();
            }
            IMHelper im = IMHelper.Instance;
            string id = (DateTime.UtcNow.Ticks % 1000000000L).ToString();
            IMMessage said = im.CreateRCMessage(RongCloudMessage(id, "teacher_7", "{\"contentType\":\"TXT\",\"txtMsg\":{\"txt\":\"oops\"}}"));
            im.AddMsg(said);

            // The teacher's recall arrives as a CMD naming the message; the class's IM hands it on
            // as the "recall" notification, which MsgRecallCommand handles (an async void that then
            // tells the other ends: run outside xunit's context, which would wait for it).
            IMMessage recall = im.CreateRCMessage(RongCloudMessage("c" + id, "teacher_7", "{\"contentType\":\"CMD\",\"cmdMsg\":{\"type\":\"recall\",\"msgId\":\"" + id + "\"}}"));
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                new OnlineClass(app).HandleIMMessage(recall);
                VeryFacade.Instance.Update();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }

            Assert.Equal((int)IMContentRecallStatus.Recall, said.recallStatus);
            im.RemoveMsgById(id);
        }
    }
}
