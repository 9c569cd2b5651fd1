/*
 * Wraps the backend's HTTP endpoints for questions, drafts, login codes, speech tokens, online
 * compiling, test-user tokens and spoken-answer checks. Each method builds a URL, sends it through
 * HttpRequest.Instance.SendRequest, and hands the raw response to CommonResultHandler. It then
 * reads the shared errorCode and requestedData fields that follow that call. Those fields are read
 * straight after each handler call, so one request's outcome is consumed before the next awaited
 * request runs. GetQuestionList and GetDraftList return nothing and report only their round-trip
 * time through RecordDelay.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        public async FSTask GetQuestionList(long questionId)
        {
            float recordTime = Time.time;
            string url = $"{strHost}/learning-business-gateway/common/unit/v2/question/listByQuestionIds?questionIds={questionId}";
            // The POST goes out with an empty body because the question ids travel in the query
            // string; nothing is returned, so callers read the result from the shared fields.
            string func = await HttpRequest.Instance.SendRequest(url, string.Empty, "POST");
            CommonResultHandler(func, url);

            // Time.time is in seconds, so the difference is scaled to milliseconds: a 0.25 s round
            // trip reports 250.
            RecordDelay?.Invoke((int)((Time.time - recordTime) * 1000));
        }

        public async FSTask GetDraftList(int chapterId, int classId, int subjectId, int templateId, int tenantId, int unitId, long userId)
        {
            float recordTime = Time.time;
            string url = $"{strHost}/learning-business-gateway/common/v1/queryDraftsInChapter";
            // The seven ids are packed into one JSON object that becomes the POST body.
            JsonData postObj = new JsonData()
            {
                ["chapterId"] = chapterId,
                ["classId"] = classId,
                ["subjectId"] = subjectId,
                ["templateId"] = templateId,
                ["tenantId"] = tenantId,
                ["unitId"] = unitId,
                ["userId"] = userId,
            };
            string func = await HttpRequest.Instance.SendRequest(url, postObj, "POST");
            CommonResultHandler(func, url);

            RecordDelay?.Invoke((int)((Time.time - recordTime) * 1000));
        }

        public async FSTask<JsonData> Token2Code(string token)
        {
            string url = $"{strHost}" + "/login/v2/account/oauth/codeByToken";
            string response = await HttpRequest.Instance.SendRequest(url);
            CommonResultHandler(response, url);
            // Only a zero errorCode counts as success; any other code yields null so callers need
            // not inspect requestedData.
            if (errorCode == 0)
            {
                Debug.Log("[Token2Code] " + requestedData["data"].ToJson());
                return requestedData["data"];
            }
            return null;
        }

        public async FSTask<string> GetAliYunSpeechAPPKeyAndToken()
        {
            string url = $"{strHost}" + "/einstein-logic/uauth/v1/aliyun/asr/token";
            string func = await HttpRequest.Instance.SendRequest(url);
            CommonResultHandler(func, url);
            if (errorCode == 0)
            {
                // The two fields of the data object are joined into one query-style string, e.g.
                // appkey=A&token=T; null is returned on failure.
                string result = $"appkey={requestedData["data"].ReadString("appKey")}&token={requestedData["data"].ReadString("token")}";
                return result;
            }
            return null;
        }

        public async FSTask<JsonData> StartOnlineCompile(OnlineCompileOption option)
        {
            string url = $"{strHost}/online-judge-service/self/htoj/v1/async/compile";
            // Send, handling and parsing all sit inside the try; on any exception the error is
            // logged, Instance.errorCode becomes -1 and null is returned.
            try
            {
                string response = await HttpRequest.Instance.SendRequest(url, option.ToJson());
                CommonResultHandler(response, url);
                if (errorCode == 0)
                {
                    Debug.Log("[Token2Code] " + requestedData["data"].ToJson());
                    return requestedData["data"];
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[StartOnlineCompile] {e}");
                Instance.errorCode = -1;
            } 

            return null;
        }

        public async FSTask<JsonData> GetCompileResult(string sessionKey)
        {
            string url = $"{strHost}/online-judge-service/self/htoj/v1/async/compileResult?sessionKey={sessionKey}";
            string response = await HttpRequest.Instance.SendRequest(url);
            CommonResultHandler(response, url);
            // The data object is returned as is; a non-zero errorCode gives null.
            if (errorCode == 0)
            {
                return requestedData["data"];
            }
            return null;
        }

        public async FSTask<string> GetIntervalTestToken(long userId, string randStr)
        {
            // Outside testing builds no request is made and null is returned.
            if (!AppDefines.IsTesting)
                return null;
            
            // The sign is the MD5 of "userId#seconds#randStr", and the same three values are also
            // sent as the userId, t and nonceStr parameters.
            var curSecond = TimeUtil.GetTimestampSecond();
            var str = $"{userId}#{curSecond}#{randStr}";
            var md5 = HttpHelper.CalculateMD5Hash(str);
            var url = $"{strHost}/login/v1/internal/token/get?userId={userId}&t={curSecond}&nonceStr={randStr}&sign={md5}";
            // Casting null to string selects the string-body overload of SendRequest.
            var resp = await HttpRequest.Instance.SendRequest(url, (string)null);
            CommonResultHandler(resp, url);
            if(errorCode == 0)
                return requestedData["data"].ReadString("token");
            
            return null;
        }
        
        /// <summary>
        /// 获取内网用户token
        /// </summary>
        public async FSTask<(long, string)> GenUserToken()
        {
            if (!AppDefines.IsTesting)
                return (0, null);

            // userId is 100000000000 plus NextDouble()*9e9; NextDouble is below 1, so a draw of
            // 0.5 gives 100004500000 and every id has 12 digits. randStr takes 12 characters from
            // the 62 letters and digits.
            System.Random rand = new System.Random();
            
            // 随机12位
            long userId = 100000000000L + (long)(rand.NextDouble() * 9e9);
            const string chars  = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            StringBuilder sb = new StringBuilder(12);
            for (int i = 0; i < 12; i++)
            {
                sb.Append(chars[rand.Next(chars.Length)]);
            }
            string randStr = sb.ToString();

            // The token half is null when the request fails or the build is not a testing one.
            return (userId, await Instance.GetIntervalTestToken(userId, randStr));
        }

        public async FSTask<int> GetAudioTxtPassedNew(int questionId, string userId, string text, int passConditionIndex)
        {
            string url = $"{(IsTesting ? (UseT0 ? "https://pyapi.testing.example" : "https://pyapi.testing.example") : "https://pyapi.example")}/third-proxy-service/v1/uauth/gwpub/asr/groups/feedback";
            // Int64.Parse throws on a userId that is not a whole number, before any request is
            // sent.
            JsonData obj = new JsonData
            {
                ["questionId"] = questionId,
                ["userId"] = (long)Int64.Parse(userId),
                ["text"] = text,
            };

            var resp = await HttpRequest.Instance.SendRequest(url, obj, "POST");
            CommonResultHandler(resp, url);

            if (errorCode == 0)
            {
                Debug.LogFormat("GetAudioTxtPassedNew {0}", requestedData.ToJson());
                JsonData data = requestedData["data"];
                // The preferred condition is checked first; when its entry has is_passed true, its
                // index is returned at once.
                if (data != null && passConditionIndex >= 0 && passConditionIndex < data.Count)
                {
                    bool isPass = false;
                    if (data[passConditionIndex].ContainsKey("is_passed"))
                    {
                        isPass = data[passConditionIndex].ReadBool("is_passed");
                    }

                    if (isPass)
                    {
                        return passConditionIndex;
                    }
                }

                // Otherwise the other entries are scanned in order for the first that passed.
                // is_passed is accepted as a JSON bool or as the text "true" in any case.
                int retVal = -1;
                for (int i = 0; data != null && i < data.Count; i++)
                {
                    if (i == passConditionIndex)
                        continue;

                    var item = data[i];
                    bool passed = false;
                    if(item.ContainsKey("is_passed"))
                    {
                        JsonData is_passed = item["is_passed"];
                        if (is_passed is bool)
                            passed = (bool)is_passed;
                        else if (is_passed?.ToString()?.ToLower() == "true")
                            passed = true;
                    }
                    
                    if (passed)
                    {
                        retVal = i;
                        break;
                    }
                }
                
                // errorCode is zero here, so the result is the passing index or -1. For example,
                // with index 1 failing and entry 2 passing, the result is 2.
                return errorCode * 10 + retVal;
            }
            // A failed call yields errorCode*10, e.g. 120010 for code 12001, which is far above
            // any index above.
            return errorCode * 10;
        }

        public async FSTask<int> GetAudioTxtPassedOld(int questionId, string userId, string text)
        {
            string url = $"{(IsTesting ? (UseT0 ? "https://pyapi.testing.example" : "https://pyapi.testing.example") : "https://pyapi.example")}/third-proxy-service/v1/uauth/asr/feedback";
            JsonData obj = new JsonData
            {
                ["questionId"] = questionId,
                ["userId"] = (long)Int64.Parse(userId),
                ["text"] = text,
            };

            var resp = await HttpRequest.Instance.SendRequest(url, obj, "POST");
            CommonResultHandler(resp, url);

            if (errorCode == 0)
            {
                Debug.LogFormat("GetAudioTxtPassedOld {0}", requestedData.ToJson());
                JsonData data = requestedData["data"];
                if (data != null && data.Count > 0)
                {
                    // Only the first entry is read, giving 0 for passed and 1 for not passed.
                    return data[0].ReadBool("is_passed") ? 0 : 1;
                }
            } else if (errorCode == 12001)
            {
                // Code 12001 gets its own result, 2; every other failure, and success with empty
                // data, falls through to 3.
                return 2;
            }
            return 3;
        }
    }
}
