using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The login calls that AppProxy's login piece makes: the verification code by captcha app
    /// id and the WeChat login. Both keep their outcome in errorCode, errorMsg, requestedData
    /// and statusCode, as the other calls do.
    /// </summary>
    public partial class WebAPI
    {
        /// <summary>
        /// The HTTP status of WebAPI's last answer (0 when no answer came); 200 before the first,
        /// as errorCode is 0 then.
        /// </summary>
        public int statusCode = 200;

        /// <summary>The server environment of the current host choice (see IsTesting).</summary>
        public ServerEnvironment Environment
        {
            get { return IsTesting ? ServerEnvironment.Testing : ServerEnvironment.Product; }
        }

        /// <summary>Whether touch points are filtered (multi-touch experiment; set by AppProxy's
        /// A/B batch).</summary>
        public static bool IsTouchPointFilterAvailable;

        /// <summary>Whether external keyboards are told apart the new way (external-keyboard
        /// experiment; set by AppProxy's A/B batch).</summary>
        public static bool IsUseNewKeyBoard;

        /// <summary>
        /// Asks the server to text a verification code to the phone number, for the captcha app
        /// of the current platform. Returns the answer's data node (null on failure).
        /// </summary>
        public async FSTask<JsonData> SendVerificationCodeAsync(string appId, string phoneNumber)
        {
            JsonData body = new JsonData();
            body["appId"] = appId;
            body["phoneNumber"] = phoneNumber;
            body["platform"] = GlobalDefine.HTPlatform;
            await SendLoginCallAsync(strHost + "/login/v3/account/oauth/verifyCode/send", body, null);
            return errorCode == 0 && requestedData != null && requestedData.ContainsKey("data") ? requestedData["data"] : null;
        }

        /// <summary>Logs in with the code that the WeChat authorisation returned.</summary>
        public async FSTask WechatLoginAsync(string code, string countryCode, Dictionary<string, string> extraHeader)
        {
            JsonData body = new JsonData();
            body["code"] = code;
            body["countryCode"] = countryCode;
            body["platform"] = GlobalDefine.HTPlatform;
            body["unionId"] = SystemInfo.deviceUniqueIdentifier;
            await SendLoginCallAsync(strHost + "/login/v1/account/oauth/wechat", body, extraHeader);
        }

        /// <summary>
        /// The learner's works of a subject, unit by unit for the given units (null when the
        /// request fails). Each work is read as AppProxy.SetData reads a work (its score, correction
        /// status, remarks and the rest that the works screens show), with its unit and build time.
        /// </summary>
        public async FSTask<List<UnitHomeworks>> GetSubjectHomeworkV2(int subjectId, List<UnitItemMoton> unitsData)
        {
            var unitIds = new List<string>();
            if (unitsData != null)
            {
                foreach (var unit in unitsData)
                {
                    unitIds.Add(unit.unitId.ToString());
                }
            }
            string url = strHost + "/api/v2/homework/subject?subjectId=" + subjectId + "&unitIds=" + string.Join(",", unitIds);
            string rt = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", false, "application/json", true);
            errorCode = -1;
            errorMsg = "";
            if (string.IsNullOrEmpty(rt))
            {
                return null;
            }
            try
            {
                requestedData = JsonMapper.ToObject(rt);
                errorCode = requestedData.ReadInt("errcode", requestedData.ReadInt("errCode", -1));
                errorMsg = requestedData.ReadString("errmsg", requestedData.ReadString("errMsg", ""));
                if (errorCode != 0)
                {
                    return null;
                }
                var result = new List<UnitHomeworks>();
                var appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
                JsonData units = requestedData.Read("data");
                if (units == null || !units.IsArray)
                {
                    return result;
                }
                foreach (JsonData unit in units)
                {
                    var entry = new UnitHomeworks { unitId = unit.ReadInt("unitId") };
                    JsonData works = unit.Read("homeworks");
                    if (works != null && works.IsArray)
                    {
                        entry.homeworkIds = new List<MyWorkShowData>();
                        foreach (JsonData work in works)
                        {
                            MyWorkShowData data = await appProxy.SetData(work);
                            data.subjectId = subjectId;
                            data.unitId = entry.unitId;
                            data.homeworkBuildTime = work.ReadLong("homeworkBuildTime");
                            entry.homeworkIds.Add(data);
                        }
                    }
                    result.Add(entry);
                }
                return result;
            }
            catch (Exception e)
            {
                errorMsg = e.Message;
                Debug.LogWarning("WebAPI.GetSubjectHomeworkV2: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Posts a JSON body and keeps the answer: requestedData, and errorCode and errorMsg from
        /// either casing of the error keys (-1 and the reason when none came).
        /// </summary>
        private async FSTask SendLoginCallAsync(string url, JsonData body, Dictionary<string, string> extraHeader)
        {
            errorCode = -1;
            errorMsg = "";
            List<KeyValuePair<string, string>> headers = null;
            if (extraHeader != null)
            {
                headers = new List<KeyValuePair<string, string>>(extraHeader);
            }
            HTTP.HTTPResponse response = await HttpRequest.Instance.SendRequestAsync(url, HTTP.HTTPMethods.Post, headers, body.ToJson(), "application/json");
            if (response == null)
            {
                errorMsg = "no answer";
                return;
            }
            try
            {
                requestedData = JsonMapper.ToObject(response.DataAsText);
                if (requestedData.ContainsKey("errcode"))
                    errorCode = (int)requestedData["errcode"];
                else if (requestedData.ContainsKey("errCode"))
                    errorCode = (int)requestedData["errCode"];
                if (requestedData.ContainsKey("errmsg"))
                    errorMsg = (string)requestedData["errmsg"];
                else if (requestedData.ContainsKey("errMsg"))
                    errorMsg = (string)requestedData["errMsg"];
            }
            catch (Exception e)
            {
                errorMsg = e.Message;
                Debug.LogWarning("WebAPI login call " + url + ": " + e.Message);
            }
        }
    }
}
