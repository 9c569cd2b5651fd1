/*
 * Wraps the IM business service's AI assistant and messaging endpoints, plus one project-prompt
 * endpoint on a second host, as async methods of the partial WebAPI class. Each method builds a
 * URL from IMHost or strHost and, for POST-style calls, a LitJson body. It sends the request
 * through the HttpRequest singleton and passes the raw response text to CommonResultHandler with
 * false as the last argument. No method returns the response to its caller; each completes once
 * the handler has run.
 */
using System;
using Cysharp.Threading.Tasks;
using LitJson;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        #region 助手

        /// <summary>
        /// Sends the teacher id, user id and the list of message ids in one body. The foreach needs
        /// a non-null messageIds array.
        /// </summary>
        internal async FSTask TerminateStreamForRetry(long userId, int teacherId, string[] messageIds)
        {
            var url = IMHost + "/im-business/v1/ai/user/terminateStream";
            var json = new JsonData();
            json["teacherId"] = teacherId;
            json["userId"] = userId;
            json["messageIds"] = new JsonData();
            // Forcing the array type makes an empty messageIds still serialize as an empty JSON
            // array instead of an untyped value.
            json["messageIds"].SetJsonType(JsonType.Array);
            foreach (var messageId in messageIds)
            {
                json["messageIds"].Add(messageId);
            }

            // Uses a 60-second timeout instead of the default, as the Tts call does.
            var responseText = await HttpRequest.Instance.SendRequest(url, json, timeout: 60);
            CommonResultHandler(responseText, url, false);
        }

        internal async FSTask GetCurrentServerTime()
        {
            var url = IMHost + "/im-business/v1/ai/chat/getCurrentTime";
            // A GET with a null body; the response is only handed to the common handler.
            var responseText = await HttpRequest.Instance.SendRequest(url, null, "GET");
            CommonResultHandler(responseText, url, false);
        }

        internal async FSTask SetAiChatScore(int teacherId, string messageId, int score)
        {
            // All three values travel in the query string. For example, teacherId 7, messageId
            // "m1" and score 5 give ...score?teacherId=7&chatId=m1&score=5.
            var url = IMHost + $"/im-business/v1/ai/student/score?teacherId={teacherId}&chatId={messageId}&score={score}";
            var responseText = await HttpRequest.Instance.SendRequest(url, null, "GET");
            CommonResultHandler(responseText, url, false);
        }
        #endregion
        internal async FSTask RetryRequestAiChat(long userId, int teacherId, string messageId)
        {
            var url = IMHost + $"/im-business/v1/ai/user/retry";
            var json = new JsonData();
            // The IM user id is the numeric id with an "ms:" prefix, so userId 42 becomes "ms:42".
            // GetAiChatSessionInfo builds the same form in its query.
            json["userImId"] = $"ms:{userId}";
            json["teacherId"] = teacherId;
            json["msgId"] = messageId;
            var responseText = await HttpRequest.Instance.SendRequest(url, json);
            CommonResultHandler(responseText, url, false);
        }

        internal async FSTask GetAiChatSessionInfo(long userId, long teacherId)
        {
            var url = IMHost + $"/im-business/v1/ai/chat/getSessionInfo?userImId=ms:{userId}&teacherId={teacherId}";
            // A 3-second timeout, the shortest in this file.
            var responseText = await HttpRequest.Instance.SendRequest(url, null, "GET", timeout: 3);
            CommonResultHandler(responseText, url, false);
        }

        internal async FSTask RecordSensitiveMessage(LitJson.JsonData learningInfo, string sender,
            string[] targets,
            string content, string sessionId)
        {
            var url = IMHost + $"/im-business/v1/sensitive/msgSend";
            // The business, appId and bizCode values below are fixed constants. Only sender,
            // receivers, sessionId, content and learningInfo come from the caller.
            var json = new JsonData();
            json["sender"] = sender;
            var jsonTargets = new JsonData();
            jsonTargets.SetJsonType(JsonType.Array);
            // The foreach needs a non-null targets array; an empty one sends an empty receivers
            // array.
            foreach (var target in targets)
            {
                jsonTargets.Add(target);
            }

            json["receivers"] = jsonTargets;
            json["business"] = "online_class";
            json["appId"] = "im-business";
            json["bizCode"] = "OnlineClass-IM-U3D";
            json["sessionId"] = sessionId;
            json["userNote"] = true;
            //消息体
            var msgBody = new JsonData();
            msgBody["contentType"] = "TXT";
            msgBody["txtMsg"] = new JsonData();
            msgBody["txtMsg"]["txt"] = content;
            json["msgBody"] = msgBody;
            //额外数据
            var extra = new JsonData();
            // learningInfo is nested under msgBody.extra, not at the top level of the request.
            extra["learningInfo"] = learningInfo;
            msgBody["extra"] = extra;
            var responseText = await HttpRequest.Instance.SendRequest(url, json);
            CommonResultHandler(responseText, url, false);
        }

        internal async FSTask Tts(string msgId, string text)
        {
            var url = IMHost + $"/im-business/v1/ai/chat/student/tts";
            var json = new JsonData();
            json["msgId"] = msgId;
            json["text"] = text;
            // Text-to-speech is keyed by message id and uses the longer 60-second timeout.
            var responseText = await HttpRequest.Instance.SendRequest(url, json, timeout: 60);
            CommonResultHandler(responseText, url, false);
        }

        private async FSTask ReplyMsg(long replyMessageId, string sender, string[] targets)
        {
            var url = IMHost + $"/im-business/v1/msgReply";
            var json = new JsonData();
            json["sender"] = sender;
            var jsonTargets = new JsonData();
            // Unlike SendMsgReadStatus and SendGetBusiOnlineStatus, this method has no null check,
            // so targets must not be null.
            jsonTargets.SetJsonType(JsonType.Array);
            foreach (var target in targets)
            {
                jsonTargets.Add(target);
            }

            json["targets"] = jsonTargets;
            json["replyMsgId"] = replyMessageId;
            var responseText = await HttpRequest.Instance.SendRequest(url, json);
            CommonResultHandler(responseText, url, false);
        }

        internal async FSTask GetUserUnreadCount(string user)
        {
            var url = IMHost + $"/im-business/v1/unreadMsgCounts?user={user}";
            var responseText = await HttpRequest.Instance.SendRequest(url, null, "GET");
            CommonResultHandler(responseText, url, false);
        }

        private async FSTask SendMsgReadStatus(string[] msgIds, string user, string targetUser,
            MsgReadStatus readStatus)
        {
            var url = IMHost + $"/im-business/v1/msgReadStatus";
            var json = new JsonData();
            json["user"] = user;
            var msgIdJson = new JsonData();
            msgIdJson.SetJsonType(JsonType.Array);
            // A null msgIds still sends an empty msgIds array rather than omitting the field.
            if (msgIds != null)
            {
                foreach (var msgId in msgIds)
                {
                    Debug.LogFormat("SendMsgReadStatus msgId : {0}", msgId);
                    msgIdJson.Add(msgId);
                }
            }

            json["msgIds"] = msgIdJson;
            json["targetUser"] = targetUser;
            // The enum goes over the wire as its integer value.
            json["readStatus"] = (int) readStatus;
            var responseText = await HttpRequest.Instance.SendRequest(url, json);
            CommonResultHandler(responseText, url, false);
        }

        private async FSTask SendGetBusiOnlineStatus(string user, string[] targetUsers, LitJson.JsonData myStatusInfos)
        {
            var url = IMHost + $"/im-business/v1/getBusiOnlineStatus";
            var json = new JsonData();
            json["business"] = "online_class";
            json["user"] = user;//string  获取在线人这个的id，传自己的id 
            var jsonTargetUsers = new JsonData();
            jsonTargetUsers.SetJsonType(JsonType.Array);
            // A null targetUsers likewise yields an empty users array.
            if (targetUsers != null)
            {
                foreach (var targetUser in targetUsers)
                {
                    jsonTargetUsers.Add(targetUser);
                }
            }
            json["users"] = jsonTargetUsers;//array  查询这些人是否在线，传自己的这节课所有
            // myStatusInfos is inserted as given, so the caller decides its shape.
            json["myStatusInfos"] = myStatusInfos;//自己上课的状态信息 传自己的这节课的状态信息
            var responseText = await HttpRequest.Instance.SendRequest(url, json);
            CommonResultHandler(responseText, url, false);
        }
        public async FSTask GetProjectPrompt(long userId, int classId, int projectId, int unitId)
        {
            // This call goes to strHost, not IMHost, and reaches a different service path.
            var url = strHost +
                      $"/einstein-logic/v1/projectPrompt/project/{projectId}?userId={userId}&classId={classId}&unitId={unitId}";
            var argument = AppModule.LaunchArgument;
            // teacherId is appended only when the app was launched with a PrepareCourseArgument.
            // For example, teacherId 9 adds &teacherId=9; any other launch argument leaves the URL
            // unchanged.
            if (argument is PrepareCourseArgument pdPrepareCourseArgument)
            {
                url += $"&teacherId={pdPrepareCourseArgument.data.teacherId}";
            }

            var responseText = await HttpRequest.Instance.SendRequest(url, null, "GET");
            CommonResultHandler(responseText, url, false);
        }
    }
}
