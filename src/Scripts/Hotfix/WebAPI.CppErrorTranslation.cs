/*
 * Sends the HTTP requests for one part of the WebAPI class. These cover main-board resources with
 * a fallback to default dropdown options, C++ error and prompt translation, and IM and live-room
 * configuration. The plain calls go through HttpRequest.Instance.SendRequest and hand the raw
 * reply to CommonResultHandler; only GetMainBoardResourcesAsync also returns it. The two
 * translation overloads build their own UnityWebRequest and poll it every 300 ms. They return
 * errorCode -2 directly on cancellation and -1 on timeout, and pass other outcomes to
 * ParseErrorTranslateData with -2 or -1. Hosts come from strHost, PyApiHost, IMHost and
 * LiveRoomHost.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LitJson;
using Newtonsoft.Json;
using Scripts.Application;
using ScratchIDE.Proxy;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using Task = System.Threading.Tasks.Task;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {

        /// <summary>
        /// 获取主板资源（在线AI模型列表等）
        /// </summary>
        /// <param name="boardName">主板名称</param>
        /// <returns></returns>
        public async FSTask<string> GetMainBoardResourcesAsync(string boardName)
        {
            // The board name is inserted as given as the last path segment of the resource URL.
            string url = $"{strHost}/einstein-logic/gwpub/v1/content/getNewestPublished/mainBoardResources/{boardName}";
            // The (JsonData)null cast is needed so that the null body picks the JsonData overload
            // of SendRequest.
            string result = await HttpRequest.Instance.SendRequest(url, (JsonData)null, "GET", false);
            // The string is returned unchanged whatever CommonResultHandler does with it, so
            // callers get the raw text even on an error reply.
            CommonResultHandler(result, url);
            return result;
        }

        /// <summary>
        /// 获取在线AI模型列表并缓存到扩展管理器
        /// </summary>
        /// <param name="boardName">主板名称（对话式AI/卡牌式AI/视觉式AI）</param>
        public async FSTask FetchAndCacheOnlineDropdownOptions(string boardName)
        {
            try
            {
                string json = await GetMainBoardResourcesAsync(boardName);
                // Reads the instance's errorCode after the await and accepts both 0 and 200 as
                // success. A non-empty body with errorCode 500, for example, still falls through
                // to the defaults.
                if ((errorCode == 0 || errorCode == 200) && !string.IsNullOrEmpty(json))
                {
                    ExtensionManager.ParseOnlineDropdownOptionsFromJson(json, boardName);
                    // This return is what keeps the fallback at the end of the method from also
                    // running after a successful parse.
                    return;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged as a warning, not rethrown, so control goes on to the
                // fallback.
                Debug.LogWarning($"[WebAPI] FetchAndCacheOnlineDropdownOptions({boardName}) failed: {ex.Message}, falling back to defaults.");
            }
            // Reached on a code other than 0 or 200, an empty body or any exception, so the caller
            // sees the same completion in every case.
            ExtensionManager.FetchOnlineDropdownOptions(boardName);
        }

        #region 大模型相关

        /// <summary>
        /// 翻译错误码内容
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="token"></param>
        /// <param name="userCode"></param>
        /// <param name="errorInfo"></param>
        /// <param name="answer"></param>
        /// <param name="timeOut"></param>
        /// <param name="retryCount"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>

        public async FSTask<CppErrorRequestData> PostCppErrorTranslateData(long userId, string token, string userCode, string errorInfo, string answer, int timeOut = 30, int retryCount = 1, CancellationToken cancellationToken = default)
        {
            // Only assigned a body just before returning it, so the cancellation and final returns
            // always parse an empty string.
            string resultText = string.Empty;
            string url = $"{PyApiHost}/third-proxy-service/v1/uauth/gwpub/cpp/error/interpret";
            try
            {
                // The body is built once and sent unchanged on every attempt.
                JsonData data = new JsonData();
                data["code"] = userCode;
                data["errorInfo"] = errorInfo;
                data["answer"] = answer;
                data["userId"] = userId;
                // Each iteration is one attempt, and only a non-Success result reaches the next
                // one, because success, timeout and cancellation all return. With the default
                // retryCount of 1 there is no retry. With 0 or less the loop is skipped and an
                // empty string is parsed with -1.
                for (int i = 0; i < retryCount; i++)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return ParseErrorTranslateData(resultText, -2);
                    }
                    // The using block disposes the request on every path out of the attempt,
                    // including the early returns inside it.
                    using (UnityWebRequest www = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST))
                    {
                        www.SetRequestHeader("Content-Type", "application/json");
                        // The token is sent as the raw Authorization value, with no scheme prefix
                        // added here.
                        www.SetRequestHeader("Authorization", token);
                        www.timeout = timeOut;
                        www.uploadHandler = new UploadHandlerRaw(HttpRequest.GetUploadBytes(url, data));
                        www.downloadHandler = new DownloadHandlerBuffer();
                        var operation = www.SendWebRequest();
                        float timer = 0;
                        while (!operation.isDone && timer < timeOut)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                // Cancellation during the request returns -2 without parsing, and
                                // disposing the request on leaving the using block aborts it.
                                return new CppErrorRequestData { errorCode = -2, errorMsg = "" };
                            }
                            await FSTask.Delay(300);
                            timer += Time.deltaTime;
                        }
                        // Returns -1 without reading the body, even if the operation finished in
                        // the same poll in which timer reached timeOut.
                        if (timer >= timeOut)
                        {
                            return new CppErrorRequestData { errorCode = -1, errorMsg = "" };
                        }
                        // Only Result.Success counts. HTTP error statuses give ProtocolError and
                        // are retried like connection errors.
                        if (www.result == UnityWebRequest.Result.Success)
                        {
                            resultText = www.downloadHandler.text;
                            return ParseErrorTranslateData(resultText, -1);
                        }
                        else
                        {
                            // The failure is logged and the loop moves on to the next attempt, if
                            // one is left.
                            IL2Log.LogError("翻译接口请求失败" + www.error);
                            if (!string.IsNullOrEmpty(www.error))
                                resultText = string.Empty;
                        }
                    }
                    // Checked again after a failed attempt so that a cancellation arriving during
                    // the request does not start another request.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return ParseErrorTranslateData(resultText, -2);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors from building the body or sending are logged under the CppErrorTranslate
                // tag, and the method still returns a parsed result instead of throwing.
                IL2Log.LogError(e.Message, "CppErrorTranslate");
            }
            // Reached when every attempt failed or an exception was caught; resultText is still
            // empty here.
            return ParseErrorTranslateData(resultText, -1);
        }

        /// <summary>
        /// 翻译提示词
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="token"></param>
        /// <param name="userPrompt"></param>
        /// <param name="timeOut"></param>
        /// <param name="retryCount"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async FSTask<CppErrorRequestData> PostCppErrorTranslateData(long userId, string token, string userPrompt, int timeOut = 30, int retryCount = 1, CancellationToken cancellationToken = default)
        {
            // Follows the same attempt, poll, cancel and timeout flow as the code-error overload.
            // It posts only userPrompt and userId, and passes false as ParseErrorTranslateData's
            // third argument on every parsed path.
            string resultText = string.Empty;
            try
            {
                // Here the URL is built inside the try, so an exception in its construction is
                // logged like the others.
                string url = $"{PyApiHost}/third-proxy-service/v1/uauth/cpp/ide/info/translate";
                JsonData data = new JsonData();
                data["userPrompt"] = userPrompt;
                data["userId"] = userId;
                for (int i = 0; i < retryCount; i++)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return ParseErrorTranslateData(resultText, -2, false);
                    }
                    using (UnityWebRequest www = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST))
                    {
                        www.SetRequestHeader("Content-Type", "application/json");
                        www.SetRequestHeader("Authorization", token);
                        www.timeout = timeOut;
                        www.uploadHandler = new UploadHandlerRaw(HttpRequest.GetUploadBytes(url, data));
                        www.downloadHandler = new DownloadHandlerBuffer();
                        var operation = www.SendWebRequest();
                        float timer = 0;
                        while (!operation.isDone && timer < timeOut)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return new CppErrorRequestData { errorCode = -2, errorMsg = "" };
                            }
                            await FSTask.Delay(300);
                            timer += Time.deltaTime;
                        }
                        if (timer >= timeOut)
                        {
                            return new CppErrorRequestData { errorCode = -1, errorMsg = "" };
                        }
                        if (www.result == UnityWebRequest.Result.Success)
                        {
                            resultText = www.downloadHandler.text;
                            return ParseErrorTranslateData(resultText, -1, false);
                        }
                        else
                        {
                            IL2Log.LogError("翻译接口请求失败" + www.error);
                            if (!string.IsNullOrEmpty(www.error))
                                resultText = string.Empty;
                        }
                    }
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return ParseErrorTranslateData(resultText, -2, false);
                    }
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "CppErrorTranslate");
            }
            return ParseErrorTranslateData(resultText, -1, false);
        }
        #endregion

        #region
        /// <summary>
        /// 获取三方聊天室IM（随心播之声）
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async FSTask ReqImInfos(string appId, string userId)
        {
            // appId and userId go into the query as given. The method returns nothing, so the
            // reply reaches only CommonResultHandler, together with the URL.
            string url = $"{IMHost}/im-business/v1/user/ImInfos?appId={appId}&user={userId}";
            string result = await HttpRequest.Instance.SendRequest(url);
            CommonResultHandler(result, url);
        }
        /// <summary>
        /// 获取聊天室IM（私播）
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="roomId"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public async FSTask ReqLiveImConfig(long userId, string roomId, string groupId)
        {
            // Differs from ReqLiveTencentImConfig only in appId=uniq_channel, and
            // CommonResultHandler gets no URL here.
            string url = LiveRoomHost + string.Format("/live-service/v1/user/auth/ImConfig?appId=uniq_channel&user={0}&roomId={1}&groupId={2}", userId, roomId, groupId);
            string result = await HttpRequest.Instance.SendRequest(url);
            CommonResultHandler(result);
        }
        /// <summary>
        /// 获取聊天室IM（直播）
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="roomId"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public async FSTask ReqLiveTencentImConfig(long userId, string roomId, string groupId)
        {
            // The same request as ReqLiveImConfig but with appId=tencent.
            string url = LiveRoomHost + string.Format("/live-service/v1/user/auth/ImConfig?appId=tencent&user={0}&roomId={1}&groupId={2}", userId, roomId, groupId);
            string result = await HttpRequest.Instance.SendRequest(url);
            CommonResultHandler(result);
        }
        /// <summary>
        /// 请求聊天室配置
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="roomId"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public async FSTask RequestLiveRoomUserConfig(long userId, string roomId, string groupId)
        {
            // Adds SystemInfo.deviceUniqueIdentifier as uuid, so the same user sends different
            // values from two devices; the URL and the reply are both logged.
            string url = LiveRoomHost + string.Format("/live-service/v1/user/auth/config?user={0}&roomId={1}&groupId={2}&uuid={3}", userId, roomId, groupId, SystemInfo.deviceUniqueIdentifier);
            Debug.LogFormat("RequestLiveRoomUserConfig url: {0}", url);
            string result = await HttpRequest.Instance.SendRequest(url);
            Debug.LogFormat("RequestLiveRoomUserConfig response: {0}", result);
            CommonResultHandler(result);
        }
        /// <summary>
        /// 直播间装扮资源列表
        /// </summary>
        /// <returns></returns>
        public async FSTask RequestLiveResourcesList()
        {
            // Time.time is scaled game time at the start of the frame, so the measured delay
            // follows timeScale and frame boundaries.
            float startTime = Time.time;
            string url = LiveRoomHost + string.Format("/live-api/v1/resource/list?type=3d_sticker");
            // The (string)null cast selects the SendRequest overload with a string body for this
            // GET.
            string result = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", false);
            CommonResultHandler(result, url);
            // Skipped when no listener is set. For example, a start of 12.40 and an end of 12.7499
            // give 349.9, which the cast truncates to 349 ms.
            RecordDelay?.Invoke((int)((Time.time - startTime) * 1000));
        }
        /// <summary>
        /// 获取讲师视频
        /// </summary>
        /// <param name="classId">课程id</param>
        /// <param name="unitSequence">单元id</param>
        /// <param name="courseLevel">课程级别</param>
        /// <returns></returns>
        public async FSTask GetCounselorVideoInfo(int classId, int unitSequence, int courseLevel)
        {
            // The three integer ids are formatted into the query in the order classId,
            // unitSequence, courseLevel.
            string url = LiveRoomHost + string.Format("/live-api/v1/live/counselorVideo?classId={0}&unitSequence={1}&courseLevel={2}", classId, unitSequence, courseLevel);
            string result = await HttpRequest.Instance.SendRequest(url);
            CommonResultHandler(result, url);
        }
        #endregion
    }
}
