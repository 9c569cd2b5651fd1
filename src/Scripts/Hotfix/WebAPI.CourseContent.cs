/*
 * Builds requests for course content, live course info and learning-event reports, sent to strHost
 * or roomHost. The content and live methods put ids into a query string or a LitJson body and
 * await HttpRequest.Instance.SendRequest. They hand the raw response and its url to
 * CommonResultHandler and return nothing themselves. The heartbeat method uses the callback-based
 * PostRequest instead, polls once per frame until the callback marks completion, then returns the
 * interval it parsed. The learning-event methods only choose an endpoint path and delegate to
 * overloads that take the url.
 */
using System;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using DG.Tweening;
using UnityEngine.Networking;
using System.Security.Cryptography;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        /// <summary>
        /// Posts userId, subjectId and templateId to listTemplateLevel. Each filter is added to the
        /// body only when it is non-null and is sent as the given JsonData, so a null filter leaves
        /// its key out instead of sending null.
        /// </summary>
        public async FSTask GetListTemplateLevels(long userId, int subjectId, int templateId, JsonData filterContentTypes = null, JsonData filterUnitShowTypes = null)
        {
            string url = strHost + "/einstein-logic/v1/listTemplateLevel";
            JsonData data = new JsonData();
            data["userId"] = userId;
            data["subjectId"] = subjectId;
            data["templateId"] = templateId;
            if (filterContentTypes != null)
            {
                data["filterContentTypes"] = filterContentTypes;
            }

            if (filterUnitShowTypes != null)
            {
                data["filterUnitShowTypes"] = filterUnitShowTypes;
            }

            string result = await HttpRequest.Instance.SendRequest(url, data, "POST");
            CommonResultHandler(result, url);
        }
        
        
        #region 课程内容相关接口
        public  async FSTask GetUnitsList(long userId, int levelId)
        {
            // levelId is sent as courseIds, while pages, appId and getLive are fixed values.
            string url = strHost + string.Format("/einstein-logic/v5/units?userId={0}&courseIds={1}&pages=homework,levelUnitList&appId=u3d&getLive=true", userId, levelId);
            var result = await HttpRequest.Instance.SendRequest(url, (string)null, "GET");
            CommonResultHandler(result, url);
        }
        
        
        public  async FSTask GetListLevelUnit(long userId, int subjectId, int templateId, int levelId, string[] pages, string[] unitContentTypes)
        {
            string url = strHost + "/einstein-logic/v1/listLevelUnit";

            JsonData jsonData = new JsonData();
            jsonData["userId"] = userId;
            jsonData["subjectId"] = subjectId;
            jsonData["templateId"] = templateId;
            jsonData["levelId"] = levelId;
            // A null or empty array leaves the key out of the body entirely; otherwise each string
            // is appended in its original order.
            if (pages != null && pages.Length != 0)
            {
                var pagesData = new JsonData();
                // Marks the node as a JSON array so the key serializes as a list.
                pagesData.SetJsonType(JsonType.Array);
                foreach (var item in pages)
                {
                    pagesData.Add(item);
                }
                jsonData["pages"] = pagesData;
            }

            if (unitContentTypes != null && unitContentTypes.Length != 0)
            {
                var unitContentTypesData = new JsonData();
                unitContentTypesData.SetJsonType(JsonType.Array);
                foreach (var item in unitContentTypes)
                {
                    unitContentTypesData.Add(item);
                }
                jsonData["unitContentTypes"] = unitContentTypesData;
            }

            string result = await HttpRequest.Instance.SendRequest(url, jsonData, "POST");
            CommonResultHandler(result, url);
        }
        
        public async FSTask GetChapters(long userId, int subjectId, int ccId, int templateId, int unitId)
        {
            // The placeholder order differs from the parameter order: ccId fills courseCategoryId
            // at {2}, unitId fills {3} and templateId fills {4}.
            string url = strHost + string.Format("/einstein-logic/v3/chapters?userId={0}&subjectId={1}&courseCategoryId={2}&unitId={3}&templateId={4}&showAfterClassChapter=true&getStrategy=true", userId, subjectId, ccId, unitId, templateId);
            string result = await HttpRequest.Instance.SendRequest(url, (string)null, "GET");

            CommonResultHandler(result, url);
        }
        #endregion
        
        #region 课程直播信息相关接口
        public async FSTask GetStudyLevelInfo(int subjectId, int templateId, int levelId, int unitId)
        {
            // Uses roomHost rather than strHost, and levelId is sent as courseId.
            string url = roomHost + string.Format("/live-api/v1/live/course/info?templateId={0}&courseId={1}&unitId={2}&subjectId={3}", templateId, levelId, unitId, subjectId);
            string result = await HttpRequest.Instance.SendRequest(url, (string)null, "GET");
            CommonResultHandler(result, url);
        }

        public async FSTask GetUnitLiveInfo(long userId, int subjectId, int catgoryId, int unitId)
        {
            // unitId fills {2} and catgoryId fills {3}, the reverse of their order in the
            // parameter list.
            string url = roomHost + string.Format("/live-api/v1/live/unit/info?userId={0}&subjectId={1}&unitId={2}&courseCategoryId={3}", userId, subjectId, unitId, catgoryId);
            string result = await HttpRequest.Instance.SendRequest(url, (string)null, "GET");
            CommonResultHandler(result, url);
        }
        #endregion
        
        
        /// <summary>
        /// Returns the number of seconds until the next heartbeat. The value starts at 5 and is
        /// replaced only when the response parses and errcode is 0. Transport errors, nonzero codes
        /// and parse failures all leave it at 5, and errorCode and errorMsg are only logged.
        /// </summary>
        public async FSTask<uint> HeartBeatReportForCLass(JsonData data)
        {
            string url = strHost + "/learning-event/v1/report/heartBeat";
            
            var isCompleted = false;
            var errorCode = -1L;
            var errorMsg = string.Empty;
            var nextReportInterval = 5u; // 下一次上报心跳的时长/秒， 5秒是第一次上报之后，http请求已经返回时，心跳上报计时器的初始化的时长
            var startTime = Time.time;

            HttpRequest.Instance.PostRequest(url, (responseData) =>
            {
                // Reports the round-trip time in milliseconds; for example, a request sent at
                // Time.time 10.0 and answered at 10.25 reports 250.
                RecordDelay?.Invoke((int)((Time.time - startTime) * 1000));
                if (responseData.IsError)
                {
                    errorMsg = responseData.request.error;
                    Debug.Log($"[heartBeat] response with errorMsg：{errorMsg}");
                }
                else
                {
                    try
                    {
                        var jsonData = JsonMapper.ToObject(responseData.response);
                        var codeKey = "errcode";
                        // errcode may arrive as either a string or a number. A non-numeric string
                        // makes int.Parse throw, which lands in the catch below.
                        if (jsonData[codeKey].IsString)
                        {
                            errorCode = int.Parse((string)jsonData[codeKey]);
                        }
                        else
                        {
                            errorCode = (int)jsonData[codeKey];
                        }


                        if (errorCode == 0)
                        {
                            // data is read as a long and narrowed to uint; if the cast throws, the
                            // exception is caught and the interval stays at 5.
                            nextReportInterval = (uint)(long)jsonData["data"];
                        }
                        else
                        {
                            Debug.LogWarning($"[heartBeat]\n[ErrorCode: {errorCode}]");
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning($"[heartBeat]\nError handle heartbeat response data：{ex.Message}\n{responseData.response}");
                    }
                }

                // Set after both branches and after the try/catch, so any response that reaches
                // the callback ends the polling loop below.
                isCompleted = true;
            }, data, "POST", "application/json");

            // Yields until the end of each frame; the captured locals are written by the callback
            // and are read here only after completion.
            while (!isCompleted)
            {
                await new WaitForEndOfFrame().AsTask();
            }

            return nextReportInterval;
        }

        
        
        /// <summary>
        /// Reports to report/common with a fixed timeout argument of 20.
        /// </summary>
        public async FSTask<(long ret, string msg)> MortonSendLearningEventAsync(string data)
        {
            string url = strHost + "/learning-event/v1/report/common";
            var result = await MortonSendLearningEventAsync(url, data, 20);
            // Codes 0 and 1100 are not logged; any other code is logged with the payload and url,
            // and the result is returned either way.
            if (result.Item1 != 0 && result.Item1 != 1100)
            {
                Debug.LogWarningFormat("jdoe--- send {2} to {3} has error code {0} with msg {1}", result.Item1, result.Item2, data, url);
            }

            return result;
        }

        public async FSTask<(long ret, string msg)> MortonSendLearningEventAsync2(string data, int timeout)
        {
            // Same delegation as above, but to commonBatch and with a timeout chosen by the
            // caller.
            string url = strHost + "/learning-event/v1/report/commonBatch";
            
            return await MortonSendLearningEventAsync(url, data, timeout);
        }

        public async FSTask<(long ret, string msg)> MortonSendLearningEventAsync3(string data, int timeout)
        {
            // Targets the task log reportBatch path and returns the tuple result unchanged.
            string url = strHost + "/learning-event/gwpub/task/log/reportBatch";
            
            return await MortonSendLearningEventAsync(url, data, timeout);
        }
        
        public async FSTask<WebAPIErrorData> MortonSendLearningEventAsync4(string data, int timeout)
        {
            // Targets the v4 commonBatch path and returns WebAPIErrorData instead of a tuple.
            string url = strHost + "/learning-event/gwpub/v4/report/commonBatch";
            
            return await MortonSendLearningEventAsyncWebAPIErrorData(url, data, timeout);
        }

        /// <summary>
        /// Posts to the same task log reportBatch path as MortonSendLearningEventAsync3, but
        /// returns WebAPIErrorData through the three-argument overload that takes the url first.
        /// </summary>
        public async FSTask<WebAPIErrorData> MortonSendLearningEventAsyncWebAPIErrorData(string data, int timeout)
        {
            string url = strHost + "/learning-event/gwpub/task/log/reportBatch";
            
            return await MortonSendLearningEventAsyncWebAPIErrorData(url, data, timeout);
        }
    }
}
