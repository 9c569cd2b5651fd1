/*
 * Wraps the app's HTTP API behind one lazily created singleton. Static flags (IsTesting, UseT0)
 * pick the host for every endpoint. Each request method builds its URL from a host property and
 * sends it through HTTP.HTTPRequest.CreateAsync, HttpRequest.Instance or WebRequestTaskQueue. The
 * answer text then goes through CommonResultHandler, which writes the shared errorCode, errorMsg
 * and requestedData fields, and the method returns the answer's "data" part only when the code is
 * 0. Before authenticated calls go out, Token must be set, because its setter spreads the auth
 * header to every transport. Uploads run a token-and-retry loop or the multi-CDN uploader, and
 * sampled request timings are sent as analytics events.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using Aliyun.OSS;
using LitJson;
using UnityEngine;
using System.Linq;
using System.Runtime.InteropServices;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using Log = VeryFS.Framework.App.Log;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        /// <summary>
        /// Creates the instance on first read through CreateInstance, so the HT_PLATFORM header and
        /// tracker setup are in place before any caller gets the object.
        /// </summary>
        public static WebAPI Instance
        {
            get
            {
                if (s_instance == null)
                {
                    CreateInstance();
                }

                return s_instance;
            }
        }
        
        /// <summary>
        /// Same lazy path as Instance; both hand back the one shared s_instance.
        /// </summary>
        public static WebAPI GetInstance()
        {
            if (s_instance == null)
            {
                CreateInstance();
            }
            return s_instance;
        }

        private static bool _IsTesting;

        /// <summary>
        /// Static switch read by every host property below; the setter also copies the value into
        /// U3DTracker.IsTesting, so the tracker sees the same flag as the requests.
        /// </summary>
        public static bool IsTesting
        {
            get => _IsTesting;
            set
            {
                _IsTesting = value;
                U3DTracker.IsTesting = value;
            }
        }

        /// <summary>
        /// The body runs only while s_instance is null, so later calls do nothing. The HT_PLATFORM
        /// header keeps whatever GlobalDefine.HTPlatform held at first creation. InitTrackU3D is
        /// called on the new instance after the header is set.
        /// </summary>
        public static void CreateInstance()
        {
            if (s_instance == null)
            {
                s_instance = new WebAPI();
                HttpRequest.Instance.SetCommonHeader("HT_PLATFORM", GlobalDefine.HTPlatform);
                s_instance.InitTrackU3D();
            }
        }
        
        private const long RequestServerWaitTimeMs = 300;

        private static bool _useT0;

        /// <summary>
        /// Matters only while IsTesting is true. In each nested ternary below it chooses between
        /// the two testing hosts: true gives the "testing" host and false gives "testing1".
        /// Production ignores it.
        /// </summary>
        public static bool UseT0
        {
            get
            {
                return _useT0;
            }
            set
            {
                _useT0 = value;
            }
        }

        public bool NeedCheckUpdate { get; set; }

        /// <summary>
        /// Reads as IsTesting ? (UseT0 ? t0 : t1) : production. For example, IsTesting true with
        /// UseT0 false gives the testing1 API host. Most request methods below prefix their paths
        /// with this value.
        /// </summary>
        public string strHost
        {
            get
            {
                return IsTesting ? UseT0 ? "https://api.testing.eduapp.example" : "https://api.testing1.eduapp.example" :
                    "https://api.eduapp.example";
            }
        }

        /// <summary>
        /// Users kept out of every A/B test batch group whatever the server answers (none unless
        /// added here).
        /// </summary>
        private static readonly HashSet<long> limitNormalPeopleIds = new HashSet<long>();

        /// <summary>The API host (<see cref="strHost"/>) of the single instance, for building request URLs.</summary>
        public static string GetWebUrl
        {
            get { return Instance.strHost; }
        }

        /// <summary>
        /// Same three-way pick as strHost. PostHandDetect sends its recognition request here.
        /// </summary>
        public string PyApiHost
        {
            get
            {
                return IsTesting ? UseT0 ? "https://pyapi.testing.eduapp.example" : "https://pyapi.testing1.eduapp.example" :
                    "https://pyapi.eduapp.example";
            }
        }

        public string AipHost
        {
            get => IsTesting ? UseT0 ? "https://aip.testing.eduapp.example" : "https://aip.testing1.eduapp.example" : "https://aip.eduapp.example";
        }

        /// <summary>
        /// Resolves to the same three hosts as strHost, chosen by the same two flags.
        /// </summary>
        public string AipHostNew
        {
            get => IsTesting ? UseT0 ? "https://api.testing.eduapp.example" : "https://api.testing1.eduapp.example" : "https://api.eduapp.example";
        }
        /// <summary>
        /// Has only two outcomes: UseT0 is not consulted, so both testing setups share one asset
        /// host.
        /// </summary>
        public string AssetHost
        {
            get
            {
                if (IsTesting)
                {
                    return "https://testing-cdn.eduapp.example";
                }
                else
                {
                    return "https://cdn.assets.eduapp.example";
                }
            }
        }
        public string LiveHost
        {
            get
            {
                return IsTesting ? UseT0 ? "https://live.testing.eduapp.example" : "https://live.testing1.eduapp.example" :
                    "https://live.eduapp.example";
            }
        }
        public string roomHost
        {
            get => IsTesting ? UseT0 ? "https://room.testing.eduapp.example" : "https://room.testing1.eduapp.example" : "https://room.eduapp.example";
        }
        public string ServerTcpUrl
        {
            get
            {
                return "https://api.testing.eduapp.example" ;
            }
        }
        /// <summary>
        /// Base of the mistakes-book service, with its closing '/': callers append paths such as
        /// "API30/api/stu/mistake/list". It is the gateway of <see cref="Scripts.Application.Models.GlobalSettings"/>.
        /// </summary>
        public static string VASQK_HOST
        {
            get { return Scripts.Application.Models.GlobalSettings.HttpGatewayUrl.TrimEnd('/') + "/"; }
        }

        /// <summary>
        /// Base of the reading-quest service, without a closing '/': callers append
        /// DataDefine.v3 and the path. It is the gateway of the settings.
        /// </summary>
        public static string hetu_host
        {
            get { return Scripts.Application.Models.GlobalSettings.HttpGatewayUrl.TrimEnd('/'); }
        }

        /// <summary>
        /// Base of the live-question middle service, with its closing '/' (callers append
        /// "live-question/..."). It is the gateway of the settings.
        /// </summary>
        public string middleHost
        {
            get { return Scripts.Application.Models.GlobalSettings.HttpGatewayUrl.TrimEnd('/') + "/"; }
        }

        /// <summary>Error codes of the API's answers (errorCode after CommonResultHandler).</summary>
        public enum ErrorCode
        {
            SUCCEED = 0,
        }

        /// <summary>
        /// Course categories that the mistakes book asks the server about (sent as ccid/ccId).
        /// The server's numbers for them are not known here: the members keep their declaration
        /// order.
        /// </summary>
        public enum CourseCategoryType
        {
            Morton,
            ExamPaper,
        }

        /// <summary>The category of the course being learnt (the mistakes book picks its exam-paper variant by it).</summary>
        public CourseCategoryType CurrentCourseCategoryType { get; set; }

        public string CrmHost
        {
            get
            {
                return IsTesting ? UseT0 ? "https://crm.testing.eduapp.example" : "https://crm.testing1.eduapp.example" : "https://crm.eduapp.example";
            }
        }

        /// <summary>
        /// errorMsg, requestedData and errorCode are reset or overwritten by every
        /// CommonResultHandler call, and all requests on the one instance share them. A method must
        /// therefore read them before its next await, because another request finishing in between
        /// would replace them.
        /// </summary>
        public string errorMsg;

        public JsonData requestedData;

        string _token;

        /// <summary>
        /// Setting the token passes it to MultiCdnMgr, the HttpRequest common headers and the
        /// WebRequestTaskQueue headers, so it must be set before authenticated calls are made.
        /// X-User-Id is written only when the AppProxy proxy is already registered. A token set
        /// earlier leaves that header as it was until the token is set again.
        /// </summary>
        public string Token
        {
            get => _token;
            set
            {
                _token = value;
                MultiCdnMgr.Instance.AccessToken = _token;
                VeryFS.Framework.App.HttpRequest.Instance.SetCommonHeader("Authorization", _token);
                WebRequestTaskQueue.Instance.SetCommonHeader("Authorization", _token);
                var appProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                if (appProxy != null)
                {
                    WebRequestTaskQueue.Instance.SetCommonHeader("X-User-Id", appProxy.UserId.ToString());
                }
            }
        }

        public static string SanitizeUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return string.Empty;

            try
            {
                // 1) trim whitespace
                url = url.Trim();

                // 2) remove scheme (http:// or https://)
                url = System.Text.RegularExpressions.Regex.Replace(url, @"^\s*https?:\/\/", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // 2.5) if first segment is a hostname ending with eduapp.example, treat it as host and drop it
                int slashIdx = url.IndexOf('/');
                // Only the text before the first '/' is tested. "eduapp.example" itself and any of
                // its subdomains are dropped. A foreign host such as "cdn.other.com/x" is kept as
                // a path segment and reaches RemoveNumSeg as "/cdn.other.com/x".
                string firstSeg = slashIdx >= 0 ? url.Substring(0, slashIdx) : url;
                string rest = slashIdx >= 0 ? url.Substring(slashIdx) : string.Empty;
                if (!string.IsNullOrEmpty(firstSeg) && (firstSeg.EndsWith(".eduapp.example", StringComparison.OrdinalIgnoreCase) || firstSeg.Equals("eduapp.example", StringComparison.OrdinalIgnoreCase)))
                {
                    url = rest;
                }

                // 如果只有域名无路径，直接返回 ""
                if (string.IsNullOrEmpty(url))
                {
                    return string.Empty;
                }

                // 3) remove querystring
                int qi = url.IndexOf('?');
                // Only '?' is cut here; a '#' fragment without a query stays in the path.
                if (qi >= 0) url = url.Substring(0, qi);

                // 5) ensure path starts with '/'
                if (!string.IsNullOrEmpty(url) && url[0] != '/') url = "/" + url;

                // 6) drop numeric path segments
                url = RemoveNumSeg.Replace(url, string.Empty);

                // 7) merge consecutive slashes (保留首斜杠，其他 / 重复压缩为一个 /)
                url = System.Text.RegularExpressions.Regex.Replace(url, "/{2,}", "/");

                // 8) remove trailing slash (但根路径保持为 "/")
                if (url.Length > 1 && url.EndsWith("/")) url = url.Substring(0, url.Length - 1);

                // The happy path ends here; any exception raised by the steps above goes to the
                // fallback below.
                return url;
            }
            catch
            {
                // fallback: best-effort - but still ensure "/" insertion
                try
                {
                    // When this runs, url may already be partly rewritten by the steps that
                    // finished before the exception. Only the scheme, the query and the leading
                    // '/' are handled, and a second exception yields "".
                    string fallback = System.Text.RegularExpressions.Regex.Replace(url ?? string.Empty, @"^\s*https?:\/\/", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    int qi = fallback.IndexOf('?');
                    if (qi >= 0) fallback = fallback.Substring(0, qi);
                    if (!string.IsNullOrEmpty(fallback) && fallback[0] != '/') fallback = "/" + fallback;
                    return fallback;
                }
                catch { return string.Empty; }
            }
        }

        public bool IsRequestCanceled
        {
            get { return VeryFS.Framework.App.HttpRequest.Instance.IsRequestCanceled; }
        }

        const string OSS_TYPE_KEY = "OssType";
        string ossType;
        private const string secretKey = "<SECRET_KEY>";
        private const string TAG = "[WebAPI]";

        /// <summary>
        /// Samples about 10% of requests, because Random.Range(0, 1.0f) &lt;= 0.1 roughly one time
        /// in ten. context_rateValue sends that rate with the event so totals can be scaled back
        /// up. Every answer's HTTP status is kept in statusCode first (0 when none came).
        /// </summary>
        public static void WebApiSendSensorData(VeryFS.Framework.App.HttpRequest.RequestData requestData)
        {
            Instance.statusCode = (int)requestData.request.responseCode;
            float limitTime = 0.1f;
            // Unity's float Random.Range includes both bounds, so a draw of exactly 0.1 is sampled
            // too. Only about one call in ten gets past this check.
            if (UnityEngine.Random.Range(0, 1.0f) <= limitTime)
            {
                try
                {
                    Dictionary<string, object> properties = new Dictionary<string, object>();
                    // The subtraction assumes startTime was taken from the same
                    // realtimeSinceStartup clock, in seconds. For example, 0.2347 s elapsed
                    // becomes detail_value 234: milliseconds, truncated by the int cast.
                    double totalTime = UnityEngine.Time.realtimeSinceStartupAsDouble - requestData.startTime;
                    properties["url"] = SanitizeUrl(requestData.url);
                    properties["detail_value"] = (int)(totalTime * 1000);
                    properties["method"] = requestData.method;
                    properties["context_rateValue"] = limitTime;
                    properties["errorType"] = requestData.request.result;
                    properties["httpCode"] = requestData.request.responseCode;

                    // Only status 200 counts as success. Any other code, including other 2xx codes
                    // and 0 for no answer, is reported with elevel "error" and contentLength 0.
                    if (requestData.request != null && requestData.request.responseCode == 200)
                    {
                        // success
                        properties["elevel"] = "info";
                        properties["contentLength"] = requestData.response.Length;
                    }
                    else
                    {
                        properties["contentLength"] = 0;
                        properties["elevel"] = "error";
                    }

                    // Any exception from building or sending the event is logged and stays inside
                    // this block, so it does not reach the caller.
                    SensorsAnalytics.SensorsDataAPI.Track("app_net_info", properties);
                }
                catch (Exception e)
                {
                    Log.Error("WebApiSendSensorData: {0}", e.Message);
                }
            }
        }
        
        #region Login & User

        /// <summary>
        /// Posts phone and countryCode (default "86") as JSON to the login host with the default
        /// headers, and returns data.sessionId. It returns null when no response came, when the
        /// code is not 0, or when data or sessionId is absent.
        /// </summary>
        public async FSTask<string> GetVerifyCodeAsync(string phone, string countryCode = "86")
        {
            var strUrl = LoginPage.LoginHost + "/api/auth/get_code";

            JsonData postData = new JsonData();
            postData["phone"] = phone;
            postData["countryCode"] = countryCode;
            postData["type"] = "response";
            var strPostData = postData.ToJson();

            var headers = new HTTP.HTTPRequestHeadersContainer();
            var httpHeaders = GetDefaultHttpHeader();
            // The dictionary's entries are copied one by one because this CreateAsync overload
            // takes an HTTPRequestHeadersContainer rather than a dictionary.
            foreach (var header in httpHeaders)
            {
                headers.Add(header.Key, header.Value);
            }

            var req = await HTTP.HTTPRequest.CreateAsync(strUrl, HTTP.HTTPMethods.Post, strPostData, Encoding.UTF8,
                headers, "application/json");
            // An empty Item3 means there is no response text to read, so the method returns null
            // without touching errorCode.
            if (req.Item3.Count > 0)
            {
                CommonResultHandler(req.Item3[0].DataAsText, strUrl);
                if (errorCode != 0)
                {
                    return (null);
                }

                if (requestedData.ContainsKey("data"))
                {
                    JsonData data = requestedData["data"] as JsonData;
                    if (data.ContainsKey("sessionId"))
                    {
                        var sessionId = (string)data["sessionId"];
                        return (sessionId);
                    }
                }

                return (null);
            }

            return null;
        }

        /// <summary>
        /// Asks /api/greyCheck whether userId passes the check named by key, and returns
        /// data.enterFlag. Every failure path, including no response or no data, also returns
        /// false, so false covers both "not let in" and "could not tell".
        /// </summary>
        public async FSTask<bool> GetGreyCheck(long userId, string key)
        {
            var strUrl = $"{this.strHost}/api/greyCheck?userId={userId}&key={key}";
            var req = await HTTP.HTTPRequest.CreateAsync(strUrl, HTTP.HTTPMethods.Get,
                HttpRequest.Instance.GetCommonHeaders(),
                (req1, resp, err) => { });
            if (req.Item3.Count > 0)
            {
                CommonResultHandler(req.Item3[0].DataAsText, strUrl);
                if (errorCode != 0)
                {
                    HotLog.Error($" response grey user info error! code is {errorCode},err mes:{req.Item3[0].DataAsText}");
                    return (false);
                }

                if (requestedData.ContainsKey("data"))
                {
                    var data = requestedData["data"] as JsonData;
                    // The cast expects a JSON boolean under enterFlag; the result is used as the
                    // answer directly.
                    var enterFlag = (bool)data["enterFlag"];
                    return enterFlag;
                }
            }

            return false;
        }

        /// <summary>The headers every API request carries (a copy of the common ones).</summary>
        private Dictionary<string, string> GetDefaultHttpHeader()
        {
            return HttpRequest.Instance.GetCommonHeaders();
        }

        /// <summary>
        /// Variant of CommonResultHandler with a different key order. It tries "code" before
        /// "errCode" and "msg" before "errMsg", and a JSON null leaves the -1 and "" defaults in
        /// place. Both variants write the same shared fields, so use this one only for answers
        /// whose keys follow that order.
        /// </summary>
        private void CommonResultHandlerEx(string strResult, string url = "", bool log = false)
        {
            if (log)
                Debug.LogFormat("[HttpRequest ack] Url={0}, result={1}", url, strResult);
            // The defaults mean "failed": an empty answer, unparsable JSON or an answer with
            // neither key leaves errorCode at -1.
            errorCode = -1;
            errorMsg = "";
            try
            {
                if (!string.IsNullOrEmpty(strResult))
                {
                    requestedData = JsonMapper.ToObject(strResult);
                    if (requestedData.ContainsKey("code"))
                    {
                        if (requestedData["code"] != null)
                        {
                            errorCode = (int)requestedData["code"];
                        }
                    }
                    else if (requestedData.ContainsKey("errCode"))
                    {
                        if (requestedData["errCode"] != null)
                        {
                            errorCode = (int)requestedData["errCode"];
                        }
                    }

                    if (requestedData.ContainsKey("msg"))
                    {
                        if (requestedData["msg"] != null)
                        {
                            errorMsg = (string)requestedData["msg"];
                        }
                    }
                    else if (requestedData.ContainsKey("errMsg"))
                    {
                        if (requestedData["errMsg"] != null)
                        {
                            errorMsg = (string)requestedData["errMsg"];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                HotLog.Error($"WebAPI result handler {strResult} has e {e.Message}");
            }
        }

        /// <summary>
        /// 统一为错误码定义，使用code作为唯一的错误码定义字段
        /// </summary>
        /// <param name="strResult"></param>
        /// <param name="url"></param>
        /// <param name="log"></param>
        private void CommonResultHandler(string strResult, string url = "", bool log = false)
        {
            if (log)
                Debug.LogFormat("[HttpRequest ack] Url={0}, result={1}", url, strResult);
            // The -1 default makes every path that finds no code count as failure: an empty
            // strResult, an exception while parsing, or JSON without any of the four code keys.
            // requestedData is not cleared, so after an empty answer it still holds the previous
            // answer; callers read it only when errorCode is 0.
            errorCode = -1;
            errorMsg = "";
            try
            {
                if (!string.IsNullOrEmpty(strResult))
                {
                    requestedData = JsonMapper.ToObject(strResult);
                    // Key precedence is errCode, errcode, code, error_code, and only the first one
                    // present is read. For example, {"code":0,"errCode":5} gives 5. The cast needs
                    // an int value; a failed conversion is caught below and logged, which leaves
                    // errorCode at -1.
                    if (requestedData.ContainsKey("errCode"))
                        errorCode = (int)requestedData["errCode"];
                    else if (requestedData.ContainsKey("errcode"))
                        errorCode = (int)requestedData["errcode"];
                    else if (requestedData.ContainsKey("code"))
                        errorCode = (int)requestedData["code"];
                    else if (requestedData.ContainsKey("error_code"))
                        errorCode = (int)requestedData["error_code"];

                    // Message keys follow the same precedence. Only errMsg is checked for a JSON
                    // null before its cast.
                    if (requestedData.ContainsKey("errMsg"))
                        errorMsg = requestedData["errMsg"] == null ? "" : (string)requestedData["errMsg"];
                    else if (requestedData.ContainsKey("errmsg"))
                        errorMsg = (string)requestedData["errmsg"];
                    else if (requestedData.ContainsKey("message"))
                        errorMsg = (string)requestedData["message"];
                    else if (requestedData.ContainsKey("error_msg"))
                        errorMsg = (string)requestedData["error_msg"];
                }
            }
            catch (Exception e)
            {
                HotLog.Error($"WebAPI result handler {strResult} has e {e.Message}");
            }
        }

        /// <summary>
        /// Reads a response with <see cref="CommonResultHandler"/> and tells whether it succeeded
        /// (error code 0); a failure is logged with its URL. <paramref name="log"/> also logs
        /// every answer.
        /// </summary>
        private bool CheckError(string strResult, string url, bool log = false)
        {
            CommonResultHandler(strResult, url, log);
            if (errorCode != 0)
            {
                HotLog.Error($"{TAG} {url} failed: code {errorCode}, {errorMsg}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// GETs <paramref name="url"/> and copies the JSON answer into <paramref name="result"/>
        /// (it stays as it is when no JSON came), and into errorCode and requestedData as every
        /// request does. An answer whose "code" is not 0 is logged, unless
        /// <paramref name="ignoreDomainError"/> leaves it to the caller.
        /// </summary>
        private async FSTask ApiRequestGet(string url, JsonData result, Dictionary<string, string> extraHeader = null, bool ignoreDomainError = false)
        {
            string response = await VeryFS.Framework.App.HttpRequest.Instance.SendRequestWithHeaders(url, null, "GET", false,
                VeryFS.Framework.App.HttpRequest.DefaultContentType, false, -1, extraHeader);
            // CommonResultHandler fills the shared fields, and FillApiResult parses the same text
            // again into the caller's object. The two run independently, so the caller can read
            // either.
            CommonResultHandler(response, url);
            FillApiResult(url, response, result, ignoreDomainError);
        }

        /// <summary>
        /// POSTs the JSON text <paramref name="jsonData"/> to <paramref name="url"/> and copies the
        /// JSON answer into <paramref name="result"/>, as <see cref="ApiRequestGet"/> does.
        /// </summary>
        private async FSTask ApiRequestPost(string url, JsonData result, string jsonData, Dictionary<string, string> extraHeader = null, bool ignoreDomainError = false)
        {
            string response;
            // Without extra headers, the JSON text is sent as it is through SendRequest.
            if (extraHeader == null)
            {
                response = await VeryFS.Framework.App.HttpRequest.Instance.SendRequest(url, jsonData, "POST");
            }
            else
            {
                // SendRequestWithHeaders takes a JsonData body, so the text is parsed first.
                // jsonData must then be valid JSON, because a parse error here is not caught.
                // Empty text sends a null body.
                JsonData body = string.IsNullOrEmpty(jsonData) ? null : JsonMapper.ToObject(jsonData);
                response = await VeryFS.Framework.App.HttpRequest.Instance.SendRequestWithHeaders(url, body, "POST", false,
                    VeryFS.Framework.App.HttpRequest.DefaultContentType, false, -1, extraHeader);
            }
            CommonResultHandler(response, url);
            FillApiResult(url, response, result, ignoreDomainError);
        }

        /// <summary>POSTs the JSON text without the modal wait and without reading the answer.</summary>
        private async FSTask ApiRequestPostNoWait(string url, string jsonData)
        {
            await VeryFS.Framework.App.HttpRequest.Instance.SendRequest(url, jsonData, "POST", true,
                VeryFS.Framework.App.HttpRequest.DefaultContentType, false, -1, MsgBoxType.None);
        }

        /// <summary>
        /// Merges the answer into the caller-owned result. An array answer makes result an array
        /// and adds each item. An object answer copies its keys over the existing ones. Any other
        /// JSON value, such as a number or a string, is ignored. Nothing happens for an empty
        /// response or a null result, and text that is not JSON is logged. The code check runs only
        /// for object answers with an int code: {"code":3} logs "failed: code 3" unless
        /// ignoreDomainError is set.
        /// </summary>
        private static void FillApiResult(string url, string response, JsonData result, bool ignoreDomainError)
        {
            if (string.IsNullOrEmpty(response) || result == null)
            {
                return;
            }
            JsonData answer;
            try
            {
                answer = JsonMapper.ToObject(response);
            }
            catch (Exception e)
            {
                HotLog.Error($"{TAG} {url} answered no JSON: {e.Message}");
                return;
            }
            if (answer == null)
            {
                return;
            }
            if (answer.IsArray)
            {
                result.SetJsonType(JsonType.Array);
                foreach (JsonData item in answer)
                {
                    result.Add(item);
                }
                return;
            }
            if (!answer.IsObject)
            {
                return;
            }
            foreach (string key in answer.Keys)
            {
                result[key] = answer[key];
            }
            if (!ignoreDomainError && answer.ContainsKey("code") && answer["code"] != null && answer["code"].IsInt && (int)answer["code"] != 0)
            {
                HotLog.Error($"{TAG} {url} failed: code {(int)answer["code"]}");
            }
        }
        #endregion

        #region homework and learning
        /// <summary>
        /// 请求学科信息
        /// <param name="userId"></param>
        /// </summary>
        public async FSTask<JsonData> RequestSubjectsDataAsync(long userId)
        {
            string url = "";
            if (AppProxy.Source == AppSourceEnum.PanDaBao && !AppProxy.KidsContent) url = $"{this.strHost}/api/course/learning/subject?xstudentId={userId}";
            else url = $"{this.strHost}/api/course/learning/subject";
            HTTP.HTTPResponse resp = await HttpRequest.Instance.SendRequestAsync(url, HTTP.HTTPMethods.Get, null);
            if (resp != null)
            {
                CommonResultHandler(resp.DataAsText, url);
                if (errorCode == 0)
                {
                    return requestedData["data"] as JsonData;
                }
            }
            else
            {
                HotLog.Error($"{nameof(RequestSubjectsDataAsync)} failed!");
            }

            return default;
        }

        /// <summary>
        /// 请求课程单元信息
        /// <param name="userId"></param>
        /// <param name="subjectIds"></param>
        /// </summary>
        public async FSTask<JsonData> RequestClassesDataAsync(long userId, string subjectIds)
        {
            // subjectIds goes into the query exactly as given; for example, "1,2" gives
            // subjectIds=1,2.
            var url = $"{this.strHost}/api/course/learning/course?subjectIds={subjectIds}";

            var req = await HTTP.HTTPRequest.CreateAsync(new Uri(url), HTTP.HTTPMethods.Get,
                HttpRequest.Instance.GetCommonHeaders());
            if (req.Item3.Count > 0)
            {
                CommonResultHandler(req.Item3[0].DataAsText, url);
                if (errorCode == 0)
                {
                    return requestedData["data"] as JsonData;
                }

                return default;
            }

            return default;
        }

        /// <summary>
        /// 请求课程单元信息
        /// <param name="userId"></param>
        /// <param name="subjectId"></param>
        /// <param name="courseId"></param>
        /// <param name="courseCategoryId"></param>
        /// </summary>
        public async FSTask<JsonData> RequestCourseUnitDataAsync(long userId, int subjectId, int courseId, int courseCategoryId)
        {
            // Returns the data of the unit detail for the given subject, course and category. It
            // returns null when no response came or the code is not 0.
            var url = $"{this.strHost}/api/course/introduce/course/unit/detail?subjectId={subjectId}&&courseId={courseId}&&courseCategoryId={courseCategoryId}";
            var req = await HTTP.HTTPRequest.CreateAsync(new Uri(url), HTTP.HTTPMethods.Get,
                HttpRequest.Instance.GetCommonHeaders());
            if (req.Item3.Count > 0)
            {
                CommonResultHandler(req.Item3[0].DataAsText, url);
                if (errorCode == 0)
                {
                    return requestedData["data"] as JsonData;
                }

                return default;
            }

            return default;
        }

        /// <summary>
        /// 获取作品信息
        /// </summary>
        /// <returns></returns>
        public async FSTask<JsonData> RequestHomeworksByFilterAsync(long userId, int unitId)
        {
            // page=1&size=1000 asks for one page of up to 1000 works, so only the first 1000 for
            // the unit can come back.
            var strUrl = this.strHost + $"/api/homeworks?userId={userId}&unitId={unitId}&page=1&size=1000";
            var req = await HTTP.HTTPRequest.CreateAsync(strUrl, HTTP.HTTPMethods.Get,
                HttpRequest.Instance.GetCommonHeaders(),
                (req1, resp, err) => { });
            if (req.Item3.Count > 0)
            {
                CommonResultHandler(req.Item3[0].DataAsText, strUrl);
                if (errorCode != 0)
                {
                    return null;
                }

                if (requestedData.ContainsKey("data"))
                {
                    var data = requestedData["data"] as JsonData;

                    return data;
                }
            }

            return null;
        }

        public async FSTask<JsonData> GetWorkData(long userId, string workId)
        {
            var strUrl = this.strHost + $"/api/homeworks/{workId}";
            // The PanDaBao case outside KidsContent appends xstudentId, the same rule as in
            // RequestSubjectsDataAsync and RequestChaptersDataAsync.
            if (AppProxy.Source == AppSourceEnum.PanDaBao && !AppProxy.KidsContent) strUrl = this.strHost + $"/api/homeworks/{workId}?xstudentId={userId}";

            var req = await HTTP.HTTPRequest.CreateAsync(strUrl, HTTP.HTTPMethods.Get,
                HttpRequest.Instance.GetCommonHeaders(),
                (req1, resp, err) => { });
            if (req.Item3.Count > 0)
            {
                CommonResultHandler(req.Item3[0].DataAsText, strUrl);
                if (errorCode != 0)
                {
                    return null;
                }

                if (requestedData.ContainsKey("data"))
                {
                    var data = requestedData["data"] as JsonData;

                    return data;
                }
            }

            return null;
        }

        #region AIP图片手部识别接口
        /// <summary>
        /// Sends a base64 image as JSON to the PyApiHost recognition path and returns the words
        /// text of the first entry of data.words_result. It returns null when no response came,
        /// when the code is not 0, or when data is absent.
        /// </summary>
        public async FSTask<string> PostHandDetect(string base64Img, int timeout = -1)
        {
            var url = $"{this.PyApiHost}/hit/aip/optical/char/recognition";
            var postData = new JsonData();
            postData["image"] = base64Img;
            var postJson = postData.ToJson();

            var headers = new List<KeyValuePair<string, string>>();
            // X-TASK-ID carries the current Unix time in milliseconds, so two calls in the same
            // millisecond send the same value.
            headers.Add(new KeyValuePair<string, string>("X-TASK-ID",$"{DateTimeOffset.Now.ToUnixTimeMilliseconds()}"));// 占位

            var task = HttpRequest.Instance.SendRequestAsync(url, HTTP.HTTPMethods.Post, headers, postJson, "application/json", timeout);

            var req = await task;
            if (req == null)
                return null;

            if (req != null)
            {
                string json = req.DataAsText;
                CommonResultHandler(json, url);

                if (errorCode == 0)
                {
                    if (requestedData.ContainsKey("data") && requestedData["data"] is JsonData data)
                    {
                        return data["words_result"]?[0]?["words"]?.ToString();
                    }
                    else return null;
                }
                else return null;
            }
            else return null;
        }
        #endregion

        /// <summary>
        /// 请求章节信息
        /// <param name="userId"></param>
        /// <param name="unitId"></param>
        /// <param name="subjectId"></param>
        /// <param name="courseCategoryId"></param>
        /// </summary>
        public async FSTask<JsonData> RequestChaptersDataAsync(long userId, int unitId, int subjectId, int courseCategoryId)
        {
            string url = "";
            // Returns the chapter list for a unit, following the same xstudentId rule as the other
            // learning calls.
            if (AppProxy.Source == AppSourceEnum.PanDaBao && !AppProxy.KidsContent) url = $"{this.strHost}/api/course/learning/chapter?unitId={unitId}&subjectId={subjectId}&&courseCategoryId={courseCategoryId}&&xstudentId={userId}";
            else url = $"{this.strHost}/api/course/learning/chapter?unitId={unitId}&subjectId={subjectId}&&courseCategoryId={courseCategoryId}";

            var req = await HTTP.HTTPRequest.CreateAsync(new Uri(url), HTTP.HTTPMethods.Get,
                HttpRequest.Instance.GetCommonHeaders());
            if (req.Item3.Count > 0)
            {
                CommonResultHandler(req.Item3[0].DataAsText, url);
                if (errorCode == 0)
                {
                    return requestedData["data"] as JsonData;
                }

                return default;
            }

            return default;
        }

        /// <summary>
        /// 获取当前单元学习进度
        ///   /course/{courseId}/unit/{unitId}
        /// </summary>
        public async FSTask<JsonData> RequestUnitLearningProgress(long userId, int courseId, int unitId, int courseCategoryId)
        {
            // courseId and unitId are path segments, while userId and courseCategoryId go in the
            // query. For example, courseId 3 and unitId 7 give
            // /api/course/3/unit/7?userId=…&courseCategoryId=….
            var strUrl = this.strHost + $"/api/course/{courseId}/unit/{unitId}?userId={userId}&courseCategoryId={courseCategoryId}";
            var req = await HTTP.HTTPRequest.CreateAsync(strUrl, HTTP.HTTPMethods.Get,
                HttpRequest.Instance.GetCommonHeaders());
            if (req.Item3.Count > 0)
            {
                CommonResultHandler(req.Item3[0].DataAsText, strUrl);
                if (errorCode != 0)
                {
                    return null;
                }

                if (requestedData.ContainsKey("data"))
                {
                    var data = requestedData["data"] as JsonData;

                    return data;
                }
            }

            return null;
        }
        
        /// <summary>
        ///  持久化拉取作品
        /// </summary>
        public async FSTask<JsonData> RequestLastCommitHomework(long userId, int subjectId, int unitId, int projectId , int type)
        {
            string url = "";
            // In the PanDaBao case outside KidsContent, project_id is appended; otherwise
            // projectId is not sent.
            if (AppProxy.Source == AppSourceEnum.PanDaBao && !AppProxy.KidsContent) url = this.strHost + $"/api/homeworks/continue?userId={userId}&subjectId={subjectId}&&unitId={unitId}&&project_id={projectId}";
            else url = this.strHost + $"/api/homeworks/continue?userId={userId}&subjectId={subjectId}&&unitId={unitId}";

            var req = await HTTP.HTTPRequest.CreateAsync(url, HTTP.HTTPMethods.Get);
            if (req.Item3.Count > 0)
            {
                CommonResultHandler(req.Item3[0].DataAsText, url);
                if (errorCode != 0)
                {
                    return null;
                }

                if (requestedData.ContainsKey("data"))
                {
                    var data = requestedData["data"] as JsonData;

                    return data;
                }
            }

            return null;
        }

        /// <summary>
        /// 提交SCB进度数据
        /// </summary>
        /// <param name="postData"></param>
        /// <returns></returns>
        public async FSTask<JsonData> PostLearningProgress(JsonData postData)
        {
            var strUrl = this.strHost + $"/api/course/learning/progress";
            var headers = HttpRequest.Instance.GetCommonHeaders();
            headers["X-TASK-ID"] = $"{DateTimeOffset.Now.ToUnixTimeMilliseconds()}";// 占位，将会被HTTP队列更正
            // Goes through WebRequestTaskQueue rather than a direct request. The task is named
            // "POST_" + url and given cacheable false and multithread true. The queue's result is
            // read the same way as CreateAsync's, with the responses in Item3.
            var req = await WebRequestTaskQueue.Instance.AddHttpTask(
                $"POST_{strUrl}", strUrl, HTTP.HTTPMethods.Post, headers, 
                body: postData.ToJson(), cacheable: false, multithread: true 
            );
            if (req.Item3.Count > 0)
            {
                CommonResultHandler(req.Item3[0].DataAsText, strUrl);
                if (errorCode != 0)
                {
                    return null;
                }

                if (requestedData.ContainsKey("data"))
                {
                    var data = requestedData["data"] as JsonData;

                    return data;
                }
            }

            return null;
        }

        /// <summary>
        /// 提交作品
        /// </summary>
        /// <returns></returns>
        public async FSTask<JsonData> PostHomework(JsonData bodyData)
        {
            var strUrl = this.strHost + $"/api/homeworks";
            var headers = HttpRequest.Instance.GetCommonHeaders();
            headers["X-TASK-ID"] = $"{DateTimeOffset.Now.ToUnixTimeMilliseconds()}";// 占位，将会被HTTP队列更正
            // Same queued POST as PostLearningProgress, so every homework post uses the task name
            // "POST_" + url. How equal names are treated is up to WebRequestTaskQueue.
            var req = await WebRequestTaskQueue.Instance.AddHttpTask(
                $"POST_{strUrl}", strUrl, HTTP.HTTPMethods.Post, headers, 
                body: bodyData.ToJson(), cacheable: false, multithread: true 
            );
            if (req.Item3.Count > 0)
            {
                CommonResultHandler(req.Item3[0].DataAsText, strUrl);
                if (errorCode != 0)
                {
                    return null;
                }

                if (requestedData.ContainsKey("data"))
                {
                    var data = requestedData["data"] as JsonData;

                    return data;
                }
            }

            return null;
        }
        #endregion

        #region 考试

        public async FSTask<JsonData> GetExamHistory(long userId, int externalId)
        {
            // Returns the exam records for the user under externalId, or null when no response
            // came or the code is not 0.
            var strUrl = this.strHost + $"/api/exams?userId={userId}&externalId={externalId}";

            var req = await HTTP.HTTPRequest.CreateAsync(strUrl, HTTP.HTTPMethods.Get,
                HttpRequest.Instance.GetCommonHeaders());
            if (req.Item3.Count > 0)
            {
                CommonResultHandler(req.Item3[0].DataAsText, strUrl);
                if (errorCode != 0)
                {
                    return null;
                }

                if (requestedData.ContainsKey("data"))
                {
                    var data = requestedData["data"] as JsonData;

                    return data;
                }
            }

            return null;
        }

        public async FSTask<JsonData> PostExamAnswer(JsonData bodyData)
        {
            var strUrl = this.strHost + "/api/exams";
            var headers = HttpRequest.Instance.GetCommonHeaders();
            headers["X-TASK-ID"] = $"{DateTimeOffset.Now.ToUnixTimeMilliseconds()}";// 占位，将会被HTTP队列更正
            // Exam answers take the same queued POST path as homework, under the task name "POST_"
            // + this URL.
            var req = await WebRequestTaskQueue.Instance.AddHttpTask(
                $"POST_{strUrl}", strUrl, HTTP.HTTPMethods.Post, headers, 
                body: bodyData.ToJson(), cacheable: false, multithread: true 
            );
            if (req.Item3.Count > 0)
            {
                CommonResultHandler(req.Item3[0].DataAsText, strUrl);
                if (errorCode != 0)
                {
                    return null;
                }

                if (requestedData.ContainsKey("data"))
                {
                    var data = requestedData["data"] as JsonData;

                    return data;
                }
            }

            return null;
        }

        #endregion

        #region UserInfo

        public async FSTask<JsonData> RequestOfficalAvatarListAsync(long userId)
        {
            var url = $"{this.strHost}/api/users/avatars";
            // Uses SendRequestAsync. A null response is logged and gives null; a non-zero code
            // gives null without a log.
            var resp = await HttpRequest.Instance.SendRequestAsync(url, HTTP.HTTPMethods.Get, null);
            if (resp != null)
            {
                CommonResultHandler(resp.DataAsText, url);
                if (errorCode == 0)
                {
                    return requestedData["data"] as JsonData;
                }
            }
            else
            {
                HotLog.Error($"{nameof(RequestOfficalAvatarListAsync)} failed!");
            }

            return null;
        }
        
        /// <summary>
        /// 修改用户个人资料接口
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="bodyData"></param>
        /// <returns></returns>
        public async FSTask<JsonData> RequestUpdateUserInfoAsync(long userId, JsonData bodyData)
        {
            var url = $"{this.strHost}/api/users/{userId}";
            // PUTs bodyData as JSON to /api/users/{userId} and returns data. As with the avatar
            // list, only a missing response is logged.
            var resp = await HttpRequest.Instance.SendRequestAsync(url, HTTP.HTTPMethods.Put, bodyData.ToJson());
            if (resp != null)
            {
                CommonResultHandler(resp.DataAsText, url);
                if (errorCode == 0)
                {
                    return requestedData["data"] as JsonData;
                }
            }
            else
            {
                HotLog.Error($"{nameof(RequestUpdateUserInfoAsync)} failed!");
            }

            return null;
        }

        /// <summary>
        /// 获取oss的token
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="bucketName"></param>
        /// <returns></returns>
        public async FSTask<JsonData> RequestOSSToken(long userId, string bucketName)
        {
            // A negative userId returns null without sending anything. UploadToOssBySDK passes an
            // empty bucketName, which sends "bucketName=" with no value.
            if (userId < 0)
            {
                return default;
            }
            string strUrl = this.strHost + "/api/oss" + $@"?userId={userId}&bucketName={bucketName}";
            var req = await HTTP.HTTPRequest.CreateAsync(strUrl, HTTP.HTTPMethods.Get,
                HttpRequest.Instance.GetCommonHeaders());
            if (req.Item3.Count > 0)
            {
                CommonResultHandler(req.Item3[0].DataAsText, strUrl);
                if (errorCode != 0)
                {
                    return null;
                }

                if (requestedData.ContainsKey("data"))
                {
                    var data = requestedData["data"] as JsonData;

                    return data;
                }
            }

            return null;
        }

        // 用于兼容以前的长链头像
        public static string AddHttpPrefix(string url)
        {
            if (!url.StartsWith("http:") && !url.StartsWith("https:"))
                return "https:" + url;
            else
                return url;
        }

        public static string AddHttpPrefixWithResize(string url, int resizeWidth, int resizeHeight)
        {
            string originUrl = AddHttpPrefix(url);
            return string.Format(@"{0}?x-oss-process=image/resize,w_{1},h_{2}", originUrl, resizeWidth, resizeHeight);
        }

        public void LoadImage(string url, Action<Texture2D> callback)
        {
            // AddHttpPrefix runs first, so protocol-relative URLs load too. LoadType.Texture asks
            // WwwLoader for a texture download, which the DownloadHandlerTexture cast below relies
            // on.
            WwwLoader.StartLoad(AddHttpPrefix(url),
                (isOk, obj) =>
                {
                    // The callback runs inside the using block, so the request is disposed only
                    // after the callback returns. A failed load, where isOk is false or no request
                    // came back, passes null.
                    using (UnityEngine.Networking.UnityWebRequest www = (UnityEngine.Networking.UnityWebRequest)obj)
                    {
                        Texture2D texture = (isOk && www != null)
                            ? ((UnityEngine.Networking.DownloadHandlerTexture)www.downloadHandler).texture
                            : null;

                        callback?.Invoke(texture);
                    }
                }, 0, WwwLoader.LoadType.Texture);
        }

        /// <summary>
        /// 检查素材版本更新，用于素材板块的初始化
        /// </summary>
        /// <returns></returns>
        public async FSTask<JsonData> GetMaterialVersion(JsonData body)
        {
            string url = this.strHost + "/api/sceneEditor/version";
            // This overload takes the body before the callback and the headers. It returns data,
            // or null when no response came or the code is not 0.
            var req = await HTTP.HTTPRequest.CreateAsync(
                url, HTTP.HTTPMethods.Post, body.ToJson(), (req1, res, err) => { },
                HttpRequest.Instance.GetCommonHeaders());
            if (req.Item3.Count > 0)
            {
                CommonResultHandler(req.Item3[0].DataAsText, url);
                if (errorCode != 0)
                {
                    return null;
                }

                if (requestedData.ContainsKey("data"))
                {
                    var data = requestedData["data"] as JsonData;

                    return data;
                }
            }

            return null;
        }
        #endregion

        #region OSS_Upload
        // use aliyun Unity SDK
        private bool UseAliyun
        {
            get
            {
                // ossType caches the choice. The first read takes PlayerPrefs' OssType, or
                // "Aliyun" when the key is absent, and later reads use the cache. Any stored value
                // other than "Aliyun" reads as false.
                if (string.IsNullOrEmpty(ossType))
                {
                    if (PlayerPrefs.HasKey(OSS_TYPE_KEY))
                    {
                        ossType = PlayerPrefs.GetString(OSS_TYPE_KEY, "Aliyun");
                    }
                    else
                    {
                        ossType = "Aliyun";
                    }
                }

                return ossType == "Aliyun";
            }
            set
            {
                // The setter writes "Aliyun" or "Tencent" to PlayerPrefs as well as the cache, so
                // the choice persists across launches.
                ossType = value ? "Aliyun" : "Tencent";
                PlayerPrefs.SetString(OSS_TYPE_KEY, ossType);
            }
        }
        /// <summary>
        /// 上传oss资源
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="fileExt">后缀, .png, .jpg, .mp3等</param>
        /// <param name="destDir">指定上传目录, 空=="/appUploads"</param>
        public async FSTask<string> UploadToOss(long userId, byte[] uploadData, string fileExt, string destDir = "/appUploads",
            MultiCdnUpload.SceneId sceneId = MultiCdnUpload.SceneId.None,
            System.Action<string> progressCallback = null, System.Action<string> failCallback = null, string fileName = "")
        {
            // Extensions are matched exactly, dot and case included. ".png" passes, while ".PNG"
            // or "png" calls failCallback with "file type error" and returns "".
            string[] exts = { ".aac", ".gif", ".flv", ".mp3", ".mp4", ".wav", ".wmv", ".bmp", ".jpg", ".jpeg", ".png", ".zip", ".dll", ".obj", ".dae", ".unity3d", ".assetbundle", ".mp3", ".wav", ".mp4", ".avi", ".sb3"};
            if (System.Array.IndexOf(exts, fileExt) < 0)
            {
                failCallback?.Invoke("file type error");
                return "";
            }
            string url = "";
            // The route is chosen in this order: the multi-CDN uploader when it is enabled for
            // strHost and has a config for sceneId, otherwise the SDK path chosen by UseAliyun.
            // progressCallback and failCallback reach only the multi-CDN route; the SDK routes
            // report failure by returning "".
            if (MultiCdnMgr.Instance.IsEnableMultiCdn(this.strHost)
                && MultiCdnMgr.Instance.HasMultiCdnConfig(sceneId))
            {
                url = await MultiCdnMgr.Instance.UploadAsync(uploadData, fileExt, destDir, sceneId, progressCallback, failCallback, fileName);
            }
            else if (UseAliyun)
            {
                url = await UploadToOssBySDK(userId, uploadData, fileExt, destDir, fileName);
            }
            else
            {
                url = await UploadToTencentOssBySDK(userId, uploadData, fileExt, destDir, fileName);
            }
            return url;
        }
        
        /// <summary>
        /// Loop that fetches a token and then uploads. A pass may request an OSS token giving the
        /// bucket, endpoint, URL, temp path, expiry and credentials, and build an OssAliYun client
        /// from it; then it calls TryUploadToOss. A success returns its result, and a retryable
        /// error adjusts state and waits 1 s. A non-retryable error is logged and ends the loop,
        /// and "" means failure. destDir is replaced by the token's tmpFilePath whenever a token
        /// arrives.
        /// </summary>
        private async FSTask<string> UploadToOssBySDK(long userId, byte[] uploadData, string fileExt, string destDir = "/appUploads",
            string fileName = "", MultiCdnUpload.SceneId sceneId = MultiCdnUpload.SceneId.None)
        {
            short step = 0; // 0: get token, 1: upload
            uint attempts = 10;
            long exptime = -1;
            string ossBucketName = null;
            string ossEndPoint = null;
            string ossURL = null;
            string uploadDir = destDir;// '/'开头是全路径，不是以'/'开头按母cdn规则，拼上environment和userId
            OssAliYun aliYun = null;

            // Pre-decrementing from 10 gives at most 9 passes, and a failed token request still
            // uses one of them.
            while (--attempts > 0)
            {
                // props is rebuilt on each pass with clientVersion and the start time; after a
                // token it also gets fileName and fileUrl. It is handed to TryUploadToOss.
                Dictionary<string, object> props = new Dictionary<string, object>();//需要传值到网关的headers作为更多信息
                props["clientVersion"] = HttpRequest.Instance.GetCommonHeader("HT_CLIENT_VERSION");
                props["startTime"] = TimeUtil.GetTimestampMillisecond();
                //1. get token
                if (step == 0
                    || (exptime > 0 && System.DateTime.UtcNow.ToUnixTime() > exptime - MultiCdnTokenMaintainer.TokenExpireTimeMS)
                    )//token过期和未获得成功，都需要重新请求token
                {
                    var tokenRes = await RequestOSSToken(userId, "");
                    if (tokenRes != null)
                    {
                        ossBucketName = tokenRes["bucketName"].ToString();
                        ossEndPoint = tokenRes["endpoint"].ToString();
                        ossURL = tokenRes["url"].ToString();
                        uploadDir = tokenRes["tmpFilePath"].ToString();//ali提前budai了路径，这里覆盖为ali需要的路径
                        // expiration is read as absolute Unix seconds and turned into a deadline
                        // on the ToUnixTime clock. For example, 600 s remaining adds 600 × 1000 =
                        // 600000 to DateTime.UtcNow.ToUnixTime(). A non-numeric expiration sets
                        // -1, which turns the expiry clause above off.
                        if (Int64.TryParse(tokenRes["expiration"].ToString(), out exptime))
                        {
                            exptime = (exptime - DateTimeOffset.Now.ToUnixTimeSeconds()) * 1000 + System.DateTime.UtcNow.ToUnixTime();
                        }
                        else
                        {
                            exptime = -1;
                        }
                        aliYun = new OssAliYun(new StorCredInfo()
                        {
                            ak = tokenRes["accessKeyId"].ToString(),
                            sk = tokenRes["accessKeySecret"].ToString(),
                            stk = tokenRes["securityToken"].ToString(),
                            exptime = exptime,

                        }, tokenRes["endpoint"].ToString(), tokenRes["bucketName"].ToString());
                        props["fileName"] = tokenRes["fileName"].ToString();
                        props["fileUrl"] = tokenRes["url"].ToString();
                    }
                    else
                    {
                        exptime = -1;
                        // continue skips the 1000 ms delay at the end of the loop, so a failed
                        // token request is retried at once.
                        continue;
                    }
                }
                //2. upload
                var result = await TryUploadToOss(userId, uploadData, uploadDir, fileName, step, props, ossBucketName, ossEndPoint, ossURL, aliYun);
                if (result.IsNoErr())//基本上解析错误了，不走重试机制
                {
                    return result;
                }
                else if (result.IsNeedRetry())
                {
                    // Errors are tested as bit flags in the order TokenExpired, NoToken,
                    // ESC_FAILED, and only the first flag that matches is acted on.
                    if ((result.GetErr() & EUploadError.TokenExpired) != 0)
                    {
                        exptime = -1;
                    }
                    else if ((result.GetErr() & EUploadError.NoToken) != 0)
                    {
                        step = 0;
                    }
                    else if ((result.GetErr() & EUploadError.ESC_FAILED) != 0)
                    {
                        UploadLog(result, ossBucketName, ossEndPoint, sceneId, fileExt, true);
                        // This wait is (10 * 60 * 1000) * 10 = 6,000,000 ms. Resetting attempts to
                        // 10 afterwards lets this case keep the loop going beyond the usual 9
                        // passes.
                        await FSTask.Delay((int)(10 * 60 * 1000) * 10);
                        attempts = 10;
                    }
                }
                else
                {
                    // The failed result is logged as msg with the bucket, endpoint, scene and
                    // extension; leaving the loop returns "".
                    UploadLog(result, ossBucketName, ossEndPoint, sceneId, fileExt, true);
                    break;
                }
                await FSTask.Delay(1000);//OSS_UPLOAD_RETRY_INTERVAL
            }
            return ""; //走到这里说明失败了，通过埋点提交关键信息，收集问题
        }
        
        /// <summary>
        /// The Tencent path of <see cref="UploadToOss"/>: the same token-and-retry loop as
        /// <see cref="UploadToOssBySDK"/>, whose attempts go to Tencent's storage while the saved
        /// OSS type is not Aliyun (<see cref="UseAliyun"/>).
        /// </summary>
        private FSTask<string> UploadToTencentOssBySDK(long userId, byte[] uploadData, string fileExt, string destDir = "/appUploads",
            string fileName = "")
        {
            return UploadToOssBySDK(userId, uploadData, fileExt, destDir, fileName);
        }

        /// <summary>
        /// Writes one line with the bucket and endpoint joined by '.', so bucket "b" and endpoint
        /// "e" give "url=b.e". isError chooses Log.Error over Log.Info.
        /// </summary>
        private void UploadLog(string msg, string buketName, string endPoint, MultiCdnUpload.SceneId sceneId, string fileExt, bool isError = false)
        {
            if (isError)
            {
                Log.Error($"[MultiUpload] error={msg} url={buketName}.{endPoint} sceneId={sceneId}, fileExt{fileExt}");
            }
            else
            {
                Log.Info($"[MultiUpload] info={msg} url={buketName}.{endPoint} sceneId={sceneId}, fileExt{fileExt}");
            }
        }
        #endregion

        /// <summary>
        /// 请求课程学习模板
        /// </summary>
        public async FSTask<JsonData> RequestCourseTemplateList(long userId, int subjectId, int[] courseCategaryIds)
        {
            // string.Join makes a comma list, so {1, 3} gives "1,3". An empty array sends
            // "courseCategories=" with no value.
            var categoryStr = string.Join(',', courseCategaryIds);
            var url = $"{this.strHost}/api/course/template/list/subject/{subjectId}?courseCategories={categoryStr}&userId={userId}";

            var req = await HTTP.HTTPRequest.CreateAsync(new Uri(url), HTTP.HTTPMethods.Get,
                HttpRequest.Instance.GetCommonHeaders());
            if (req.Item3.Count > 0)
            {
                CommonResultHandler(req.Item3[0].DataAsText, url);
                if (errorCode == 0)
                {
                    return requestedData["data"] as JsonData;
                }

                return default;
            }

            return default;
        }
    }
}
