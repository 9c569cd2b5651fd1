/*
 * Builds JSON bodies and query strings for an instant-messaging service and a learning-progress
 * service, sends them through the shared HttpRequest singleton, and hands each response to
 * CommonResultHandler. RepeatIMMessage, SendIMMessage, SendCourseTalk and SendJumpLessonTalk all
 * post to the same msgSend path on IMHost and differ only in the message body they assemble. The
 * progress, preset and unit-info queries go to strHost as GET requests. A nested state class
 * records whether a unit-info post has finished and whether its errCode was 0.
 */
using System;
using FairyGUI;
using LitJson;
using Scripts.Application;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        /// <summary>
        /// 该消息一般原样发回给老师过滤掉
        /// </summary>
        public async FSTask RepeatIMMessage(string sender, string[] targets, long replyMessageId)
        {
            // The body is a CMD of type "recall" with status 1, and the referenced message id is
            // carried as msgId.
            var url = $"{IMHost}/im-business/v1/msgSend";
            var jsonData = new JsonData();
            jsonData["sender"] = sender;
            var receivers = new JsonData();
            receivers.SetJsonType(JsonType.Array);
            // targets must not be null. SetJsonType above keeps receivers an array even when
            // targets is empty, so it serializes as an empty list.
            foreach (var target in targets)
            {
                receivers.Add(target);
            }

            jsonData["receivers"] = receivers;
            jsonData["business"] = "online_class";
            jsonData["appId"] = "im-business";
            var msgBody = new JsonData();
            msgBody["contentType"] = "CMD";
            msgBody["cmdMsg"] = new JsonData();
            msgBody["cmdMsg"]["type"] = "recall";
            msgBody["cmdMsg"]["status"] = 1;
            // The id is sent as a string here, e.g. 123 becomes "123", whereas the other senders
            // write replyMessageId as a JSON number.
            msgBody["cmdMsg"]["msgId"] = replyMessageId.ToString();
            jsonData["msgBody"] = msgBody;
            var data = await HttpRequest.Instance.SendRequest(url, jsonData, RequestType.POST, true, HttpRequest.DefaultContentType, false);
            CommonResultHandler(data, url);
        }

        /// <summary>
        /// 这个为通用方法，所有前端消息发送都应该是用这个【除了 想转发老师消息处理 用RepeatIMMessage】
        /// </summary>
        public async FSTask SendIMMessage(string sender, string[] targets, string cmdType,
            long replyMessageId,
            string ossUrl = "",
            string jsonUrl = "",
            int hasErrorCode = 0)
        {
            var url = $"{IMHost}/im-business/v1/msgSend";
            var jsonData = new JsonData();
            jsonData["sender"] = sender;
            var receivers = new JsonData();
            receivers.SetJsonType(JsonType.Array);
            foreach (var target in targets)
            {
                receivers.Add(target);
            }

            jsonData["receivers"] = receivers;
            jsonData["business"] = "online_class";
            jsonData["appId"] = "im-business";
            var msgBody = new JsonData();
            msgBody["contentType"] = "CMD";
            msgBody["cmdMsg"] = new JsonData();
            msgBody["cmdMsg"]["type"] = cmdType;
            // A null or empty ossUrl leaves the url key out entirely instead of sending an empty
            // string.
            if (!string.IsNullOrEmpty(ossUrl))
            {
                msgBody["cmdMsg"]["url"] = ossUrl;
            }

            // Unlike the recall in RepeatIMMessage, the id goes under replyMessageId as a numeric
            // value.
            msgBody["cmdMsg"]["replyMessageId"] = replyMessageId;

            if (!string.IsNullOrEmpty(jsonUrl))
            {
                msgBody["cmdMsg"]["jsonUrl"] = jsonUrl;
            }

            // errorCode is always present in the command. Positive values pass through, while zero
            // and negatives collapse to 0, e.g. -5 is sent as 0.
            if (hasErrorCode > 0)
            {
                msgBody["cmdMsg"]["errorCode"] = hasErrorCode;
            }
            else
            {
                msgBody["cmdMsg"]["errorCode"] = 0;
            }

            jsonData["msgBody"] = msgBody;
            var data = await HttpRequest.Instance.SendRequest(url, jsonData, RequestType.POST, true, HttpRequest.DefaultContentType, false);
            CommonResultHandler(data, url);
        }

        /// <summary>
        /// 发送课程 IM 消息
        /// </summary>
        public async FSTask SendCourseTalk(string sender, string[] targets, LitJson.JsonData msgBody)
        {
            var url = $"{IMHost}/im-business/v1/msgSend";

            // The caller's msgBody is attached as given. The envelope adds senderState as the
            // string "0" and, unlike the other senders, no appId.
            var jsonData = new JsonData();
            jsonData["sender"] = sender;
            jsonData["msgBody"] = msgBody;
            jsonData["senderState"] = "0";
            var receivers = new JsonData();
            receivers.SetJsonType(JsonType.Array);
            foreach (var target in targets)
            {
                receivers.Add(target);
            }

            jsonData["business"] = "online_class";
            jsonData["receivers"] = receivers;
            var data = await HttpRequest.Instance.SendRequest(url, jsonData, RequestType.POST, true, HttpRequest.DefaultContentType, false);
            CommonResultHandler(data, url);
        }

        public async FSTask GetTeacherIdentity(long userId, int teacherId, int subjectId, string imStatus)
        {
            // The student's id is prefixed with "ms:" to form userImId, and fromStudent is fixed
            // to true.
            var u = $"/im-business/v1/ai/teacher/identity?userImId=ms:{userId}&teacherId={teacherId}&subjectId={subjectId}&fromStudent=true&imStatus={imStatus}";
            var url = this.IMHost + u;

            // A GET request carries no body, so a null string is passed.
            var data = await HttpRequest.Instance.SendRequest(url, (string) null, RequestType.GET, true, HttpRequest.DefaultContentType, false);
            this.CommonResultHandler(data, url);
        }

        public async FSTask SendJumpLessonTalk(string sender, string[] targets,
            string classInfo, LearningInfo learningInfo, long replyMessageId, int errorCode)
        {
            var url = $"{IMHost}/im-business/v1/msgSend";
            var jsonData = new JsonData();
            jsonData["sender"] = sender;
            var receivers = new JsonData();
            receivers.SetJsonType(JsonType.Array);
            foreach (var target in targets)
            {
                receivers.Add(target);
            }

            jsonData["receivers"] = receivers;
            jsonData["business"] = "online_class";
            jsonData["appId"] = "im-business";
            var msgBody = new JsonData();
            msgBody["contentType"] = "CMD";
            msgBody["extra"] = new JsonData();
            msgBody["extra"]["classInfo"] = classInfo;
            // learningInfo must be non-null because ToJsonData is called on it. Both classInfo and
            // learningInfo live under extra, beside the cmdMsg with its fixed type.
            msgBody["extra"]["learningInfo"] = learningInfo.ToJsonData();
            msgBody["cmdMsg"] = new JsonData();
            msgBody["cmdMsg"]["type"] = "direct_skip_challenge";
            msgBody["cmdMsg"]["replyMessageId"] = replyMessageId;
            msgBody["cmdMsg"]["errorCode"] = errorCode;
            jsonData["msgBody"] = msgBody;
            var data = await HttpRequest.Instance.SendRequest(url, jsonData, RequestType.POST, true, HttpRequest.DefaultContentType, false);
            CommonResultHandler(data, url);
        }

        public async FSTask GetListProgress(long userId,
            int subjectId, int classId, int templateId,
            string[] sourceTypes, int[] unitIds, int[] chapterIds, bool reqOnErr = true, int tenantId = -1, bool extendLesson = false)
        {
            // extendLesson is formatted by bool.ToString, so the query carries "True" or "False".
            var url = $"{this.strHost}/einstein-logic/v1/listProgress?classId={classId}&subjectId={subjectId}&userId={userId}&templateId={templateId}&extendLesson={extendLesson}";
            // The default -1 leaves tenantId out of the query, while 0 or any positive id is
            // included.
            if (tenantId >= 0)
            {
                url += $"&tenantId={tenantId}";
            }

            // Each array element repeats its key, e.g. unitIds {3, 7} appends
            // &unitIds=3&unitIds=7. Empty arrays add nothing, and null arrays throw in the
            // foreach.
            foreach (var st in sourceTypes)
            {
                url += "&sourceTypes=" + st;
            }

            foreach (var st in unitIds)
            {
                url += $"&unitIds={st}";
            }

            foreach (var st in chapterIds)
            {
                url += $"&chapterIds={st}";
            }

            var data = await HttpRequest.Instance.SendRequest(url, reqOnErr: reqOnErr);
            CommonResultHandler(data, url);
        }

        public async FSTask GetPresentCourseData(int classId, int unitId, long userId)
        {
            var _url = $"{strHost}/einstein-logic/v1/presetInfo?unitId={unitId}&classId={classId}&userId={userId}";

            // Only when the app was launched with a PrepareCourseArgument is the URL rebuilt with
            // that argument's teacherId appended. Otherwise the base URL is used.
            var argument = VeryFS.Framework.App.AppModule.LaunchArgument;
            if (argument is PrepareCourseArgument prepareArgument)
            {
                _url = $"{strHost}/einstein-logic/v1/presetInfo?unitId={unitId}&classId={classId}&userId={userId}&teacherId={prepareArgument.data.teacherId}";
            }
            var data = await HttpRequest.Instance.SendRequest(_url);
            CommonResultHandler(data, _url);
        }

        public async FSTask GetUnitLearningInfo(long userId, int subjectId, int classId, int templateId, int unitId,
            string versionKey, string module = "")
        {
            // The cache key joins the ids in fixed order, then module, then versionKey, skipping
            // empty ones. For example, ids 1,2,3,4,5 with module "m" and version "v" give
            // unit_learning_info_1_2_3_4_5_m_v.
            var key =
                $"unit_learning_info_{userId}_{subjectId}_{classId}_{templateId}_{unitId}";
            if (!string.IsNullOrEmpty(module))
            {
                key += "_" + module;
            }

            if (!string.IsNullOrEmpty(versionKey))
            {
                key += "_" + versionKey;
            }

            // With an empty parentKey, the query ends in "parentKey=".
            var parentKey = "";
            var url = $"{strHost}/learning-business-gateway/common/v1/getByKey?key={key}&parentKey={parentKey}";
            var data = await HttpRequest.Instance.SendRequest(url, (string) null, RequestType.GET, false, HttpRequest.DefaultContentType, true);
            // The handler receives an empty string instead of the request URL.
            CommonResultHandler(data, "");
        }

        /// <summary>
        /// Holds two flags for one unit-info post. isCompleted marks that a response arrived, and
        /// isSuccess is true only when the server's errCode parsed to 0.
        /// </summary>
        private class PostUnitLearningInfoState
        {
            public bool isCompleted;
            public bool isSuccess;

            internal void OnHttpResponse(HttpRequest.RequestData data)
            {
                // This is set before any parsing, so completion is signalled even for transport
                // errors or exceptions thrown below.
                isCompleted = true;

                try
                {
                    if (data.IsError)
                    {
                        HotLog.Warn("PostUnitLearningInfo error: " + data.request.error);
                    }
                    else
                    {
                        var jsonData = JsonMapper.ToObject(data.response);
                        const string errCodeKey = "errCode";
                        int errorCode = -1;
                        // errCode may arrive as a string or a number. For example, "0" is parsed
                        // to 0 and a numeric 0 is cast directly. Any failure here, including a
                        // malformed string, falls to the catch and leaves isSuccess false.
                        if (jsonData[errCodeKey].IsString)
                        {
                            errorCode = int.Parse((string) jsonData[errCodeKey]);
                        }
                        else
                        {
                            errorCode = (int) jsonData[errCodeKey];
                        }

                        if (errorCode == 0)
                        {
                            isSuccess = true;
                            Debug.Log("PostUnitLearningInfo success");
                        }
                        else
                        {
                            // Placeholders are filled by position: the code, the response text,
                            // the uploaded body decoded as UTF-8, then the request URL.
                            Debug.LogWarningFormat("PostUnitLearningInfo {2} to {3} with errcode: {0} with response: {1}",
                                errorCode, data.response, System.Text.Encoding.UTF8.GetString(data.request.uploadHandler.data), data.request.url);
                        }
                    }
                }
                catch (Exception e)
                {
                    // The exception is logged and not rethrown. isCompleted is already true, and
                    // isSuccess stays false.
                    HotLog.Error("PostUnitLearningInfo exception: " + e);
                }
            }
        }

    }
}
