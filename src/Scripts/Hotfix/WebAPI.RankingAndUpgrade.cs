/*
 * Wraps HTTP endpoints for phone login, country codes, rankings, course templates and units, a
 * staff token, and upgrade checks on the WebAPI partial class. Most methods build a URL under
 * strHost, add an optional LitJson body, send it through HttpRequest.Instance, and pass the raw
 * text to CommonResultHandler. Methods that return nothing leave their outcome in shared fields
 * such as errorCode, which CheckUpgradeAsync and GetMortonStaffTokenAsync also write directly.
 * Several methods time the round trip with Time.time and report milliseconds to RecordDelay.
 * LoginAsync alone drives UnityWebRequest itself and returns a parsed pair, while the login-test
 * and area-code calls return the raw response text.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Networking;
using LitJson;
using VeryFS.Framework.App;
using UnityEngine;
using Scripts.Hotfix;
using System.Security.Cryptography;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        #region 接口请求层
        //申请登录
        public async FSTask<Tuple<string, string>> LoginAsync()
        {
            // Stays null unless errCode is 0, so a network error, a parse exception or a nonzero
            // errCode all reach the caller as null.
            Tuple<string, string> newResult = null;
            UnityWebRequest webRequest = new UnityWebRequest($"{strHost}/login/v2/account/phone/verifyCode/url?mode=htbcczpt", "GET");
            // A UnityWebRequest built with this constructor has no download handler, so without
            // this line reading downloadHandler.text would throw.
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            try
            {
                // Network failures and the JSON reads and casts below all throw into the catch,
                // which logs them and leaves newResult null.
                await webRequest.SendWebRequest().AsTask();

                var result = webRequest.downloadHandler.text;
                var json = JsonMapper.ToObject(result);
                int errCode = (int)json["errCode"];
                if (errCode == 0)
                {
                    var data = json["data"];
                    string sessionId = (string)data["sessionId"];
                    string url = (string)data["url"];
                    // Item1 is the sessionId that LoginTestAsync later takes, and Item2 is the url
                    // from the same response.
                    newResult = new Tuple<string, string>(sessionId, url);
                }
            }
            catch (Exception ex)
            {
                Log.Error("WebAPI.LoginAsync: {0}", ex.Message);
            }
            // Runs after the try on both the success path and the logged-failure path, so the
            // request is released either way.
            webRequest.Dispose();

            return newResult;
        }

        //登录测试
        public async FSTask<string> LoginTestAsync(string sessionId, Dictionary<string, string> extraHeader)
        {
            // The sessionId is escaped so characters such as & or = cannot split the query. The
            // response goes back raw, with no CommonResultHandler call and no delay recorded.
            string url = string.Format("{0}/login/v2/account/phone/verifyCode/loginCheck?sessionId={1}", strHost, UnityWebRequest.EscapeURL(sessionId));
            // extraHeader is forwarded unchanged, so any per-call headers the caller supplies go
            // with this request only.
            string str = await HttpRequest.Instance.SendRequestWithHeaders(url, null, "GET", false, "application/json", false, -1, extraHeader);
            return str;
        }

        //获取区号ZH
        public async FSTask<string> GetAreaCodeZHAsync(string Areacode)
        {
            // Escaping keeps a code such as "+86" intact, because a bare '+' in a query would
            // otherwise be read as a space.
            string url = string.Format("{0}/login/v2/countryCode?code={1}", strHost, UnityWebRequest.EscapeURL(Areacode));
            string data = await HttpRequest.Instance.SendRequest(url, null, "GET", false, "application/json", false, -1);
            return data;
        }

        /// <summary>
        /// 获取等级排行详情
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <param name="levelId">学习单元的等级id</param>
        /// <returns></returns>
        public async FSTask GetRankByLevelIdAsync(long userId, int levelId)
        {
            string url = $"{strHost}/learning-business-gateway/uauth/rank/getMaxScorePerUnitByUserId?userId={userId}&levelId={levelId}";
            // Time.time counts seconds of game time at the start of a frame, so the delay is
            // measured in whole frames. For example, resuming 0.25 s later records 250 ms.
            var startTime = Time.time;
            string data = await HttpRequest.Instance.SendRequest(url);
            string result = data;
            CommonResultHandler(result, url, false);
            // The null-conditional call means nothing is recorded when no handler is subscribed.
            RecordDelay?.Invoke((long)((Time.time - startTime) * 1000));
        }

        /// <summary>
        /// 获取排行
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <param name="levelId">等级id</param>
        /// <param name="unitId">单元id</param>
        /// <returns></returns>
        public async FSTask GetRankDataAsync(long userId, int subjectId, int tenantId, string type, int offset, int size, int levelId, int unitId)
        {
            string url = $"{strHost}/learning-business-gateway/uauth/rank/v1/getRank";
            var bodyData = new JsonData();
            bodyData["userId"] = userId;
            bodyData["subjectId"] = subjectId;
            bodyData["tenantId"] = tenantId;
            bodyData["type"] = type;
            bodyData["offset"] = offset;
            bodyData["size"] = size;
            // A levelId or unitId of zero or less is left out of the body. For example, levelId 0
            // with unitId 12 sends only unitId.
            if(levelId > 0)
                bodyData["levelId"] = levelId;
            if(unitId > 0)
                bodyData["unitId"] = unitId;

            var startTime = Time.time;
            string data = await HttpRequest.Instance.SendRequest(url, bodyData, "POST");
            string result = data;
            CommonResultHandler(result, url, false);
            RecordDelay?.Invoke((long)((Time.time - startTime) * 1000));
        }
        /// <summary>
        /// 获取添加单元的可选课程列表
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <param name="subjectId">学科Id</param>
        /// <param name="templateId">模板id</param>
        /// <returns></returns>
        public async FSTask GetTemplateInfoAsync(long userId, int subjectId, int templateId)
        {
            string url = $"{strHost}/learning-business-gateway/uauth/course/v1/templateInfo";
            var bodyData = new JsonData();
            bodyData["userId"] = userId;
            bodyData["subjectId"] = subjectId;
            bodyData["templateId"] = templateId;

            var startTime = Time.time;
            string data = await HttpRequest.Instance.SendRequest(url, bodyData, "POST");
            string result = data;
            CommonResultHandler(result, url, false);
            RecordDelay?.Invoke((long)((Time.time - startTime) * 1000));
        }

        /// <summary>
        /// 获取添加单元的可选课程列表
        /// </summary>
        /// <param name="subjectId">学科Id</param>
        /// <param name="unitId">单元Id</param>
        /// <returns></returns>
        public async FSTask GetUnitInfoAsync(int subjectId, int unitId)
        {
            string url = $"{strHost}/learning-business-gateway/uauth/course/v1/unitInfo";
            var bodyData = new JsonData();
            bodyData["subjectId"] = subjectId;
            bodyData["unitId"] = unitId;

            var startTime = Time.time;
            string data = await HttpRequest.Instance.SendRequest(url, bodyData, "POST");
            string result = data;
            CommonResultHandler(result, url, false);
            RecordDelay?.Invoke((long)((Time.time - startTime) * 1000));
        }

        //获取Token
        public async FSTask GetMortonStaffTokenAsync(long userId)
        {
            // Uses MortonBackendHost rather than strHost, and records no delay.
            string url = string.Format("{0}/merton-backend/staff/token?userId={1}", MortonBackendHost, userId);
            string data = await HttpRequest.Instance.SendRequest(url);
            string result = data;
            CommonResultHandler(result, url, false);
            // This endpoint reports success as 200, so it is rewritten to 0 to match the
            // 0-means-success convention used elsewhere in this class.
            if (errorCode == 200)
                errorCode = 0;
        }
        /// <summary>
        /// 获取单元详情 unitId为空时取当前等级全部单元
        /// </summary>
        /// <param name="unitId">unit id</param>
        public async FSTask GetUnitDetailAsync(int unitId = 0)
        {
            // If IsTesting and UseT0 are both true the prefix is "testing."; IsTesting alone gives
            // "testing1."; otherwise it is empty. The second case yields
            // morton.testing1.learnsite.example.
            var suffix = IsTesting ? UseT0 ? "testing." : "testing1." : "";
            string url = $"https://morton.{suffix}learnsite.example/merton-backend/teaching/unit/detail/{unitId}";
            string data = await HttpRequest.Instance.SendRequest(url);
            string result = data;
            CommonResultHandler(result, url, false);
        }

        //校验版本 check
        public async FSTask CheckUpgradeAsync(long userId)
        {
            string url = strHost + $"/client-prepare-service/v1/checkUpgrade?userId={userId}";
            // This header is set before the platform check, so it is applied even when the
            // platform turns out to be unsupported.
            HttpRequest.Instance.SetCommonHeader("X-Client-Version", AppDefines.AppVersion.ToString());
            bool NotSetting = true;
            // Only Item1 of the returned tuple is used here, as the app id.
            var winInfo = MergeDefine.GetParams(UnityEngine.Application.productName, UnityEngine.Application.platform);
            var appId = winInfo.Item1;
            if (UnityEngine.Application.platform == RuntimePlatform.OSXPlayer)
            {
                HttpRequest.Instance.SetCommonHeader("X-AppID", appId);
                HttpRequest.Instance.SetCommonHeader("X-AppOS", "darwin");
            }
            else if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer)
            {
                HttpRequest.Instance.SetCommonHeader("X-AppID", appId);
                // A Windows player picks win32 or win64 from DeviceInfo.Is32Bit.
                if (DeviceInfo.Is32Bit)
                    HttpRequest.Instance.SetCommonHeader("X-AppOS", "win32");
                else
                    HttpRequest.Instance.SetCommonHeader("X-AppOS", "win64");
            }
            else if (UnityEngine.Application.platform == RuntimePlatform.Android)
            {
                HttpRequest.Instance.SetCommonHeader("X-AppID", appId);
                HttpRequest.Instance.SetCommonHeader("X-AppOS", "win32");
            }
            else if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                HttpRequest.Instance.SetCommonHeader("X-AppID", appId);
                HttpRequest.Instance.SetCommonHeader("X-AppOS", "win32");
            }
            else if (UnityEngine.Application.platform == RuntimePlatform.OSXEditor)
            {
                HttpRequest.Instance.SetCommonHeader("X-AppID", appId);
                HttpRequest.Instance.SetCommonHeader("X-AppOS", "darwin");
            }
            else if (UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
            {
                // The Windows editor always reports win64, without checking bitness.
                HttpRequest.Instance.SetCommonHeader("X-AppID", appId);
                HttpRequest.Instance.SetCommonHeader("X-AppOS", "win64");
            }
            else
            {
                // Any other platform, for example a Linux player, sends no request and leaves
                // errorCode at -1 with a message instead.
                errorCode = -1;
                errorMsg = "Not supported platform";
                NotSetting = false;
            }
            // NotSetting stays true only when a platform branch has set the headers, and it gates
            // the request.
            if (NotSetting)
            {
                var startTime = Time.time;
                string data = await HttpRequest.Instance.SendRequest(url);
                string result = data;
                CommonResultHandler(result, url, false);
                RecordDelay?.Invoke((long)((Time.time - startTime) * 1000));
            }
            
        }
        #endregion
    }

}
