/*
 * These methods send the account and course HTTP requests (login, verification codes, token
 * renewal, user info, grey-group check, subjects, classes, units and DLC groups) to strHost. Most
 * of them report back through shared instance state rather than return values: requestedData holds
 * the parsed JSON reply, and errorCode and errorMsg hold the status. A caller awaits a method and
 * then reads those fields, and the next call on the same instance overwrites them. The three
 * course-list methods instead hand the raw reply to CommonResultHandler. ChangeTokenAsync stores
 * the Token field that the captcha verification request later sends in its body.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        #region 登录
        /* 以下为登录和获取课程API的Web实现 */

        /// <summary>
        /// 登录
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask LoginAsync(string phone, string pwd, bool isVerifyCode, string countryCode = GlobalDefine.DEFAULT_COUNTRY_CODE, Dictionary<string, string> extraHeader = null)
        {
            // The body depends on the mode: code login sends phoneNumber and verifyCode, while
            // password login sends phone and pwd plus client type, platform and a device id.
            JsonData jd = new JsonData();
            string url = strHost;
            if (isVerifyCode)
            {
                //验证码登录
                url += "/login/v2/account/oauth/verifyCode";
                jd["phoneNumber"] = phone;
                jd["verifyCode"] = pwd;
            }
            else
            {
                //用户名+密码登录
                url += "/login/v1/account/login";
                jd["phone"] = phone;
                jd["pwd"] = pwd;
                jd["clienttype"] = "app";
                jd["device"] = GlobalDefine.HTPlatform;
                // ChangeTokenAsync puts the same SystemInfo.deviceUniqueIdentifier in its unionId
                // query, so login and renewal report one device identity.
                jd["unionId"] = SystemInfo.deviceUniqueIdentifier;
            }

            // countryCode is sent in both modes and defaults to GlobalDefine.DEFAULT_COUNTRY_CODE.
            jd["countryCode"] = countryCode;

            // The status is reset before the await, so while the request is pending errorCode
            // reads -1 and errorMsg reads empty.
            errorCode = -1;
            errorMsg = "";

            float startTime = Time.time;
            // extraHeader is passed straight through to SendRequestWithHeaders, and null means no
            // extra headers are added here.
            string rt = await HttpRequest.Instance.SendRequestWithHeaders(url, jd, "POST",true, "application/json", true,-1, extraHeader);
            if (!string.IsNullOrEmpty(rt))
            {
                try
                {
                    requestedData = JsonMapper.ToObject(rt);
                    // Both "errcode" and "errCode" spellings are accepted, and "errmsg"/"errMsg"
                    // likewise. If neither key is present, errorCode stays -1 and errorMsg stays
                    // empty, although requestedData has already been replaced.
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
                    // If JsonMapper.ToObject itself threw, requestedData still holds the previous
                    // call's reply. The status becomes -1 with the localized "RequestFailed" text.
                    Log.Error("WebAPI.LoginAsync: {0}", e.Message);
                    errorCode = -1;
                    errorMsg = I18NEx.Str("RequestFailed");
                }
            }
            else
            {
                // -2 marks an empty or missing reply, as distinct from -1 for an unreadable one.
                // errorMsg stays empty.
                errorCode = -2;
            }
        }
        /// <summary>
        /// 获取手机绑定状态
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask CheckPhoneBindingAsync(string phone,
            string countryCode = GlobalDefine.DEFAULT_COUNTRY_CODE)
        {
            // The t parameter is the current Unix time in milliseconds, so each request URL
            // differs.
            string url = string.Format("{0}/login/v2/account/oauth/checkPhoneBinding?phoneNumber={1}&countryCode={2}&t={3}",
                strHost, phone, countryCode, TimeSource.UnixTimeMilliseconds());
            string rt = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", true, "application/json", true);
            // Unlike LoginAsync, the status is reset only after the reply arrives.
            errorCode = -1;
            errorMsg = "";
            if (!string.IsNullOrEmpty(rt))
            {
                try
                {
                    requestedData = JsonMapper.ToObject(rt);
                    // Only the camelCase keys are read here. A reply with other keys or
                    // non-int/string values ends in the catch.
                    errorCode = (int)requestedData["errCode"];
                    errorMsg = (string)requestedData["errMsg"];
                }
                catch (Exception e)
                {
                    // errorCode keeps whatever was assigned before the throw: -1 if the parse or
                    // the errCode cast failed, or the parsed code if only errMsg failed.
                    errorMsg = e.Message;
                    Log.Error("WebAPI.CheckPhoneBindingAsync: {0}", e.Message);
                }
            }
            else
            {
                errorCode = -2;
            }

        }
        /// <summary>
        /// 验证后续请求验证码
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask RequestVerifyCodeAsync(string phone,
            (string ticket, string randStr, string appId,string businessId) variables,string countryCode = GlobalDefine.DEFAULT_COUNTRY_CODE)
        {
            errorCode = -1;
            errorMsg = "";
            // Without a captcha ticket no request is sent, and the method ends with errorCode -1
            // and an empty errorMsg.
            if (!string.IsNullOrEmpty(variables.ticket))
            {
                // checkType is fixed at 1. The captcha fields map as appId to clientName, ticket
                // to ticket and randStr to randstr. Token is the current value of the shared
                // field.
                JsonData data = new JsonData()
                {
                    ["checkType"] = 1,
                    ["clientName"] = variables.appId,
                    ["ticket"] = variables.ticket,
                    ["randstr"] = variables.randStr,
                    ["platform"] = GlobalDefine.HTPlatform,
                    ["countryCode"] = countryCode,
                    ["phoneNumber"] = phone,
                    ["token"] = Token
                };
                // businessId becomes the final path segment, e.g. a businessId of "abc" gives
                // ".../oauth/verifyCode/abc".
                string url = strHost + "/login/v3/account/oauth/verifyCode/" + variables.businessId;
                string rt = await HttpRequest.Instance.SendRequest(url, data, "POST",false, "application/json", true,-1, down:true);
                // This repeats the reset done before the ticket check, so the fields again read -1
                // and empty until the reply is parsed.
                errorCode = -1;
                errorMsg = "";
                // Here an empty reply leaves errorCode at -1, not -2 as in LoginAsync.
                if (!string.IsNullOrEmpty(rt))
                {
                    try
                    {
                        requestedData = JsonMapper.ToObject(rt);
                        errorCode = (int)requestedData["errCode"];
                        errorMsg = (string)requestedData["errMsg"];
                    }
                    catch (Exception e)
                    {
                        errorMsg = e.Message;
                        Log.Error("WebAPI.LoginAsync: {0}", e.Message);
                    }
                }
            }
        }
        /// <summary>
        /// 验证后续请求验证码
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask RequestVerifyCodeAsync(string phone,
            string countryCode = GlobalDefine.DEFAULT_COUNTRY_CODE)
        {
            // This overload sends no captcha data and puts phone and countryCode in the GET query
            // instead.
            string rt = await HttpRequest.Instance.SendRequest(string.Concat(strHost,
                "/login/v2/account/oauth/verifyCode?phoneNumber=", phone, "&countryCode=", countryCode), (string)null, "GET",false, "application/json", true);
            errorCode = -1;
            errorMsg = "";
            // An empty reply leaves errorCode -1 and errorMsg empty.
            if (!string.IsNullOrEmpty(rt))
            {
                try
                {
                    requestedData = JsonMapper.ToObject(rt);
                    errorCode = (int)requestedData["errCode"];
                    errorMsg = (string)requestedData["errMsg"];
                }
                catch (Exception e)
                {
                    errorMsg = e.Message;
                    Log.Error("WebAPI.LoginAsync: {0}", e.Message);
                }
            }
        }
        #endregion

        #region token续命
        /// <summary>
        /// 续命
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask ChangeTokenAsync(string token, 
            Dictionary<string, string> extraHeader = null)
        {
            // device and unionId match what password login sends, and limit is fixed to false.
            string url = string.Format("{0}/login/v1/account/changeToken?limit=false&device={1}&unionId={2}&t={3}",
                strHost, GlobalDefine.HTPlatform, SystemInfo.deviceUniqueIdentifier,
                TimeSource.UnixTimeMilliseconds());
            // Token is replaced before the request, so it holds the passed value even when the
            // renewal reply reports failure or is empty.
            Token = token;
            // This passes 10 where LoginAsync passes -1 for the same parameter of
            // SendRequestWithHeaders.
            string rt = await HttpRequest.Instance.SendRequestWithHeaders(url, (JsonData)null, "GET", true,"application/json", true, 10, extraHeader);
            errorCode = -1;
            errorMsg = "";
            // An empty reply leaves errorCode -1 here.
            if (!string.IsNullOrEmpty(rt))
            {
                try
                {
                    requestedData = JsonMapper.ToObject(rt);
                    errorCode = (int)requestedData["errCode"];
                    errorMsg = (string)requestedData["errMsg"];
                }
                catch (Exception e)
                {
                    errorMsg = e.Message;
                    Log.Error("WebAPI.ChangeTokenAsync: {0}", e.Message);
                }
            }
        }
        #endregion

        #region 获取用户信息
        /// <summary>
        /// 获取用户信息
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask GetUserInfoAsync(string userId, string token)
        {
            // The userId is placed in the path, and t makes each URL distinct.
            string url = string.Format("{0}/einstein-logic/v1/users/{1}?t={2}", strHost, userId, TimeSource.UnixTimeMilliseconds());
            string rt = await HttpRequest.Instance.SendRequest(url, (JsonData)null, "GET",false, "application/json",
                false);
            errorCode = -1;
            errorMsg = "";
            if (!string.IsNullOrEmpty(rt))
            {
                try
                {
                    requestedData = JsonMapper.ToObject(rt);
                    // Only the lowercase "errcode" key is read, so on success errorMsg stays empty
                    // and the payload is read from requestedData.
                    errorCode = (int) requestedData["errcode"];

                }
                catch (Exception e)
                {
                    errorMsg = e.Message;
                    Log.Error("WebAPI.GetUserInfoAsync: {0}", e.Message);
                }
            }
        }
        #endregion

        #region 获取实验分组
        /// <summary>
        /// 获取实验分组
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask GetLabGroupRequestAsync(long userId, string key)
        {
            // Unlike the other GET calls, this URL has no t timestamp.
            string url = string.Format("{0}/einstein-logic/v1/greyCheck?key={1}&userId={2}", strHost, key, userId);
            string rt = await HttpRequest.Instance.SendRequest(url, (JsonData)null, "GET",false, "application/json",
                false);
            errorCode = -1;
            errorMsg = "";
            if (!string.IsNullOrEmpty(rt))
            {
                try
                {
                    requestedData = JsonMapper.ToObject(rt);
                    // The status handling is the same as in GetUserInfoAsync: only "errcode" is
                    // read.
                    errorCode = (int)requestedData["errcode"];
                }
                catch (Exception e)
                {
                    errorMsg = e.Message;
                    Log.Error("WebAPI.GetUserInfoAsync: {0}", e.Message);
                }
            }
        }
        #endregion

        #region 获取课程信息
        /// <summary>
        /// 获取课程
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask GetSubjectRequestAsync(long userId)
        {
            // The subject types are fixed to Script, Python and Cpp in the query.
            string url = strHost +
                         string.Format("/einstein-logic/v4/subjects?userId={0}&limitTypes=Script,Python,Cpp&t={1}",
                             userId, TimeSource.UnixTimeMilliseconds());
            string result = await HttpRequest.Instance.SendRequest(url, (JsonData) null, "GET",false, "application/json", false);
            // This method does not reset errorCode or errorMsg itself. Turning the raw reply into
            // status is left to CommonResultHandler, which is given an empty string as its second
            // argument.
            CommonResultHandler(result, "", false);
        }

        /// <summary>
        /// 获取课程班级
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask GetCourseRequestAsync(long userId, string subjectIds)
        {
            string url = strHost +
                         string.Format("/einstein-logic/v2/classes?userId={0}&subjectIds={1}&t={2}",
                             userId, subjectIds, TimeSource.UnixTimeMilliseconds());
            string result = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", false, "application/json", true);
            // Unlike the other two course-list methods, this one passes the request URL as
            // CommonResultHandler's second argument.
            CommonResultHandler(result, url, false);
        }

        /// <summary>
        /// 获取班级课程单元包含子单元
        /// </summary>
        /// <param name="userId">和用户信息中userId相同</param>
        /// <param name="courseId">班级id(classId,在如课系统称为courseId)</param>
        /// <param name="subjectId"></param>
        /// <param name="courseCategoryId"></param>
        /// <returns></returns>
        public async VeryFS.Utilities.Async.FSTask GetUnitRequestAsync(long userId, int courseId, int subjectId,
            int courseCategoryId)
        {
            string url = strHost +
                string.Format(
                    "/einstein-logic/v2/units?userId={0}&courseId={1}&subjectId={2}&courseCategoryId={3}&t={4}",
                    userId, courseId, subjectId, courseCategoryId, TimeSource.UnixTimeMilliseconds());
            // Time.time is in seconds and advances per frame, so the measured delay has frame
            // resolution.
            var startTime = Time.time;
            string result = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", true, "application/json", false);
            CommonResultHandler(result, "", false);
            // The delay is converted to whole milliseconds: a start of 12.40 and an end of 12.65
            // give (int)(0.25 * 1000) = 250. RecordDelay is only invoked when something has
            // subscribed to it.
            RecordDelay?.Invoke((int)((Time.time - startTime) * 1000));
        }
        #endregion

        #region 获取DLC分组
        
        /// <summary>
        /// 获取单元下的进阶内容
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="unitId"></param>
        public async VeryFS.Utilities.Async.FSTask GetDlcGroupRequestAsync(long userId, int unitId)
        {
            // userIds and unitIds each carry a single value here.
            JsonData jd = new JsonData();
            jd["userIds"] = userId;
            jd["unitIds"] = unitId;
            string url = strHost + "/einstein-logic/v1/unit-groups/dlc-group";
            // The body is serialized to a string before sending, using PUT with a null content
            // type.
            string rt = await HttpRequest.Instance.SendRequest(url, jd.ToJson(), "PUT", true,null, false);
            errorCode = -1;
            errorMsg = "";
            if (!string.IsNullOrEmpty(rt))
            {
                try
                {
                    requestedData = JsonMapper.ToObject(rt);
                    errorCode = (int)requestedData["errcode"];
                }
                catch (Exception e)
                {
                    // This catch does not log. errorCode stays -1, or keeps the parsed code if
                    // only a later step failed.
                    errorMsg = e.Message;
                }

            }
        }
        #endregion
    }
}
