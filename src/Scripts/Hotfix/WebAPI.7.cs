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
        /// 验证后续请求验证码
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask RequestVerifyCodeAsync(string phone,
            (string ticket, string randStr, string appId,string businessId) variables,string countryCode = GlobalDefine.DEFAULT_COUNTRY_CODE)
        {
            errorCode = -1;
            errorMsg = "";
            // An empty captcha ticket sends nothing and returns with errorCode -1 and an empty
            // errorMsg, and requestedData is left unchanged.
            if (!string.IsNullOrEmpty(variables.ticket))
            {
                // checkType is always 1 here. The current session Token is included, so a token
                // set by an earlier ChangeTokenAsync is what gets sent.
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
                // businessId is appended as the last path segment, so an empty value changes the
                // route.
                string url = strHost + "/login/v3/account/oauth/verifyCode/" + variables.businessId;
                string rt = await HttpRequest.Instance.SendRequest(url, data, "POST",false, "application/json", true,-1, down:true);
                errorCode = -1;
                errorMsg = "";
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
            // This overload needs no captcha and uses a GET with the number in the query string.
            // An empty reply leaves errorCode at -1 rather than setting -2.
            string rt = await HttpRequest.Instance.SendRequest(string.Concat(strHost,
                "/login/v2/account/oauth/verifyCode?phoneNumber=", phone, "&countryCode=", countryCode), (string)null, "GET",false, "application/json", true);
            errorCode = -1;
            errorMsg = "";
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
        #endregion

        #region 获取用户信息
        #endregion

        #region 获取实验分组
        /// <summary>
        /// 获取实验分组
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask GetLabGroupRequestAsync(long userId, string key)
        {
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
                    // The log tag reads GetUserInfoAsync, so errors from this call appear under
                    // that name in logs.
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
            // limitTypes restricts the subject list to Script, Python and Cpp.
            string url = strHost +
                         string.Format("/einstein-logic/v4/subjects?userId={0}&limitTypes=Script,Python,Cpp&t={1}",
                             userId, TimeSource.UnixTimeMilliseconds());
            string result = await HttpRequest.Instance.SendRequest(url, (JsonData) null, "GET",false, "application/json", false);
            // Parsing and error fields for this call are left to CommonResultHandler rather than
            // the inline pattern above.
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
            // Unlike the other callers, this one passes the URL to CommonResultHandler.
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
            // Time.time is measured in seconds, so for example 0.35 s elapsed is reported as 350
            // ms to RecordDelay. It advances per frame, so the figure has frame granularity.
            var startTime = Time.time;
            string result = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", true, "application/json", false);
            CommonResultHandler(result, "", false);
            // The delay is reported only when a listener is attached, and it is reported whether
            // or not the request succeeded.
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
            JsonData jd = new JsonData();
            // A single user and a single unit are sent under plural key names.
            jd["userIds"] = userId;
            jd["unitIds"] = unitId;
            string url = strHost + "/einstein-logic/v1/unit-groups/dlc-group";
            // The body is serialized to a string before sending, and the content type is passed as
            // null.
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
                    // Parse failures here are not logged; only errorMsg records them.
                    errorMsg = e.Message;
                }

            }
        }
        #endregion
    }
}
