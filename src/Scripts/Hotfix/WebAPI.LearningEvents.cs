/*
 * Builds JSON request bodies for courseware, homework, learning-event, server-time, QR-code login
 * and extension-course endpoints. Each body is sent through the shared HttpRequest.Instance to a
 * URL prefixed by strHost. Most course and homework methods await the reply and pass its raw text
 * and URL to CommonResultHandler instead of returning it, while the later methods return parsed
 * values or the raw string to the caller. Learning events go out through PostRequest with a
 * completion callback: some callbacks report elapsed time through RecordDelay, and the retrying
 * ones wait two seconds, resend, and raise the request's tag. Server time from the time and
 * QR-login replies is passed to TimeSyncManager.SyncServerTime.
 */
using Scripts.Application;
using VeryFS.Framework.App;
using LitJson;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Utilities.Async;

using Newtonsoft.Json;
using Scripts.Hotfix.Api;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        #region Student passport

        /// <summary>
        /// 获取课程列表
        /// </summary>
        /// <param name="filterContentTypes">逗号","分隔的字符串，枚举见T_Enum 40036</param>
        /// <param name="filterUnitShowTypes">逗号","分隔的字符串，枚举见T_Enum 350044</param>
        public async FSTask RequestCourseLevelList(long userId, int subjectId, int templateId,
            JsonData filterContentTypes, JsonData filterUnitShowTypes)
        {
            // The body always carries schoolId 0. The two JsonData filters are embedded as nested
            // JSON values, not converted to strings first as the unit-list and progress calls do.
            JsonData body = new JsonData();
            body["userId"] = userId;
            body["schoolId"] = 0;
            body["subjectId"] = subjectId;
            body["templateId"] = templateId;
            // Filters are added only when given and non-empty, so no filter sends no filter key at all.
            if (filterContentTypes != null && filterContentTypes.Count > 0)
            {
                body["filterContentTypes"] = filterContentTypes;
            }
            if (filterUnitShowTypes != null && filterUnitShowTypes.Count > 0)
            {
                body["filterUnitShowTypes"] = filterUnitShowTypes;
            }
            string json = JsonMapper.ToJson(body);
            Debug.Log(json);
            // UTF-8 needs at most three bytes per UTF-16 char, and a surrogate pair of two chars
            // needs four, so Length * 4 always fits. GetBytes returns the real count and the
            // buffer is trimmed to it: a 40-char ASCII body gets a 160-byte buffer cut back to 40
            // bytes.
            byte[] upload = new byte[json.Length * 4];
            int nLenght = Encoding.UTF8.GetBytes(json, 0, json.Length, upload, 0);
            Array.Resize(ref upload, nLenght);
            string url = strHost + "/courseware/course/list-level";
            CommonResultHandler((await HttpRequest.Instance.AsyncRequest(url, upload: upload, contentType: "application/json")).response, url);
        }

        /// <summary>
        /// 获取课程列表
        /// </summary>
        public async FSTask RequestCourseUnitListV5(long userId, int levelId)
        {
            // Only userId and levelId are sent. The reply is not returned here but goes to
            // CommonResultHandler with the v5 unit-list URL.
            JsonData body = new JsonData();
            body["userId"] = userId;
            body["levelId"] = levelId;
            string json = JsonMapper.ToJson(body);
            Debug.Log(json);
            byte[] upload = new byte[json.Length * 4];
            int nLenght = Encoding.UTF8.GetBytes(json, 0, json.Length, upload, 0);
            Array.Resize(ref upload, nLenght);
            string url = strHost + "/courseware/v5/course/list-unit";
            CommonResultHandler((await HttpRequest.Instance.AsyncRequest(url, upload: upload, contentType: "application/json")).response, url);
        }

        /// <summary>
        /// pages and unitContentTypes are first turned into JSON text, so the body holds them as
        /// string values: pages {"a","b"} is sent as the string ["a","b"], not as a nested array.
        /// unitContentTypes is left out when null, while pages is always written.
        /// </summary>
        public async FSTask RequestCourseUnitList(long userId, int subjectId, int templateId, int levelId, string[] pages,
            string[] unitContentTypes)
        {
            JsonData body = new JsonData();
            body["userId"] = userId;
            body["schoolId"] = 0;
            body["subjectId"] = subjectId;
            body["templateId"] = templateId;
            body["levelId"] = levelId;
            body["pages"] = JsonMapper.ToJson(pages);
            if (unitContentTypes != null)
                body["unitContentTypes"] = JsonMapper.ToJson(unitContentTypes);
            // Encoding.UTF8.GetBytes sizes its own array here, so no trimming step follows, unlike
            // the methods that fill an oversized buffer.
            byte[] upload = Encoding.UTF8.GetBytes(JsonMapper.ToJson(body));
            string url = strHost + "/courseware/course/list-related-unit";
            CommonResultHandler((await HttpRequest.Instance.AsyncRequest(url, upload: upload, contentType: "application/json")).response, url);
        }

        /// <summary> 获取课程列表 </summary>
        public async FSTask RequestUnitData(long userId, int subjectId, int ccId, int templateId, int unitId)
        {
            // Sends the five ids as top-level numbers to the unit show endpoint, with no schoolId
            // key.
            JsonData jsonData = new JsonData();

            jsonData["userId"] = userId;
            jsonData["subjectId"] = subjectId;
            jsonData["ccId"] = ccId;
            jsonData["templateId"] = templateId;
            jsonData["unitId"] = unitId;

            byte[] upload = Encoding.UTF8.GetBytes(JsonMapper.ToJson(jsonData));
            string url = strHost + "/courseware/course/unit/show";
            CommonResultHandler((await HttpRequest.Instance.AsyncRequest(url, upload: upload, contentType: "application/json")).response, url);
        }

        /// <summary> 获取课程列表 </summary>
        public async FSTask RequestRoomUnitData(int subjectId, int templateId, int levelId, int unitId)
        {
            // Identifies the unit by subject, template, level and unit with no user id, and posts
            // to the showSchool variant of the unit show endpoint.
            JsonData jsonData = new JsonData();

            jsonData["subjectId"] = subjectId;
            jsonData["templateId"] = templateId;
            jsonData["levelId"] = levelId;
            jsonData["unitId"] = unitId;

            byte[] upload = Encoding.UTF8.GetBytes(JsonMapper.ToJson(jsonData));
            string url = strHost + "/courseware/course/unit/showSchool";
            CommonResultHandler((await HttpRequest.Instance.AsyncRequest(url, upload: upload, contentType: "application/json")).response, url);
        }
        /// <summary>
        /// Posts the user, subject, category and unit ids to show-unit. The body key is the literal
        /// string catgoryId, independent of the parameter name.
        /// </summary>
        public async FSTask RequestRoomUnitDetailData(long userId, int subjectId, int catgoryId, int unitId)
        {
            JsonData jsonData = new JsonData();

            jsonData["userId"] = userId;
            jsonData["subjectId"] = subjectId;
            jsonData["catgoryId"] = catgoryId;
            jsonData["unitId"] = unitId;

            byte[] upload = Encoding.UTF8.GetBytes(JsonMapper.ToJson(jsonData));
            string url = strHost + "/courseware/course/show-unit";
            CommonResultHandler((await HttpRequest.Instance.AsyncRequest(url, upload: upload, contentType: "application/json")).response, url);

        }
        #endregion
        #region learning event

        /// <summary>
        /// Completion handler: on success the raw response is written with LogError, and on failure
        /// the error is logged. While tag is below 2, a new request to the same URL follows after
        /// two seconds with a null body and method GET, its tag one higher. A request starting at
        /// tag 0 is therefore resent at most twice, as tags 1 and 2.
        /// </summary>
        private async void OnPostTestFinish(HttpRequest.RequestData data)
        {
            if (data.IsError)
            {
                HotLog.Error(data.request.error);
                if (data.tag < 2)
                {
                    // url and tag are read into locals before the await, so the resend uses the
                    // failed request's values after the delay.
                    string url = data.url;
                    int tag = data.tag;
                    await FSTask.Delay(2000);
                    HttpRequest.RequestData newData = HttpRequest.Instance.PostRequest(url, OnPostTestFinish, (JsonData)null, "GET");
                    newData.tag = tag + 1;
                }
            }
            else
            {
                UnityEngine.Debug.LogError(data.response);
            }
        }




        /// <summary>
        /// Handles the reply of a learning-event post. The errcode field may arrive as a JSON
        /// string or a number, and both are read into code. Code 0 counts as success; any other
        /// value is logged with the sent body and URL. A resend happens only after a transport
        /// error, so a nonzero errcode or a reply that fails to parse is logged and not resent.
        /// </summary>
        private async void OnMortonSendLearningEventFinish(HttpRequest.RequestData data)
        {
            bool success = false;
            bool needResend = false;

            if (data.IsError)
            {
                HotLog.Warn("Morton send learning event error: " + data.request.error);
                needResend = true;
            }
            else
            {
                try
                {
                    JsonData resData = JsonMapper.ToObject(data.response);
                    string key = "errcode";
                    int code = -1;
                    // IsString picks the branch: "0" goes through int.Parse and 0 through the int
                    // cast, both giving code 0. A missing key or a non-numeric string throws and
                    // ends in the catch.
                    if (resData[key].IsString)
                    {
                        code = int.Parse((string)resData[key]);
                    }
                    else
                    {
                        code = (int)resData[key];
                    }

                    if (code == 0)
                    {
                        success = true;
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarningFormat("Morton send learning event {2} to {3} with errcode: {0} with response: {1}", code, data.response, Encoding.UTF8.GetString(data.request.uploadHandler.data), data.request.url);
                    }

                }
                catch (Exception e)
                {
                    HotLog.Error("Morton send learning event exception: " + e);
                }
            }

            if (!success && needResend)
            {
                // The retry copies url, upload and method so the same body is re-posted with the
                // same method, and tag grows by one on each resend. This handler is registered
                // again as the callback, so a later transport failure repeats the cycle.
                string url = data.url;
                int tag = data.tag;
                byte[] upload = data.upload;
                string method = data.method;
                await FSTask.Delay(2000);
                HttpRequest.RequestData newData = HttpRequest.Instance.PostRequest(url, OnMortonSendLearningEventFinish, upload, method);
                newData.tag = tag + 1;
            }
        }

        /// <summary>
        /// Posts the heartbeat body to the heartbeat URL with a fixed appName query and returns
        /// result.nextTime from the reply, read as an int and then converted to uint: a reply of 30
        /// gives 30u. A reply without result or nextTime throws to the caller.
        /// </summary>
        public async FSTask<uint> MortonSendHeartBeatEventAsync(JsonData data)
        {
            string url = strHost + ApiUrls.HeartBeatReport + "?appName=brilliant-test";
            HttpRequest.RequestData requestData = await HttpRequest.Instance.AsyncRequest(url, upload: data.Encodeing(), method: "POST", contentType: "application/json");
            JsonData paresRet = JsonMapper.ToObject(requestData.response);
            uint nextTime = (uint)((int)(paresRet["result"]["nextTime"]));
            return nextTime;
        }

        /// <summary>
        /// Fire-and-forget post to the common report URL. The callback runs on success and error
        /// alike and only reports elapsed time: Time.time is read at the start and again in the
        /// callback, so 12.50 s and 12.83 s give 330 ms passed to RecordDelay, if a handler is
        /// attached. Time.time is scaled game time, so a changed time scale changes the reported
        /// delay.
        /// </summary>
        public void MortonSendLearningEvent(JsonData data)
        {
            string url = strHost + "/learning-event/v1/report/common";
            float startTime = Time.time;
            HttpRequest.Instance.PostRequest(url, (HttpRequest.RequestData res) =>
            {
                RecordDelay?.Invoke((long)((Time.time - startTime) * 1000));
            }, data);
        }

        /// <summary>
        /// Same timing pattern as the common report, aimed at the task log report URL; the reply
        /// content itself is not inspected.
        /// </summary>
        public void MortonSendQuestLearningEvent(JsonData data)
        {
            string url = strHost + "/learning-event/gwpub/task/log/report";
            float startTime = Time.time;
            HttpRequest.Instance.PostRequest(url, (HttpRequest.RequestData res) =>
            {
                RecordDelay?.Invoke((long)((Time.time - startTime) * 1000));
            }, data);
        }

        /// <summary>
        /// 发送作业学习事件 通用
        /// </summary>
        public void MortonSendIdeActionLearningEvent(JsonData data)
        {
            // Posts a batch body to the v4 commonBatch URL, with the same elapsed-time reporting
            // through RecordDelay whatever the outcome.
            string url = strHost + "/learning-event/gwpub/v4/report/commonBatch";
            float startTime = Time.time;
            HttpRequest.Instance.PostRequest(url, (HttpRequest.RequestData res) =>
            {
                RecordDelay?.Invoke((long)((Time.time - startTime) * 1000));
            }, data);
        }

        /// <summary>
        /// 发送作业学习事件 强化训练
        /// </summary>
        public void MortonSendQuestIdeActionLearningEvent(JsonData data)
        {
            // Batch form of the task log report; only the delay is reported back, and the reply is
            // not checked.
            string url = strHost + "/learning-event/gwpub/task/log/reportBatch";
            float startTime = Time.time;
            HttpRequest.Instance.PostRequest(url, (HttpRequest.RequestData res) =>
            {
                RecordDelay?.Invoke((long)((Time.time - startTime) * 1000));
            }, data);
        }


        /// <summary>
        /// Same errcode reading and resend rules as the Morton handler, with Scratch in its log
        /// text. A resend registers this handler as the callback again.
        /// </summary>
        private async void OnScratchSendLearningEventFinish(HttpRequest.RequestData data)
        {
            bool success = false;
            bool needResend = false;

            if (data.IsError)
            {
                HotLog.Warn("Scratch send learning event error: " + data.request.error);
                needResend = true;
            }
            else
            {
                try
                {
                    JsonData resData = JsonMapper.ToObject(data.response);
                    string key = "errcode";
                    int code = -1;
                    if (resData[key].IsString)
                    {
                        code = int.Parse((string)resData[key]);
                    }
                    else
                    {
                        code = (int)resData[key];
                    }

                    if (code == 0)
                    {
                        success = true;
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarningFormat("Scratch send learning event {2} to {3} with errcode: {0} with response: {1}", code, data.response, Encoding.UTF8.GetString(data.request.uploadHandler.data), data.request.url);
                    }

                }
                catch (Exception e)
                {
                    HotLog.Error("Scratch send learning event exception: " + e);
                }
            }

            if (!success && needResend)
            {
                string url = data.url;
                int tag = data.tag;
                byte[] upload = data.upload;
                string method = data.method;
                await FSTask.Delay(2000);
                HttpRequest.RequestData newData = HttpRequest.Instance.PostRequest(url, OnScratchSendLearningEventFinish, upload, method);
                newData.tag = tag + 1;
            }
        }

        /// <summary>
        /// Posts to the learning report URL with OnMortonSendLearningEventFinish as the completion
        /// handler, so its logging and resends on transport errors come from that handler.
        /// </summary>
        public void ScratchSendLearningEvent(JsonData data)
        {
            string url = strHost + "/learning-event/v1/report/learning";
            HttpRequest.Instance.PostRequest(url, OnMortonSendLearningEventFinish, data);
        }

        /// <summary>
        /// Posts once with no resend and reports the outcome through callback. success starts false
        /// and becomes true only when errcode reads as 0; transport errors, nonzero codes and parse
        /// exceptions all leave it false. The finally block makes the callback run once per reply,
        /// even after an exception, and a null callback is skipped.
        /// </summary>
        public void MortonSendLearningEventOnce(JsonData data, Action<bool> callback)
        {
            string url = strHost + "/learning-event/v1/report/common";
            HttpRequest.Instance.PostRequest(url, (HttpRequest.RequestData res) =>
            {
                bool success = false;
                try
                {
                    if (res.IsError)
                    {
                        HotLog.Warn("Morton send learning event error: " + res.request.error);
                    }
                    else
                    {
                        JsonData resData = JsonMapper.ToObject(res.response);
                        string key = "errcode";
                        int code = -1;
                        if (resData[key].IsString)
                        {
                            code = int.Parse((string)resData[key]);
                        }
                        else
                        {
                            code = (int)resData[key];
                        }

                        if (code == 0)
                        {
                            success = true;
                        }
                        else
                        {
                            UnityEngine.Debug.LogWarningFormat("Morton send learning event {2} to {3} with errcode: {0} with response: {1}", code, res.response, Encoding.UTF8.GetString(res.request.uploadHandler.data), res.request.url);
                        }

                    }
                }
                catch (Exception e)
                {
                    HotLog.Error("Morton send learning event exception: " + e);
                }
                finally
                {
                    callback?.Invoke(success);
                }
            }, data);
        }

        /// <summary>
        /// Both list senders post the prepared JSON string to their ApiUrls endpoint with the
        /// caller's timeout. They return the HTTP status and error text from the shared helper.
        /// </summary>
        public async FSTask<(long, string)> MortonSendLearningEventListAsync(string data, int timeout)
        {
            var url = strHost + ApiUrls.LearningEvent;
            return await MortonSendLearningEventAsync(url, data, timeout);
        }
        
        public async FSTask<(long, string)> MortonSendQuestLearningEventListAsync(string data, int timeout)
        {
            var url = strHost + ApiUrls.StrengthenReport;
            return await MortonSendLearningEventAsync(url, data, timeout);
        }

        /// <summary>
        /// 发送作业学习事件 通用（带返回值）
        /// </summary>
        public async FSTask<WebAPIErrorData> MortonSendIdeActionLearningEventListAsync(string data, int timeout)
        {
            string url = strHost + ApiUrls.HomeworkLearningEvent;
            return await MortonSendLearningEventAsyncWebAPIErrorData(url, data, timeout);
        }

        /// <summary>
        /// 发送作业学习事件 强化训练（带返回值）
        /// </summary>
        public async FSTask<WebAPIErrorData> MortonSendQuestIdeActionLearningEventListAsync(string data, int timeout)
        {
            string url = strHost + ApiUrls.HomeworkLearningEventStrengthen;
            return await MortonSendLearningEventAsyncWebAPIErrorData(url, data, timeout);
        }

        /// <summary>
        /// Turns every outcome into WebAPIErrorData instead of throwing. A completed request yields
        /// only the HTTP response code. An IdeApiException with a Response yields its Code, plus
        /// the exception message as error when Status equals StatusConstant.Unknown, or the Status
        /// string itself otherwise. One without a Response yields an empty object, and any other
        /// exception yields only its message, with errorcode left at its default.
        /// </summary>
        private async FSTask<WebAPIErrorData> MortonSendLearningEventAsyncWebAPIErrorData(string url, string learningEventData, int timeout)
        {
            try
            {
                HttpRequest.RequestData requestData = await HttpRequest.Instance.AsyncRequest(url, upload: learningEventData.Encodeing(), method: "POST", contentType: "application/json", timeout: timeout);
                return new WebAPIErrorData() { errorcode = requestData.request.responseCode };
            }
            catch (IdeApiException ex)
            {
                if (ex.Response != null)
                {
                    string message = StatusConstant.Unknown == ex.Response.Status
                        ? ex.Message
                        : ex.Response.Status;
                    return new WebAPIErrorData() { errorcode = ex.Response.Code, error = message };
                }

                return new WebAPIErrorData() { };
            }
            catch (Exception exception)
            {
                return new WebAPIErrorData()
                {
                    error = exception.Message
                };
            }
        }

        /// <summary>
        /// Exceptions from AsyncRequest are not caught here and reach the caller. On completion it
        /// returns the HTTP response code paired with the request's error text.
        /// </summary>
        private async FSTask<(long, string)> MortonSendLearningEventAsync(string url, string learningEventData, int timeout)
        {
            HttpRequest.RequestData requestData = await HttpRequest.Instance.AsyncRequest(url, upload: learningEventData.Encodeing(), method: "POST", contentType: "application/json", timeout: timeout);
            return (requestData.request.responseCode, requestData.error);
        }

        /// <summary>
        /// 通用接口
        /// </summary>
        /// <param name="answer">json</param>
        public async FSTask MortonCommitHomework(long userId, int subjectId, int classId, int templateId, int homeworkId,
                                                        int unitId, string answer, int nodeId, int sceneId, string calculusKey, string customInfo,
                                                        int ccid, int courseId, int courseLevel, int unitSequence, int questionId, int chapterId,
                                                        string unitContentType, string questionType, int unitShowType, int unitContentSubjectIdTag)
        {
            // Every argument goes into the body under its own key, with answer and customInfo kept
            // as plain strings. The reply is handed to CommonResultHandler, not returned.
            JsonData body = new JsonData();
            body["userId"] = userId;
            body["subjectId"] = subjectId;
            body["classId"] = classId;

            body["homeworkId"] = homeworkId;
            body["unitId"] = unitId;

            body["answer"] = answer;
            body["templateId"] = templateId;

            body["sceneId"] = sceneId;
            body["nodeId"] = nodeId;
            body["calculusKey"] = calculusKey;
            body["customInfo"] = customInfo;
            body["ccid"] = ccid;

            body["courseId"] = courseId;
            body["courseLevel"] = courseLevel;
            body["unitSequence"] = unitSequence;
            body["questionId"] = questionId;
            body["chapterId"] = chapterId;
            body["unitContentType"] = unitContentType;
            body["questionType"] = questionType;
            body["unitShowType"] = unitShowType;
            body["unitContentSubjectIdTag"] = unitContentSubjectIdTag;

            string json = JsonMapper.ToJson(body);
            // Same oversized-buffer encoding as the course list: a body of n chars gets 4n bytes
            // and is trimmed to the count GetBytes reports.
            byte[] upload = new byte[json.Length * 4];
            int nLenght = Encoding.UTF8.GetBytes(json, 0, json.Length, upload, 0);
            Array.Resize(ref upload, nLenght);

            string url = strHost + "/homework/commit";

            CommonResultHandler((await HttpRequest.Instance.AsyncRequest(url, upload: upload, contentType: "application/json")).response, url);
        }

        /// <summary>
        /// pageSize defaults to 1, so callers that omit it send pageSize 1 to the list-more
        /// endpoint along with the other ids.
        /// </summary>
        public async FSTask MortonListHomewrok(long userId, int subjectId, int unitId, int classId, int templateId, int homeworkId, int ccid, int questionId, int pageSize = 1)
        {
            JsonData body = new JsonData();
            body["userId"] = userId;
            body["subjectId"] = subjectId;
            body["unitId"] = unitId;
            body["classId"] = classId;
            body["templateId"] = templateId;
            body["homeworkId"] = homeworkId;
            body["ccid"] = ccid;
            body["questionId"] = questionId;
            body["pageSize"] = pageSize;

            string json = JsonMapper.ToJson(body);
            byte[] upload = new byte[json.Length * 4];
            int nLenght = Encoding.UTF8.GetBytes(json, 0, json.Length, upload, 0);
            Array.Resize(ref upload, nLenght);

            string url = strHost + "/homework/list-more";
            CommonResultHandler((await HttpRequest.Instance.AsyncRequest(url, upload: upload, contentType: "application/json")).response, url);

        }

        public async FSTask MortonHomewrokReadComment(int userId, int subjectId, int unitId, int homeworkId)
        {
            // Posts the four ids to comment-read and passes the reply to CommonResultHandler;
            // nothing is returned.
            JsonData body = new JsonData();
            body["userId"] = userId;
            body["subjectId"] = subjectId;
            body["unitId"] = unitId;
            body["homeworkId"] = homeworkId;

            string json = JsonMapper.ToJson(body);
            byte[] upload = new byte[json.Length * 4];
            int nLenght = Encoding.UTF8.GetBytes(json, 0, json.Length, upload, 0);
            Array.Resize(ref upload, nLenght);

            string url = strHost + "/homework/comment-read";
            CommonResultHandler((await HttpRequest.Instance.AsyncRequest(url, upload: upload, contentType: "application/json")).response, url);
        }

        public async FSTask RequestUnitLearningProgress(long userId, int subjectId, int classId, int templateId,
            string[] sourceTypes, int tenantId, int[] unitIds)
        {
            // sourceTypes and unitIds are stored as JSON text strings, not nested arrays, so ids
            // {3,5} are sent as the string [3,5]. schoolId is fixed at 0, and the method is given
            // as POST explicitly.
            JsonData body = new JsonData();
            body["userId"] = userId;
            body["schoolId"] = 0;
            body["subjectId"] = subjectId;
            body["classId"] = classId;
            body["templateId"] = templateId;
            body["sourceTypes"] = JsonMapper.ToJson(sourceTypes);
            body["tenantId"] = tenantId;
            body["unitIds"] = JsonMapper.ToJson(unitIds);

            byte[] upload = Encoding.UTF8.GetBytes(JsonMapper.ToJson(body));
            string url = strHost + "/learning-event/q/student/v3/learning-process";
            CommonResultHandler((await HttpRequest.Instance.AsyncRequest(url, upload: upload, contentType: "application/json", method: "POST")).response, url);
        }

        private class AttributeForFetch{
            /// <summary>
            /// These numbers are the type codes sent in the request body, so changing a member's
            /// value changes what is asked for.
            /// </summary>
            public enum VideoType {  // 类型必须严格一致，可参考21055题
                teacher = 1,  // 教师演示视频
                solve = 2,    // 答题演示视频
                micro = 3,    // 微课视频
                flow = 4      // 流程类视频
            }
        }
        /// <summary> 获取预设的视频 </summary>
        public async FSTask GetPresetVideo(int unitId, int classId, long userId)
        {
            JsonData jsonData = new JsonData();

            jsonData["unitId"] = unitId;
            jsonData["classId"] = classId;
            jsonData["userId"] = userId;
            // The type is always the teacher member, sent as the number 1 after the cast.
            jsonData["type"] = (int)AttributeForFetch.VideoType.teacher;  // 21055

            byte[] upload = Encoding.UTF8.GetBytes(JsonMapper.ToJson(jsonData));
            string url = strHost + "/teaching/video/read";
            CommonResultHandler((await HttpRequest.Instance.AsyncRequest(url, upload: upload, contentType: "application/json")).response, url);
        }

        #endregion

        /// <summary>
        /// retry is passed straight to AsyncRequest, which decides what retrying means for this
        /// call.
        /// </summary>
        public async FSTask RequestServerTime(bool retry)
        {
            var ret = await HttpRequest.Instance.AsyncRequest(strHost + ApiUrls.CurrentTime, retry: retry);
            // The server timestamp is passed on as its string form; a reply without
            // result.currentTimestamp throws here. The reply is kept for TimeUtil, which reads its data.
            requestedData = JsonMapper.ToObject(ret.response);
            errorCode = 0;
            TimeSyncManager.SyncServerTime(requestedData["result"]["currentTimestamp"].ToString());
        }

        /// <summary>
        /// The request passes a lambda that gets a download handler from GetDownloadHandlerAsync.
        /// The reply text is parsed for result.sessionId, and the handler is cast to
        /// DownloadHandlerTexture for the image, so a handler of any other type throws
        /// InvalidCastException. Returns sessionId first and the texture second.
        /// </summary>
        public async FSTask<Tuple<string, Texture2D>> GetQRCodeAsync()
        {
            HttpRequest.RequestData retData = await HttpRequest.Instance.AsyncRequest(strHost + ApiUrls.SSOGetQRCodeUrl, url => HttpRequest.Instance.GetDownloadHandlerAsync(url));
            JsonData result = JsonMapper.ToObject(retData.response)["result"];
            Texture2D texture =  ((DownloadHandlerTexture)retData.handler).texture;
            return new Tuple<string, Texture2D>(result["sessionId"].ToString(), texture);
        }
        
        public async FSTask<string> QRCodeCheckLoginAsync(string sessionId, Dictionary<string, string> extraHeader)
        {
            HttpRequest.RequestData requestData;
            try
            {
                // The body is built by string interpolation, with sessionId placed inside quotes
                // exactly as given. The request uses a timeout of 3 and adds extraHeader.
                requestData = await HttpRequest.Instance.AsyncRequest(strHost + ApiUrls.SSOCheckQRCodeUrl,
                    upload: $"{{\"sessionId\":\"{sessionId}\"}}".Encodeing(),
                    contentType: "application/json",
                    timeout: 3,
                    method: "POST",
                    extraHeader: extraHeader
                );
            }
            catch (Exception exception)
            {
                // Any failure is rethrown as a plain Exception that keeps only the message, so
                // callers cannot catch the original exception type.
                throw new Exception(exception.Message);
            }

            string json = requestData.response;
            var jsonObj = JsonMapper.ToObject(json);
            // The code is compared as text, so a numeric 200 and a string "200" both match. Only
            // then is result.currentTimestamp read and passed to TimeSyncManager. The raw JSON is
            // returned in both cases for the caller to parse.
            if (jsonObj[StatusConstant.Code].ToString() != "200") return json;
            var serverTimestamp = jsonObj[StatusConstant.Result][StatusConstant.CurrentTimestamp].ToString();
            TimeSyncManager.SyncServerTime(serverTimestamp);
            return json;
        }
        
        public async FSTask<string> GetExtensionEntrance(int userId, string subjectIds, bool getActivityEntrance)
        {
            // Newtonsoft serializes the anonymous object with its property names as keys, so the
            // body is studentId, subjectIds and getActivityEntrance, with subjectIds sent as one
            // string. The raw response is returned unparsed, with a timeout of 5.
            var body = new
            {
                studentId = userId,
                subjectIds = subjectIds,
                getActivityEntrance = getActivityEntrance
            };
            HttpRequest.RequestData retData = await HttpRequest.Instance.AsyncRequest(
                strHost + ApiUrls.EntranceDetail,
                upload: new UTF8Encoding(false).GetBytes(JsonConvert.SerializeObject(body)),
                method: "POST",
                timeout: 5,
                contentType: "application/json");
            return retData.response;
        }
        
        public async FSTask<string> GetExtensionRemind(long userId, int[] subjectIds)
        {
            // Same as the entrance call, but subjectIds is an int array and serializes as a JSON
            // array.
            var body = new
            {
                studentId = userId,
                subjectIds = subjectIds
            };
            HttpRequest.RequestData retData = await HttpRequest.Instance.AsyncRequest(
                strHost + ApiUrls.GetActivityRemindList,
                upload: new UTF8Encoding(false).GetBytes(JsonConvert.SerializeObject(body)),
                method: "POST",
                timeout: 5,
                contentType: "application/json");
            return retData.response;
        }
        
        /// <summary>
        /// 获取扩展课列表
        /// </summary>
        public async FSTask<string> GetExtendedLessonsV5(long userId, int categoryId, int subjectId, int categoryType)
        {
            // categoryId is routed by categoryType: 1 puts it in classCategoryId, 2 in
            // activityCategoryId, and any other type sends 0 for both. With categoryType 2 and
            // categoryId 17, the body has classCategoryId 0 and activityCategoryId 17.
            var extendedLessonListBody = new
            {
                userId = userId,
                subjectId = subjectId,
                categoryType = categoryType,
                classCategoryId = categoryType == 1 ? categoryId : 0,
                activityCategoryId = categoryType == 2 ? categoryId : 0
            };
            // Encoded with the same 4x buffer and trim as the course list. The raw response string
            // is returned to the caller instead of going through CommonResultHandler.
            string req = JsonMapper.ToJson(extendedLessonListBody);
            byte[] upload = new byte[req.Length * 4];
            int nLength = Encoding.UTF8.GetBytes(req, 0, req.Length, upload, 0);
            Array.Resize(ref upload, nLength);

            string url = strHost + ApiUrls.ExtendCourseList;
            var fscResponse = await HttpRequest.Instance.AsyncRequest(url, upload: upload, contentType: "application/json");
            return fscResponse.response;
        }
        
        public async FSTask<Tuple<string, string>> BindWechatGetQRCodeAsync()
        {
            // Returns a tuple whose first item is sessionId and second is codeUrl, the reverse of
            // the order they are read. A reply without result, codeUrl or sessionId throws.
            HttpRequest.RequestData retData = await HttpRequest.Instance.AsyncRequest(strHost + ApiUrls.WXBindGetQRCodeUrl);
            JsonData result = JsonMapper.ToObject(retData.response)["result"];
            string codeUrl = result["codeUrl"].ToString();
            string sessionId = result["sessionId"].ToString();
            return new Tuple<string, string>(sessionId, codeUrl);
        }
    }
}
