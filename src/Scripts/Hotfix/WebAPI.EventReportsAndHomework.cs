/*
 * Sends learning-event reports, homework submissions and searches, comment and video read marks,
 * learning-process and preset-video lookups, and a server-time request to endpoints built on
 * strHost. The two learning-event methods post a raw JSON string through the callback form of
 * PostRequest, wait one frame at a time until the callback sets a local flag, and then return the
 * errcode parsed from the response. The other methods build a JsonData body or a query string,
 * await SendRequest, and pass the response to CommonResultHandler. Most of them also report the
 * elapsed time in milliseconds through RecordDelay, and two of them then log a warning based on
 * the class's errorCode and errorMsg.
 */
using System;
using System.Text;
using Hetu;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using TaskMethodBuilder = VeryFS.Utilities.Async.TaskMethodBuilder;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        /// <summary>
        /// The callback and this method share isCompleted, errorCode and errorMsg, so the method
        /// can return only after the callback has written them.
        /// </summary>
        public async FSTask<WebAPIErrorData> ReportLearningEvent(string url, string learningEventData, int timeout)
        {
            bool isCompleted = false;
            // Starts at -1 so that a transport error, which never parses an errcode, still counts
            // as a failure and reaches the warning branch.
            long errorCode = -1;
            string errorMsg = string.Empty;
            // A null, empty or whitespace-only event string sends no body at all rather than an
            // empty byte array.
            byte[] body = string.IsNullOrWhiteSpace(learningEventData) ? null : Encoding.UTF8.GetBytes(learningEventData);
            HttpRequest.Instance.PostRequest(url, data =>
            {
                isCompleted = true;
                if (data.IsError)
                {
                    errorMsg = data.request.error;
                }
                else
                {
                    // The server may send errcode as a string or as a number: "0" is read with
                    // int.Parse and 0 is read with a cast, and both give 0.
                    JsonData json = JsonMapper.ToObject(data.response);
                    string key = "errcode";
                    if (json[key].IsString)
                        errorCode = int.Parse((string)json[key]);
                    else
                        errorCode = (int)json[key];
                }
                if (errorCode != 0)
                {
                    Debug.LogWarningFormat("lmorgan--- send {2} to {3} has error code {0} with msg {1}", errorCode, errorMsg, learningEventData, url);
                    // Response headers are logged only on failure, serialized to JSON, or replaced
                    // by a placeholder when the request has none.
                    var headers = data.request.GetResponseHeaders();
                    string headerJson = headers != null ? JsonDataExtension.ToJsonString(headers) : null;
                    Debug.LogWarningFormat("lmorgan--- with response header is {0}", headerJson ?? "no response header");
                }
                else
                {
                    Debug.LogFormat("lmorgan--- report learning event finish {0}", learningEventData);
                }
            }, body, "POST", "application/json", true, timeout);

            // The loop ends only when the callback has run, so any timeout comes from the timeout
            // value passed to PostRequest.
            while (!isCompleted)
            {
                await new WaitForEndOfFrame().AsTask();
            }
            return new WebAPIErrorData(errorCode, errorMsg);
        }

        /// <summary>
        /// Follows the same steps as ReportLearningEvent but returns a tuple and also treats
        /// errcode 1200 as success.
        /// </summary>
        public async FSTask<(long, string)> PostLearningEvent(string url, string learningEventData, int timeout)
        {
            bool isCompleted = false;
            long errorCode = -1;
            string errorMsg = string.Empty;
            byte[] body = string.IsNullOrWhiteSpace(learningEventData) ? null : Encoding.UTF8.GetBytes(learningEventData);
            HttpRequest.Instance.PostRequest(url, data =>
            {
                isCompleted = true;
                if (data.IsError)
                {
                    errorMsg = data.request.error;
                }
                else
                {
                    JsonData json = JsonMapper.ToObject(data.response);
                    string key = "errcode";
                    if (json[key].IsString)
                        errorCode = int.Parse((string)json[key]);
                    else
                        errorCode = (int)json[key];
                    // For a response of {"errcode":"1200"}, the value parses to 1200, is set to 0,
                    // and the finish message is logged instead of the warning.
                    if (errorCode == 1200)
                        errorCode = 0;
                }
                if (errorCode != 0)
                {
                    Debug.LogWarningFormat("lmorgan--- send {2} to {3} has error code {0} with msg {1}", errorCode, errorMsg, learningEventData, url);
                    var headers = data.request.GetResponseHeaders();
                    string headerJson = headers != null ? JsonDataExtension.ToJsonString(headers) : null;
                    Debug.LogWarningFormat("lmorgan--- with response header is {0}", headerJson ?? "no response header");
                }
                else
                {
                    Debug.LogFormat("lmorgan--- report learning event finish {0}", learningEventData);
                }
            }, body, "POST", "application/json", true, timeout);

            while (!isCompleted)
            {
                await new WaitForEndOfFrame().AsTask();
            }
            return (errorCode, errorMsg);
        }

        public async FSTask SubmitHomework(long userId, int subjectId, int classId, int templateId, int homeworkId, int unitId,
            string answer, int nodeId, int sceneId, string calculusKey, string customInfo, int ccid, int courseId,
            int courseLevel, int unitSequence, int questionId, int chapterId, string unitContentType, string questionType,
            int unitShowType, int unitContentSubjectIdTag)
        {
            // An empty or null list of paid character ids makes usePaidMaterial 0, while the same
            // string still goes into paidMaterialIdList.
            string paidIds = Scripts.Application.ScratchIDEProxy.GetPaidCharacterIds();
            bool usePaid = !string.IsNullOrEmpty(paidIds);
            // Time.time is in seconds, so the delay sent through RecordDelay is scaled to
            // milliseconds.
            float startTime = Time.time;
            string url = strHost + string.Format("/einstein-logic/v1/quality/submit?subjectId={0}", subjectId);
            JsonData body = new JsonData();
            body["userId"] = userId;
            body["subjectId"] = subjectId;
            body["classId"] = classId;
            // Zero or negative template ids are sent as 0.
            body["templateId"] = templateId > 0 ? templateId : 0;
            body["unitId"] = unitId;
            body["nodeId"] = nodeId;
            body["sceneId"] = sceneId;
            body["calculusKey"] = calculusKey;
            // The answer argument is sent under the "url" key.
            body["url"] = answer;
            body["customInfo"] = customInfo;
            body["courseCategoryId"] = ccid;
            body["courseId"] = courseId;
            body["courseLevel"] = courseLevel;
            body["unitSequence"] = unitSequence;
            body["questionId"] = questionId;
            body["chapterId"] = chapterId;
            body["unitContentType"] = unitContentType;
            body["unitShowType"] = unitShowType;
            body["questionType"] = questionType;
            body["usePaidMaterial"] = usePaid ? 1 : 0;
            body["paidMaterialIdList"] = paidIds;
            body["unitContentSubjectIdTag"] = unitContentSubjectIdTag;

            string response = await HttpRequest.Instance.SendRequest(url, body, "POST", false, "application/json", false, -1);
            // errorCode and errorMsg are read after this call, and the method doesn't set them
            // itself.
            CommonResultHandler(response, url, false);
            // For example, a start of 10.0 s and an end of 10.25 s reports (int)(0.25 * 1000) =
            // 250.
            RecordDelay?.Invoke((int)((Time.time - startTime) * 1000f));
            // A nonzero code is only logged, and the method returns normally either way.
            if (errorCode != 0)
            {
                Debug.LogWarningFormat("lmorgan--- send {2} to {3} has error code {0} with msg {1}", errorCode, errorMsg, body.ToJson(), url);
            }
        }

        public async FSTask RequestHomeworks(long userId, int subjectId, int unitId, int classId, int templateId, int homeworkId, int ccid, int questionId, int pageSize)
        {
            // Always asks for the first page, sorted by finishTime with the newest first.
            string url = strHost + string.Format("/einstein-logic/v1/quality/search?current=1&pageSize={0}&order=finishTime&sortMode=descend&subjectId={1}", pageSize, subjectId);
            // The class filter is added to the query only for positive ids, and so are templateId
            // and questionId in the body below.
            if (classId > 0)
                url += string.Format("&classId={0}", classId);
            JsonData body = new JsonData();
            body["userId"] = userId;
            body["subjectId"] = subjectId;
            if (templateId > 0)
                body["templateId"] = templateId;
            // unitIds must be a JSON array even for a single unit, so it is made an array first
            // and then gets the one id.
            body["unitIds"] = new JsonData();
            body["unitIds"].SetJsonType(JsonType.Array);
            body["unitIds"].Add(unitId);
            body["courseCategoryId"] = ccid;
            if (questionId > 0)
                body["questionId"] = questionId;
            float startTime = Time.time;
            Debug.Log("Requset homeworks, url = " + url + ", postBody=" + body.ToJson());

            string response = await HttpRequest.Instance.SendRequest(url, body, "POST", true, "application/json", false, -1);
            CommonResultHandler(response, url, false);
            RecordDelay?.Invoke((int)((Time.time - startTime) * 1000f));
            if (errorCode != 0)
            {
                Debug.LogWarningFormat("lmorgan--- send {2} to {3} has error code {0} with msg {1}", errorCode, errorMsg, body.ToJson(), url);
            }
        }

        /// <summary>
        /// Sends the four ids as a JSON body, and the result is handled only by
        /// CommonResultHandler, with no warning log.
        /// </summary>
        public async FSTask PostCommentRead(int userId, int subjectId, int unitId, int homeworkId)
        {
            string url = strHost + "/learning-business-gateway/homework/v1/commentRead";
            JsonData body = new JsonData();
            body["userId"] = userId;
            body["subjectId"] = subjectId;
            body["unitId"] = unitId;
            body["homeworkId"] = homeworkId;
            float startTime = Time.time;

            string response = await HttpRequest.Instance.SendRequest(url, body, "POST", false, "application/json", false, -1);
            CommonResultHandler(response, url, false);
            RecordDelay?.Invoke((int)((Time.time - startTime) * 1000f));
        }

        public async FSTask ListLearningProcess(long userId, int subjectId, int classId, int templateId, string[] sourceTypes, int tenantId, int[] unitIds)
        {
            string url = strHost + string.Format("/learning-business-gateway/common/v1/listLearningProcess?classId={0}&subjectId={1}&userId={2}&templateId={3}&tenantId={4}",
                classId, subjectId, userId, templateId, tenantId);
            // Each source type becomes its own repeated parameter: ["a","b"] adds
            // &sourceTypes=a&sourceTypes=b, with the values appended as is.
            foreach (string sourceType in sourceTypes)
            {
                url = url + "&sourceTypes=" + sourceType;
            }
            // Unit ids repeat in the same way, for example [3,7] gives &unitIds=3&unitIds=7.
            foreach (int id in unitIds)
            {
                url += string.Format("&unitIds={0}", id);
            }
            float startTime = Time.time;

            // The cast to JsonData selects the overload of SendRequest, since a bare null would be
            // ambiguous.
            string response = await HttpRequest.Instance.SendRequest(url, (JsonData)null, "GET", false, "application/json", false, -1);
            CommonResultHandler(response, url, false);
            RecordDelay?.Invoke((int)((Time.time - startTime) * 1000f));
        }

        public async FSTask GetPresetVideos(int unitId, int classId, long userId)
        {
            // All three ids go in the path and query of a GET request with no body.
            string url = strHost + string.Format("/einstein-logic/v1/presetVideo/unit/{0}?classId={1}&userId={2}", unitId, classId, userId);
            float startTime = Time.time;

            string response = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", true, "application/json", false, -1);
            CommonResultHandler(response, url, false);
            RecordDelay?.Invoke((int)((Time.time - startTime) * 1000f));
        }

        public async FSTask PostVideoRead(int videoId, long userId)
        {
            string url = strHost + string.Format("/einstein-logic/v1/presetVideo/read?videoId={0}&userId={1}", videoId, userId);

            // Unlike the other methods, this one records no delay and passes an empty string
            // instead of the url to CommonResultHandler.
            string response = await HttpRequest.Instance.SendRequest(url, (string)null, "POST", true, "application/json", false, -1);
            Debug.LogFormat("PostVideoRead response : {0}", response);
            CommonResultHandler(response, "", false);
        }

        public async FSTask GetSystemTime(bool retry)
        {
            string url = strHost + "/client-prepare-service/v1/systemTime";
            float startTime = Time.time;

            // retry is passed twice, negated in the fourth argument and as is in the sixth, with 5
            // in the last argument where the other calls pass -1.
            string response = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", !retry, "application/json", retry, 5);
            CommonResultHandler(response, url, false);
            RecordDelay?.Invoke((int)((Time.time - startTime) * 1000f));
        }
    }
}
