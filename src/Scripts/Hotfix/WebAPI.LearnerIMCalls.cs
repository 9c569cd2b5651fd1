using System;
using LitJson;
using Scripts.Application.Models;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The IM calls in the form that AppProxy's IM piece makes them: each answers
    /// whether the service took it (errorCode 0) and leaves errorCode, errorMsg and
    /// requestedData as the other calls do. Routes not seen elsewhere in the code are marked.
    /// </summary>
    public partial class WebAPI
    {
        /// <summary>The weekly study quests got by <see cref="RequestWeeklyStudyQuestList"/> (never null).</summary>
        public WeeklyStudyQuestList QuestList { get; private set; } = new WeeklyStudyQuestList();

        /// <summary>The IM id of the logged-in learner ("student:123").</summary>
        private static string CurrentIMUser()
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            long userId = appProxy != null ? appProxy.UserId : 0;
            return $"{GlobalSettings.IMReveiverPrefix}:{userId}";
        }

        private static JsonData ToJsonArray(string[] items)
        {
            var array = new JsonData();
            array.SetJsonType(JsonType.Array);
            if (items != null)
            {
                foreach (var item in items)
                {
                    array.Add(item);
                }
            }
            return array;
        }

        private async FSTask<bool> PostIM(string url, JsonData body, int timeout = -1)
        {
            string responseText = await HttpRequest.Instance.SendRequest(url, body, "POST", true, "application/json", false, timeout);
            CommonResultHandler(responseText, url, false);
            return errorCode == 0;
        }

        /// <summary>One page of the learner's IM history (all targets), as <see cref="Api_GetMsgHistory"/>.</summary>
        public async FSTask<bool> GetIMHistoryMessage(int page, int pageSize, string msgId, long lastMaxId, int roleId)
        {
            await Api_GetMsgHistory(CurrentIMUser(), page, pageSize, new string[0], "", msgId ?? "", lastMaxId, roleId);
            return errorCode == 0;
        }

        /// <summary>Sends one message body (contentType, textMsg, …) from sender to one receiver.</summary>
        public FSTask<bool> SendSingleMessage(string sender, string receiver, JsonData msgBody)
        {
            var json = new JsonData();
            json["sender"] = sender;
            json["receivers"] = ToJsonArray(new[] { receiver });
            json["business"] = "online_class";
            json["appId"] = "im-business";
            json["msgBody"] = msgBody;
            return PostIM(IMHost + "/im-business/v1/msgSend", json);
        }

        /// <summary>
        /// Sends an admin's text to the learner's teacher again (a retry of message id); the
        /// route is a guess: "/im-business/v1/admin/msgToTeacher".
        /// </summary>
        public FSTask<bool> SendAdminMessageToTeacher(int userId, string text, long messageId)
        {
            var json = new JsonData();
            json["userId"] = userId;
            json["text"] = text;
            json["messageId"] = messageId;
            return PostIM(IMHost + "/im-business/v1/admin/msgToTeacher", json);
        }

        /// <summary>
        /// Sends a text to a group through one of the IM service's send routes (link, e.g.
        /// "send"); the route layout "/im-business/v1/group/{link}" is a guess.
        /// </summary>
        public FSTask<bool> SendIMMessage(string link, string toGid, string textMsg)
        {
            var json = new JsonData();
            json["sender"] = CurrentIMUser();
            json["gid"] = toGid;
            json["text"] = textMsg;
            return PostIM($"{IMHost}/im-business/v1/group/{link}", json);
        }

        /// <summary>Stops the AI answer being streamed to the learner now (no message ids: all of them).</summary>
        public FSTask<bool> InterruptAIMessage()
        {
            var json = new JsonData();
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            json["userId"] = appProxy != null ? appProxy.UserId : 0;
            json["messageIds"] = ToJsonArray(null);
            return PostIM(IMHost + "/im-business/v1/ai/user/terminateStream", json, 60);
        }

        /// <summary>Speech for a message's text (data.ossUrl, data.fileName); default when it failed.</summary>
        public async FSTask<TextToAudioResponse> TextToAudio(string msgId, string text)
        {
            await Tts(msgId, text);
            var response = default(TextToAudioResponse);
            if (errorCode == 0 && requestedData != null && requestedData.ContainsKey("data") && requestedData["data"] != null)
            {
                JsonData data = requestedData["data"];
                if (data.IsObject)
                {
                    response.ossUrl = data.ReadString("ossUrl", data.ReadString("url", null));
                    response.fileName = data.ReadString("fileName", null);
                }
                else if (data.IsString)
                {
                    response.ossUrl = (string)data;
                }
            }
            return response;
        }

        /// <summary>The user's unread messages from one target user (data); 0 when it failed.</summary>
        public async FSTask<int> GetUnreadMsgCount(string user, string targetUser)
        {
            var url = IMHost + $"/im-business/v1/unreadMsgCounts?user={Uri.EscapeDataString(user ?? "")}&targetUser={Uri.EscapeDataString(targetUser ?? "")}";
            var responseText = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", true, "application/json", false, -1);
            CommonResultHandler(responseText, url, false);
            int count = 0;
            if (errorCode == 0 && requestedData != null && requestedData.ContainsKey("data") && requestedData["data"] != null)
            {
                int.TryParse(requestedData["data"].ToString(), out count);
            }
            return count;
        }

        /// <summary>Recalls one of the learner's messages on every end (a reply to it from the learner).</summary>
        public async FSTask<bool> SendRecallMessage(long msgId)
        {
            await ReplyMsg(msgId, CurrentIMUser(), new string[0]);
            return errorCode == 0;
        }

        /// <summary>Sends a CMD message built in code from the learner to the class's teacher side.</summary>
        public FSTask<bool> SendCmdMessage(CmdMsgBody msgBody)
        {
            var body = new JsonData();
            body["messageId"] = msgBody.messageId;
            body["contentType"] = msgBody.contentType ?? "CMD";
            body["wakeup"] = msgBody.wakeup;
            body["status"] = msgBody.status;
            body["replyMessageId"] = msgBody.replyMessageId;
            body["teachingAssistantId"] = msgBody.teachingAssistantId;
            if (msgBody.cmdMsg != null)
            {
                var cmd = new JsonData();
                cmd["type"] = msgBody.cmdMsg.type;
                cmd["classInfo"] = msgBody.cmdMsg.classInfo;
                cmd["learningInfo"] = msgBody.cmdMsg.learningInfo != null ? JsonMapper.ToObject(JsonMapper.ToJson(msgBody.cmdMsg.learningInfo)) : null;
                cmd["errorCode"] = msgBody.cmdMsg.errorCode;
                body["cmdMsg"] = cmd;
            }

            var json = new JsonData();
            json["sender"] = CurrentIMUser();
            json["business"] = "online_class";
            json["appId"] = "im-business";
            json["msgBody"] = body;
            return PostIM(IMHost + "/im-business/v1/msgSend", json);
        }

        /// <summary>
        /// The dubbing and video presets of a unit of a class (data), asked when a role is
        /// chosen; the route "/einstein-logic/v1/presetVoiceAndVideo/unit/{unitId}" is a guess
        /// beside the preset videos' one.
        /// </summary>
        public async FSTask<bool> GetPresetVoiceAndVideoConfig(int classId, int unitId)
        {
            string url = strHost + $"/einstein-logic/v1/presetVoiceAndVideo/unit/{unitId}?classId={classId}";
            string response = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", true, "application/json", false, -1);
            CommonResultHandler(response, url, false);
            return errorCode == 0;
        }

        /// <summary>
        /// The weekly study quests of the recommended course into <see cref="QuestList"/> (kept
        /// as it was when the request fails); the route "/einstein-logic/v1/weeklyStudy/quests"
        /// is a guess.
        /// </summary>
        public async FSTask RequestWeeklyStudyQuestList(string token, HomepageRecommend recommendLevel)
        {
            int courseId = recommendLevel != null ? recommendLevel.courseId : 0;
            int level = recommendLevel != null ? recommendLevel.level : 0;
            string url = strHost + $"/einstein-logic/v1/weeklyStudy/quests?courseId={courseId}&level={level}&token={Uri.EscapeDataString(token ?? "")}";
            string response = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", true, "application/json", false, -1);
            CommonResultHandler(response, url, false);
            if (errorCode == 0 && requestedData != null && requestedData.ContainsKey("data"))
            {
                QuestList = WeeklyStudyQuestList.FromJson(requestedData["data"]);
            }
        }
    }
}
