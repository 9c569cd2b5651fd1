/*
 * Wraps the client's HTTP calls for coin history, code submission and run requests with their
 * result polling, an account sign-in, text-to-speech submission and polling, and a business-status
 * check. Each method builds a URL from strHost, sends it through HttpRequest.Instance, and passes
 * the raw response to CommonResultHandler or CommonResultHandlerEx. Callers read any outcome from
 * the state those handlers keep on this partial class. Most methods also time the round trip and
 * report it in milliseconds through RecordDelay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using FairyGUI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        /// <summary>
        /// Always asks for the first page (current=1) of at most 30 changes with currencyType 1;
        /// returns the "data" node on success, or null when errorCode is nonzero.
        /// </summary>
        public async FSTask<LitJson.JsonData> GetCoinDetail(long userId)
        {
            string url = string.Format(
                "{0}/bill-service/v1/getUserCurrencyChangeDetail?userId={1}&current=1&pageSize=30&currencyType=1"
                , strHost
                , userId
            );
            // The delay is measured in Unity game time and truncated to whole milliseconds: a
            // start at 12.0 s and an end at 12.4567 s reports 456.
            float requestTime = Time.time;
            var response = await HttpRequest.Instance.SendRequest(url, null);
            Debug.LogFormat("GetCoinDetail response : {0}", response);
            CommonResultHandler(response, url);
            RecordDelay?.Invoke((long)((Time.time - requestTime) * 1000));
            // errorCode and requestedData are shared fields read only after CommonResultHandler
            // has processed this response, so the handler call must come first.
            if (errorCode != 0)
            {
                return null;
            }
            else
            {
                Debug.Log("requestedData[\"data\"].Count " + requestedData["data"].Count);
                return requestedData["data"];
            }
        }
        /// <summary>
        /// Targets the newer endpoint when isNewOJJudge is set, otherwise the older one. Returns
        /// the generated submission id in the newer mode and an empty string in the older one. The
        /// id comes back even when the request failed, so callers must check the handler's state as
        /// well.
        /// </summary>
        public async FSTask<string> PostSubmissionNew(string userId, string userName, int problemId, string code, string language, bool noWait, bool showRetry = true, int timeOut = -1, bool isNewOJJudge = false, bool isClassCenter = false)
        {
            string url = isNewOJJudge ? $"{strHost}/online-judge-service/self/htoj/v1/async/submission" : $"{strHost}/online-judge-service/self/oj/v1/async/submission";
            float requestTime = Time.time;
            string submissionId = "";
            JsonData requestParams = new JsonData();
            requestParams["code"] = code;
            // The ip field is always sent empty, and a null or empty userName becomes "".
            requestParams["ip"] = "";
            requestParams["language"] = language;
            requestParams["problemId"] = problemId;
            requestParams["userName"] = string.IsNullOrEmpty(userName) ? "" : userName;
            requestParams["userId"] = userId;
            if (isNewOJJudge)
            {
                // Format "N" gives 32 hex digits with no hyphens, so the id is made on the client
                // before the server sees the request.
                submissionId = Guid.NewGuid().ToString("N");
                requestParams["submissionId"] = submissionId;
                requestParams["callbackUrl"] = "";
                requestParams["ioMode"] = 1;
                requestParams["timeLimitFactor"] = 100;
                requestParams["judgeCluster"] = "htojStudentRealTimeJudge";
                // The newer endpoint gets language as a number when it parses, so "4" becomes 4. A
                // non-numeric value stays the string set above.
                if (int.TryParse(language, out var lang))
                {
                    requestParams["language"] = lang;
                }
            }

            // The response is not returned, so its result is reachable only through what
            // CommonResultHandler records.
            var response = await HttpRequest.Instance.SendRequest(url, requestParams, "POST", noWait, showRetry: showRetry, timeout: timeOut);
            CommonResultHandler(response, url);
            RecordDelay?.Invoke((long)((Time.time - requestTime) * 1000));
            return submissionId;
        }

        /// <summary>
        /// Runs code against custom input (userStdIn) instead of judging it. It otherwise builds
        /// the same body as PostSubmissionNew, and the id is generated before the body so the same
        /// value is sent and returned.
        /// </summary>
        public async FSTask<string> PostRunCodeNew(string userId, string userName, int problemId, string code, string language, string userStdin, bool noWait, bool showRetry = true, int timeOut = -1, bool isNewOJJudge = false, bool isClassCenter = false)
        {
            string url = isNewOJJudge ? $"{strHost}/online-judge-service/self/htoj/v1/async/runCode" : $"{strHost}/online-judge-service/self/oj/v1/async/runCode";
            float requestTime = Time.time;
            var submissionId = isNewOJJudge ? Guid.NewGuid().ToString("N") : "";
            JsonData requestParams = new JsonData();
            requestParams["code"] = code;
            requestParams["ip"] = "";
            requestParams["language"] = language;
            requestParams["problemId"] = problemId;
            requestParams["userName"] = string.IsNullOrEmpty(userName) ? "" : userName;
            requestParams["userId"] = userId;
            requestParams["userStdIn"] = userStdin;
            if (isNewOJJudge)
            {
                requestParams["submissionId"] = submissionId;
                requestParams["callbackUrl"] = "";
                requestParams["ioMode"] = 1;
                requestParams["timeLimitFactor"] = 100;
                requestParams["judgeCluster"] = "htojStudentRealTimeJudge";
                if (int.TryParse(language, out var lang))
                {
                    requestParams["language"] = lang;
                }
            }
            // Only showRetry is forwarded, so the request uses SendRequest's defaults for the wait
            // and timeout options.
            var response = await HttpRequest.Instance.SendRequest(url, requestParams, "POST", showRetry: showRetry);
            CommonResultHandler(response, url);
            RecordDelay?.Invoke((long)((Time.time - requestTime) * 1000));
            return submissionId;
        }

        /// <summary>
        /// The host argument is the whole target URL. The body is a single {"url": fileUrl} object,
        /// and the raw response string is returned after the handler has seen it.
        /// </summary>
        public async FSTask<string> PostFileUrl(string host, string fileUrl)
        {
            float requestTime = Time.time;
            var requestParams = new JsonData
            {
                ["url"] = fileUrl
            };

            string response = await HttpRequest.Instance.SendRequest(host, requestParams);
            CommonResultHandler(response, host);
            RecordDelay?.Invoke((long)((Time.time - requestTime) * 1000));

            return response;
        }

        /// <summary>
        /// Uses CommonResultHandlerEx instead of CommonResultHandler and returns nothing, so
        /// callers polling a judgement read the outcome from the handler's stored state. The
        /// sessionKey is inserted into the query string as given.
        /// </summary>
        public async FSTask GetJudgementResultEx(string sessionKey, bool noWait, bool showRetry = true, int timeOut = -1, bool isNewOJJudge = false)
        {
            string url = isNewOJJudge ? $"{strHost}/online-judge-service/self/htoj/v1/async/judgeResult?sessionKey={sessionKey}" : $"{strHost}/online-judge-service/self/oj/v1/async/judgeResult?sessionKey={sessionKey}";
            float requestTime = Time.time;
            var response = await HttpRequest.Instance.SendRequest(url, null, "GET", noWait, showRetry: showRetry, timeout: timeOut);
            CommonResultHandlerEx(response, url);
            RecordDelay?.Invoke((long)((Time.time - requestTime) * 1000));
        }

        /// <summary>
        /// Mirrors GetJudgementResultEx for run-code results, with the same endpoint choice by
        /// isNewOJJudge.
        /// </summary>
        public async FSTask GetRunCodeResultEx(string sessionKey, bool noWait, bool showRetry = true, int timeOut = -1, bool isNewOJJudge = false)
        {
            string url = isNewOJJudge ? $"{strHost}/online-judge-service/self/htoj/v1/async/runCodeResult?sessionKey={sessionKey}" : $"{strHost}/online-judge-service/self/oj/v1/async/runCodeResult?sessionKey={sessionKey}";
            float requestTime = Time.time;
            var response = await HttpRequest.Instance.SendRequest(url, null, "GET", noWait, showRetry: showRetry, timeout: timeOut);
            CommonResultHandlerEx(response, url);
            RecordDelay?.Invoke((long)((Time.time - requestTime) * 1000));
        }

        public async FSTask mobileWeiXin_v2(string code, string countryCode, Dictionary<string, string> extraHeader)
        {
            string providerName = "htkhd";
            // The mode query value is fixed, and openType is sent as the string "2", not a number.
            string url = $"{strHost}/login/v2/account/oauth/mobileWeiXin?mode={providerName}";

            var requestParams = new JsonData
            {
                ["code"] = code,
                ["countryCode"] = countryCode,
                ["openType"] = "2"
            };

            // The caller's extraHeader dictionary is passed through with the request.
            string response = await HttpRequest.Instance.SendRequestWithHeaders(url, requestParams, "POST", false, "application/json", false, 6, extraHeader);

            // The handler receives an empty URL here, and this call reports no delay through
            // RecordDelay.
            CommonResultHandler(response, "");
        }

        /// <summary>The IDE error box's name for <see cref="PostText2Speech"/>: submits the error text to be read out.</summary>
        public FSTask PythonErrorText2Speech(string content, string userId, int unitId, int questionId, int templateId, List<CodeCommonPiece> contentPieceData)
        {
            return PostText2Speech(content, userId, unitId, questionId, templateId, contentPieceData);
        }

        /// <summary>The IDE error box's name for <see cref="GetText2Speech"/>: asks whether the submitted reading is ready.</summary>
        public FSTask CheckText2SpeechSubmit(string userId, string taskId)
        {
            return GetText2Speech(userId, taskId);
        }

        public async FSTask PostText2Speech(string content, string userId, int unitId, int questionId, int templateId, List<CodeCommonPiece> contentPieceData)
        {
            var url = $"{strHost}/einstein-logic/v1/text2speech/submit";

            var requestParams = new JsonData();
            requestParams["secretKey"] = "<TEXT2SPEECH_SECRET_KEY>";
            requestParams["content"] = content;
            // long.Parse throws on a null or non-numeric userId, before anything is sent.
            requestParams["userId"] = long.Parse(userId);

            var questionInfo = new JsonData();
            questionInfo["unitId"] = unitId;
            questionInfo["questionId"] = questionId;
            // The templateId argument travels under the key unitTemplateId.
            questionInfo["unitTemplateId"] = templateId;
            requestParams["questionInfo"] = questionInfo;

            var contentPiece = new JsonData();
            // Setting the array type up front makes an empty contentPieceData list send an empty
            // array, not a missing or null field. A null list throws at Count.
            contentPiece.SetJsonType(JsonType.Array);
            for (int i = 0; i < contentPieceData.Count; i++)
            {
                var piece = new JsonData();
                piece["type"] = contentPieceData[i].type;
                piece["content"] = contentPieceData[i].content;
                contentPiece.Add(piece);
            }
            requestParams["contentPiece"] = contentPiece;

            string response = await HttpRequest.Instance.SendRequest(url, requestParams);
            // As with sign-in, the handler gets an empty URL and no delay is recorded.
            CommonResultHandler(response, "");
        }

        public async FSTask GetText2Speech(string userId, string taskId)
        {
            // Polls by userId and taskId passed straight into the query string, and the result is
            // left to CommonResultHandler.
            string url = $"{strHost}/einstein-logic/v1/text2speech/polling?userId={userId}&taskId={taskId}";
            float requestTime = Time.time;
            var response = await HttpRequest.Instance.SendRequest(url);
            CommonResultHandler(response, url);
            RecordDelay?.Invoke((long)((Time.time - requestTime) * 1000));
        }

        public async FSTask PostCheckBizStatus_v2(string userid, string channelCode, Dictionary<string, string> extraHeader)
        {
            // When AppModule.IsAudit is true the method returns without any request, so no handler
            // runs and no delay is recorded.
            if (!VeryFS.Framework.App.AppModule.IsAudit)
            {
                // A blank userid drops the parameter but keeps the separator, giving a query like
                // "?&channelCode=web".
                string userIdParam = string.IsNullOrWhiteSpace(userid) ? string.Empty : $"userId={userid}";
                string url = $"{strHost}/md-market/v1/checkBizStatus_v2?{userIdParam}&channelCode={channelCode}";
                float requestTime = Time.time;
                string handler = await HttpRequest.Instance.SendRequest(url, null);
                // Logs the full URL and raw response before handling.
                Debug.Log($"url:{url} handler:{handler}");
                CommonResultHandler(handler, url);
                RecordDelay?.Invoke((long)((Time.time - requestTime) * 1000));
            }
        }

        public async FSTask PostServiceBoard_v2(long questionId)
        {
            string url = $"";
            float requestTime = Time.time;
            var noti = await HttpRequest.Instance.SendRequest(url);
        }
    }
}
