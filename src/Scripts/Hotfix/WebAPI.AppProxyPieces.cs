using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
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
        /// <summary>The HTTP status of the last login call (0 when no answer came).</summary>
        public int statusCode;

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
        /// Posts a JSON body and keeps the answer: statusCode, requestedData, and errorCode and
        /// errorMsg from either casing of the error keys (-1 and the reason when none came).
        /// </summary>
        private async FSTask SendLoginCallAsync(string url, JsonData body, Dictionary<string, string> extraHeader)
        {
            errorCode = -1;
            errorMsg = "";
            statusCode = 0;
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
            statusCode = response.StatusCode;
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
