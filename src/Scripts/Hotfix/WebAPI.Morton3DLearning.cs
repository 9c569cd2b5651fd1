using System;
using System.Collections.Generic;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Requests of the 3D course player's learning proxy: node entry performance, learning data,
    /// effective learning time, live-action drafts and batches of requests.
    /// </summary>
    public partial class WebAPI
    {
        /// <summary>The code and message of an answer (the form the learning-event reports use).</summary>
        public struct WebAPIError
        {
            public long ErrorCode;
            public string Message;
        }

        /// <summary>
        /// The learning event sent (<see cref="errorData"/>) along with the answer's code and
        /// message; <see cref="webAPIError"/> reads and writes the same code and message.
        /// </summary>
        public partial struct WebAPIErrorData
        {
            /// <summary>The learning event (JSON text) this answer is for.</summary>
            public string errorData;

            public WebAPIError webAPIError
            {
                get { return new WebAPIError { ErrorCode = errorcode, Message = error }; }
                set
                {
                    errorcode = value.ErrorCode;
                    error = value.Message;
                }
            }
        }

        /// <summary>
        /// Reports (without waiting for the answer) how entering a course node went: the class,
        /// unit and node, whether it could be entered (else the error), whether its files had to
        /// be fetched first, and whether only needed files are loaded.
        /// </summary>
        public void TrackMorton3DClassNodePerformanceRequest(int classId, int unitId, int nodeId, bool canEnter, int errCode, string errMsg, bool needPrepareRes, bool loadOnlyNeededRes)
        {
            JsonData body = new JsonData();
            body["classId"] = classId;
            body["unitId"] = unitId;
            body["nodeId"] = nodeId;
            body["canEnter"] = canEnter;
            body["errCode"] = errCode;
            body["errMsg"] = errMsg ?? string.Empty;
            body["needPrepareRes"] = needPrepareRes;
            body["loadOnlyNeededRes"] = loadOnlyNeededRes;
            ApiRequestPostNoWait(strHost + "/learning-business-gateway/v1/track/nodePerformance", body.ToJson());
        }

        /// <summary>
        /// Asks the learning data <paramref name="keyName"/> of the user in the unit; the answer
        /// is in <see cref="requestedData"/> ("data": [{dataValue, updateTime}]) when
        /// <see cref="errorCode"/> is 0.
        /// </summary>
        public async FSTask RequestGetLearningData2(long userId, int unitId, string keyName)
        {
            string url = strHost + string.Format("/learning-business-gateway/v2/learningData/get?userId={0}&unitId={1}&keyName={2}",
                userId, unitId, Uri.EscapeDataString(keyName ?? string.Empty));
            string response = await HttpRequest.Instance.SendRequest(url, (JsonData)null, "GET", true);
            CommonResultHandler(response, url, false);
        }

        /// <summary>The second timestamp of a local date-time text (0 when it cannot be read).</summary>
        public static long DateTimeToTimestamp(string dateTime)
        {
            return TimeUtil.ConvertFromDateTimeToLong(dateTime) / 1000;
        }

        /// <summary>
        /// Asks the live actions (drafts) named in <paramref name="param"/>; completes with the
        /// answer's "data", or null when the request failed.
        /// </summary>
        public async FSTask<JsonData> MortongetLiveActionInfoAsync(JsonData param)
        {
            string url = strHost + "/learning-business-gateway/v1/liveAction/info";
            string response = await HttpRequest.Instance.SendRequest(url, param, "POST", true);
            CommonResultHandler(response, url, false);
            if (errorCode != 0 || requestedData == null || !requestedData.ContainsKey("data"))
            {
                return null;
            }
            return requestedData["data"];
        }

        /// <summary>
        /// Sends the actions of a batch one after another (GET without a body, else POST), gives
        /// each successful answer's "data" to the action's handler and reports the progress
        /// (answers so far, total) after each.
        /// </summary>
        public async FSTask<BatchActionResponse> BatchRequestAsync(BatchActionRequestDef def, Action<int, int> progress = null)
        {
            BatchActionResponse result = new BatchActionResponse();
            int total = def.Actions.Count;
            for (int i = 0; i < total; i++)
            {
                BatchAction action = def.Actions[i];
                BatchActionResult item = new BatchActionResult { Action = action };
                string url = strHost + action.Path;
                string response = action.Body == null
                    ? await HttpRequest.Instance.SendRequest(url, (JsonData)null, "GET", true)
                    : await HttpRequest.Instance.SendRequest(url, action.Body, "POST", true);
                ReadBatchAnswer(response, item);
                if (item.Code == 0 && action.Handler != null)
                {
                    try
                    {
                        action.Handler(item.Json);
                    }
                    catch (Exception e)
                    {
                        HotLog.Error($"{TAG} batch handler of {action.Path} failed: {e.Message}");
                    }
                }
                if (item.Code != 0 && result.Result == 0)
                {
                    result.Result = item.Code;
                }
                result.Response.Add(item);
                progress?.Invoke(i + 1, total);
            }
            return result;
        }

        private static void ReadBatchAnswer(string response, BatchActionResult item)
        {
            if (string.IsNullOrEmpty(response))
            {
                return;
            }
            JsonData answer;
            try
            {
                answer = JsonMapper.ToObject(response);
            }
            catch (Exception)
            {
                item.Message = "no JSON";
                return;
            }
            if (answer == null || !answer.IsObject)
            {
                return;
            }
            item.Code = answer.ContainsKey("code") && answer["code"].IsInt ? (int)answer["code"] : 0;
            item.Message = answer.ContainsKey("message") && answer["message"] != null ? answer["message"].ToString() : string.Empty;
            item.Json = answer.ContainsKey("data") ? answer["data"] : null;
            if (item.Json == null)
            {
                return;
            }
            if (item.Json.IsString)
            {
                string text = (string)item.Json;
                try
                {
                    item.Data = Convert.FromBase64String(text);
                }
                catch (FormatException)
                {
                    item.Data = System.Text.Encoding.UTF8.GetBytes(text);
                }
            }
            else
            {
                item.Data = System.Text.Encoding.UTF8.GetBytes(item.Json.ToJson());
            }
        }
    }
}
