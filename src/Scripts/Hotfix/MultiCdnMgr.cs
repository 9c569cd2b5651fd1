/*
 * Downloads resources through interchangeable CDN domains, using domain lists fetched from the
 * gateway. InitCdnConfig starts the LoopRequest pump, clears old configs and cached agents, then
 * fetches the config with up to three timed attempts. It fills cdnConfigs, shares that list with
 * MultiCdnWebRequest and sets the WebRequestBase flag and tracking callback. Callers pass URLs to
 * RequestExternal, which either replays a cached successful agent or pushes a new RequestAgent
 * onto waitingRequestStack. LoopRequest drains that stack every 100 ms into workingRequestList,
 * and each agent retries across its backup domains, tracks domain switches and caches itself on
 * success. strHost and AccessToken are read when the config request is built, so they need values
 * before InitCdnConfig runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LitJson;
using SensorsAnalytics;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class MultiCdnMgr
    {
        //单例
        private static MultiCdnMgr _instance;
        /// <summary>
        /// Creates the single shared manager on first access; RequestAgent and MultiCdnUpload reach
        /// the cache, host and token through this property.
        /// </summary>
        public static MultiCdnMgr Instance {
            get {
                if (_instance == null) {
                    _instance = new MultiCdnMgr();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The same list object is handed to MultiCdnWebRequest and to every RequestAgent, and
        /// InitCdnConfig clears and refills it in place, so all holders see the new contents.
        /// </summary>
        private List<CdnConfig> cdnConfigs = new List<CdnConfig>();
        private bool isInWhiteList;
        /// <summary>
        /// 1 turns on domain switching. It is reset to 0 at each init, so a failed config fetch
        /// leaves switching off.
        /// </summary>
        private int autoSwitch;
        private bool isReady;
        public string AccessToken;
        public string strHost;

        /// <summary>
        /// Last in, first out, so the most recently queued request is started first.
        /// </summary>
        private Stack<RequestAgent> waitingRequestStack = new Stack<RequestAgent>();
        private List<RequestAgent> workingRequestList = new List<RequestAgent>();
        /// <summary>
        /// Seconds a single config request may run before it is aborted.
        /// </summary>
        private const float MAX_WAIT_TIME = 10f;
        private const float MAX_TRY_COUNT = 3f;
        /// <summary>
        /// The pump keeps starting agents while the working list holds at most this many, so the
        /// list can reach 21 entries.
        /// </summary>
        private const int MAX_REQ_COUNT = 20;
        private int currentReqCount;
        private bool isTimeOut;
        private float startTime;
        private float elapsedTime = 0;
        /// <summary>
        /// Counts config attempts across the recursive retries of RequestCdnConfig and is compared
        /// against MAX_TRY_COUNT.
        /// </summary>
        private int tryCount = 0;
        /// <summary>
        /// Ids are handed out in creation order starting at 0, and Release uses them to find an
        /// agent.
        /// </summary>
        private int agentIncrementalId = 0;
        private AppProxy _appProxy;

        /// <summary>
        /// Successful agents keyed by the URL that actually succeeded (the agent's currentUrl).
        /// After a domain switch, that key differs from the URL the caller passed in.
        /// </summary>
        private Dictionary<string, RequestAgent> cachedAgents = new Dictionary<string, RequestAgent>();

        public bool Enable => autoSwitch == 1;

        /// <summary>
        /// Also requires the whitelist AB test hit. This stricter flag is the one copied into
        /// WebRequestBase.IsEnable.
        /// </summary>
        public bool EnableV3 => autoSwitch == 1 && isInWhiteList;

        public List<CdnConfig> CdnConfigs => cdnConfigs;

        public async Task InitCdnConfig()
        {
            // The AppProxy is used here for the AB test and later by TrackMultiCdn for common
            // tracking properties.
            _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            autoSwitch = 0;
            isInWhiteList = _appProxy.IsAbTestHit(AppProxy.EABTestBatchType.IsInWhiteListMultiCdnDownload);
            VeryFS.Framework.App.Log.Info($"[MultiDownload] isInWhiteList={isInWhiteList}");
            // Started without awaiting, so the request pump runs alongside the config fetch and
            // keeps looping afterwards.
            LoopRequest();
            cdnConfigs.Clear();
            // Disposes the UnityWebRequests held by cached agents, so no stale success is replayed
            // under the new config.
            CleanupCache();
            try {
                JsonData json = await RequestCdnConfig();
                if (json != null) {
                    int errcode = (int)json["errcode"];
                    // A non-zero errcode only logs, which leaves cdnConfigs empty and autoSwitch
                    // at 0.
                    if (errcode == 0) {
                        JsonData data = json["data"];
                        // Falls back to 0 (switching off) when "auto_switch" is missing.
                        autoSwitch = VeryFS.Framework.Runtime.Utils.ReadInt(data, "auto_switch", 0);

                        if (data != null && data.ContainsKey("cdn_list")) {
                            JsonData cdn_list = data["cdn_list"];
                            foreach (JsonData cdn in cdn_list) {
                                CdnConfig config = new CdnConfig(cdn);
                                cdnConfigs.Add(config);
                            }
                        }
                        MultiCdnWebRequest.cdnConfigs = cdnConfigs;
                    }
                    else {
                        UnityEngine.Debug.LogError($"RequestCdnConfig respone err : errcode = {errcode}");
                    }
                }
            }
            catch (Exception e) {
                // Any failure is only logged. The WebRequestBase settings below still run, and
                // with autoSwitch at 0 EnableV3 comes out false.
                Debug.LogError("InitCdnConfig Exception: " + e?.ToString());
            }

            WebRequestBase.IsEnable = EnableV3;
            WebRequestBase.TrackMultiCdnCallback = TrackMultiCdn;
        }

        /// <summary>
        /// Polls the request once per frame until it finishes or MAX_WAIT_TIME passes, then retries
        /// recursively on failure. For example, tryCount becomes 1 and the call fails; 1 &lt; 3
        /// recurses with 2, which fails; that recurses with 3, and when it fails, 3 &lt; 3 stops
        /// and null returns up the chain.
        /// </summary>
        private async Task<JsonData> RequestCdnConfig()
        {
            isTimeOut = false;
            elapsedTime = 0f;
            startTime = Time.realtimeSinceStartup;
            tryCount++;
            JsonData json = null;
            string url = string.Format(strHost + "/dravilix-gateway/v1/getCDNConfig?source=app");
            Debug.Log("RequestCdnConfig url =" + url);
            UnityWebRequest req = new UnityWebRequest(url, "GET");
            req.SetRequestHeader("Authorization", AccessToken);
            req.certificateHandler = new AppWebRequestCert();
            req.downloadHandler = new DownloadHandlerBuffer();
            // Not awaited; the loop below polls isDone instead.
            req.SendWebRequest();
            while (!req.isDone && !isTimeOut)
            {
                // realtimeSinceStartup ignores time scale, so a paused game still times out.
                elapsedTime = Time.realtimeSinceStartup - startTime;
                isTimeOut = elapsedTime > MAX_WAIT_TIME;
                await new UnityEngine.WaitForEndOfFrame().AsTask();
            }

            // A request cut off by the timeout is not done, so it lands in the else branch.
            if (req.result == UnityWebRequest.Result.Success)
            {
                string response = req.downloadHandler.text;
                Debug.Log("RequestCdnConfig success: rsp=" + response);
                if (!string.IsNullOrEmpty(response))
                {
                    // A malformed body throws here, and the exception reaches InitCdnConfig's
                    // catch.
                    json = JsonMapper.ToObject(response);
                }
                req.Dispose();
            }
            else
            {
                if (isTimeOut)
                {
                    // Abort stops the still-running transfer before it is disposed.
                    req.Abort();
                    Debug.LogError($"RequestCdnConfig timeout: tryCount={tryCount}");
                }
                else
                {
                    Debug.LogError($"RequestCdnConfig error: err={req.result}");
                }
                req.Dispose();
                //超时重试
                if (tryCount < MAX_TRY_COUNT)
                {
                    // The nested call's result replaces null, so a later successful attempt is
                    // what the caller receives.
                    json = await RequestCdnConfig();
                }
            }


            return json;
        }

        /// <summary>
        /// Loops forever, once every 100 ms. It first drops disposed agents, walking backwards so
        /// RemoveAt never shifts an index still to be visited. It then pops waiting agents and
        /// starts them with an unawaited Request(), so they run concurrently. Agents disposed while
        /// still waiting, for example through Release, are discarded without running.
        /// </summary>
        private async FSTask LoopRequest()
        {
            while (true) {
                for (int i = workingRequestList.Count - 1; i >= 0; i--) {
                    if (workingRequestList[i].IsDisposed) {
                        workingRequestList[i] = null;
                        workingRequestList.RemoveAt(i);
                    }
                }
                RequestAgent agent = null;
                while (waitingRequestStack.Count > 0 && workingRequestList.Count <= MAX_REQ_COUNT) {
                    agent = waitingRequestStack.Pop();
                    if (!agent.IsDisposed) {
                        agent.Request();
                        workingRequestList.Add(agent);
                    } else {
                        agent = null;
                    }
                }
                await FSTask.Delay(100);
            }
        }

        /// <summary>
        /// 单独运作的多CDN请求接口，只需要传入请求url即可
        /// </summary>
        /// <param name="url"></param>
        /// <returns>请求id</returns>
        public int RequestExternal(string url, AbstractResourceLoader.FinishCallback OnDownload, WwwLoader.LoadType loadType)
        {
            // For a cached URL the callback fires before this returns, and the id is the cached
            // agent's, not a new one.
            var agent = RequestInternal(url, OnDownload, loadType: loadType);
            return agent.Id;
        }

        /// <summary>
        /// On a cache hit, the new callback is replayed with the cached agent's finished request
        /// and nothing is queued. Otherwise a new agent is built with the current config list and
        /// autoSwitch value, pushed for the pump, and the id counter advances.
        /// </summary>
        private RequestAgent RequestInternal(string url, 
            AbstractResourceLoader.FinishCallback OnDownload = null,
            float timeout = 30f, WwwLoader.LoadType loadType = WwwLoader.LoadType.LoadTexture)
        {
            RequestAgent agent = null;
            if (cachedAgents.ContainsKey(url)) {
                cachedAgents[url].CallSuccessCallback(OnDownload);
                return cachedAgents[url];
            } else {
                agent = new RequestAgent(agentIncrementalId, url, OnDownload, timeout, loadType, cdnConfigs, autoSwitch);
                waitingRequestStack.Push(agent);
                agentIncrementalId++;
            }
            return agent;
        }

        public void CacheAgent(string url, RequestAgent agent)
        {
            // Overwrites any earlier agent stored for the same URL.
            cachedAgents[url] = agent;
        }

        public void CleanupCache()
        {
            foreach (var pair in cachedAgents)
            {
                pair.Value.CleanUp();
            }
            cachedAgents.Clear();
        }

        /// <summary>
        /// Builds one URL per domain of the first config that lists the host of originalUrl. The
        /// list starts at default_idx when it is in range, otherwise at the host's own index. For
        /// example, domains [a,b,c] with default_idx 1 give b, c, a. Without addQuery only scheme
        /// and host are kept; with no matching config the list is empty.
        /// </summary>
        public List<string> TryGetMultiDomains(string originalUrl, bool addQuery = false)
        {
            bool found = false;
            Uri uri = new Uri(originalUrl);
            string host = uri.Host;
            List<CdnConfig> configs = Instance.CdnConfigs;
            int domainIndex = 0;
            List<string> urls = new List<string>();
            CdnConfig matchConfig = null;
            foreach (var config in configs) {
                if (config.domains.Contains(host)) {
                    domainIndex = (config.default_idx >= 0 && config.default_idx < config.domains.Count) ? config.default_idx : config.domains.IndexOf(host);
                    matchConfig = config;
                    found = true;
                    break;
                }
            }

            if (found) {
                for (int i = 0; i < matchConfig.domains.Count; i++) {
                    string url = uri.Scheme + "://" + matchConfig.domains[domainIndex] + (addQuery ? uri.AbsolutePath + uri.Query : "");
                    urls.Add(url);
                    domainIndex = (domainIndex + 1) % matchConfig.domains.Count;
                }
            }
            return urls;
        }

        /// <summary>
        /// Registered as WebRequestBase's tracking callback. An event is sent only when lastUrl has
        /// a host, so a first attempt with an empty lastUrl reports nothing. Uri parse errors are
        /// caught and logged.
        /// </summary>
        public void TrackMultiCdn(bool isSuccess, string failMsg, string lastUrl, string curUrl)
        {
            try {
                VeryFS.Framework.App.Log.Info($"[MultiDownload] success={isSuccess} failMsg={failMsg} lastUrl={lastUrl} curUrl={curUrl}");
                string curHost = "";
                if (!string.IsNullOrEmpty(curUrl)) {
                    Uri uri = new Uri(curUrl);
                    curHost = uri.Host;
                }

                string lastHost = "";
                if (!string.IsNullOrEmpty(lastUrl)) {
                    Uri uri = new Uri(lastUrl);
                    lastHost = uri.Host;
                }

                if (!string.IsNullOrEmpty(lastHost)) {
                    Dictionary<string, object> properties = new Dictionary<string, object>();
                    _appProxy.FillCommonTrackProperties(properties, true);
                    properties["last_cdn"] = lastHost;
                    properties["cur_cdn"] = curHost;
                    properties["resource_url"] = curUrl;
                    properties["download_result"] = isSuccess ? "success" : "fail";
                    properties["error_message"] = isSuccess ? "" : failMsg;
                    SensorsDataAPI.Track("download_change_cdn", properties);
                }
            }
            catch (Exception e) {
                VeryFS.Framework.App.Log.Error("TrackMultiCdn: " + e);
            }
        }

        /// <summary>
        /// 释放请求
        /// </summary>
        /// <param name="agentId"></param>
        public void Release(int agentId)
        {
            foreach (var wc in waitingRequestStack)
            {
                if (wc.Id == agentId)
                {
                    wc?.Dispose();
                }
            }
            foreach (var wc in workingRequestList)
            {
                if (wc.Id == agentId)
                {
                    wc?.Dispose();
                }
            }
        }

        /// <summary>
        /// One download that can fail over across the domains of a matching config. It runs on the
        /// pump, reports through OnDownload and caches itself in the manager on success.
        /// </summary>
        public class RequestAgent : IDisposable {
            private int agentId;
            /// <summary>
            /// Set by Dispose; read by the wait loop in Request and by LoopRequest.
            /// </summary>
            private bool isDispose;
            /// <summary>
            /// 1 when switching is off; otherwise the number of backup domains, so each domain gets
            /// one try.
            /// </summary>
            private int maxTryCount;
            private WwwLoader.LoadType loadType;
            private bool isTimeOut;
            private float startTime;
            private string originalDomain;
            private string currentUrl;
            /// <summary>
            /// Index in backUpDomains of the next domain to use; it wraps to 0 after the last one.
            /// </summary>
            private int domainIndex;
            private bool autoSwitch;
            private List<CdnConfig> cdnConfigs;
            private AbstractResourceLoader.FinishCallback OnDownload;
            private UnityWebRequest req;
            private AppProxy _appProxy;
            public bool IsDisposed => isDispose;
            public int Id => agentId;



            private float maxWaitTime = 30f;
            private float elapsedTime = 0;
            private int triedCount = 0;
            /// <summary>
            /// URL of the previous failed attempt. It stays empty until the first switch, which
            /// keeps Track silent for the first attempt.
            /// </summary>
            private string lastUrl = "";
            private List<string> backUpDomains = new List<string>();

            /// <summary>
            /// new Uri throws for a URL that is not absolute, and the exception reaches the
            /// RequestInternal caller. With switching on, InitBackupDomainList may replace
            /// currentUrl with the default domain's URL before any attempt.
            /// </summary>
            public RequestAgent(int id, string url, AbstractResourceLoader.FinishCallback OnDownload, float timeout, 
                WwwLoader.LoadType loadType, List<CdnConfig> cdnConfigs, int autoSwitch) {
                lastUrl = "";
                agentId = id;
                currentUrl = url;
                Uri uri = new Uri(url);
                originalDomain = uri.Host;
                this.loadType = loadType;
                maxTryCount = 1;
                maxWaitTime = timeout;
                this.cdnConfigs = cdnConfigs;
                this.OnDownload = OnDownload;
                this.autoSwitch = (autoSwitch == 1);
                _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                if (!string.IsNullOrEmpty(originalDomain) && this.autoSwitch) {
                    InitBackupDomainList();
                }
            }
            /// <summary>
            /// Makes one attempt; on failure, while switching is on and tries remain, it records
            /// the failed URL, moves to the next domain and awaits itself. For example, backups
            /// [a,b,c] starting at a: a fails (1 &lt; 3), so b; b fails (2 &lt; 3), so c; c fails
            /// (3 &lt; 3 is false), so OnDownload gets false and null.
            /// </summary>
            public async Task Request()
            {
                try {
                    UnityEngine.Debug.Log($"RequestAgent start request: url={currentUrl}, tryCount={triedCount} autoSwitch={autoSwitch}");
                    isTimeOut = false;
                    elapsedTime = 0f;
                    startTime = Time.realtimeSinceStartup;
                    triedCount++;
                    req = new UnityWebRequest(currentUrl, "GET");
                    req.certificateHandler = new AppWebRequestCert();
                    // Textures get a texture handler; every other load type gets a raw buffer.
                    if (loadType == WwwLoader.LoadType.LoadTexture) {
                        req.downloadHandler = new DownloadHandlerTexture();
                    } else {
                        req.downloadHandler = new DownloadHandlerBuffer();
                    }
                    req.SendWebRequest();
                    // Also stops waiting once Release has disposed the agent.
                    while (!req.isDone && !isTimeOut && !isDispose) {
                        elapsedTime = Time.realtimeSinceStartup - startTime;
                        isTimeOut = elapsedTime > maxWaitTime;
                        await new UnityEngine.WaitForEndOfFrame().AsTask();
                    }

                    if (req.result == UnityWebRequest.Result.Success) {
                        Track(true, "");
                        // The request is kept after success because cached agents replay it
                        // through CallSuccessCallback until CleanUp disposes it.
                        OnDownload?.Invoke(true, req);
                        // Cached under currentUrl, which after a switch is the backup-domain URL.
                        MultiCdnMgr.Instance.CacheAgent(currentUrl, this);
                    } else {
                        if (isTimeOut || isDispose) {
                            req.Abort();
                            UnityEngine.Debug.LogError($"RequestAgent err: url={currentUrl}, isTimeOut={isTimeOut} diposed={isDispose}, tryCount={triedCount}, maxTryCount={maxTryCount}");
                        } else {
                            UnityEngine.Debug.LogError($"RequestAgent error: url={currentUrl}, err={req.result} diposed={isDispose}, tryCount={triedCount}, maxTryCount={maxTryCount}");
                        }

                        // Kept aside because the recursive attempt replaces the req field with a
                        // new request.
                        UnityWebRequest failedReq = req;
                        if (autoSwitch && triedCount < maxTryCount && !isDispose) {
                            string failMsg = isTimeOut ? "request timeout" : req.result.ToString();
                            Track(false, failMsg);
                            lastUrl = currentUrl;
                            currentUrl = GetNextUrl();
                            await Request();
                        } else {
                            Track(false, "use up try count");
                            OnDownload?.Invoke(false, null);
                        }
                        // Runs only after the whole nested retry chain has finished.
                        failedReq.Dispose();
                    }
                    // Each completed attempt marks the agent disposed so LoopRequest drops it from
                    // the working list.
                    Dispose();
                } catch (Exception e) {
                    UnityEngine.Debug.LogError($"RequestAgent err: {e}");
                }
            }

            /// <summary>
            /// Replays a success to a later caller using this agent's finished request.
            /// </summary>
            public void CallSuccessCallback(AbstractResourceLoader.FinishCallback OnDownload)
            {
                if (OnDownload == null)
                    return;
                OnDownload(true, req);
            }

            /// <summary>
            /// Sends an event only when there is an original domain and a previous URL. For
            /// example, after a fails and b succeeds, the event carries last_cdn a and cur_cdn b.
            /// </summary>
            private void Track(bool isSuccess, string failMsg)
            {
                if (string.IsNullOrEmpty(originalDomain))
                    return;
                string curHost = "";
                if (!string.IsNullOrEmpty(currentUrl)) {
                    Uri uri = new Uri(currentUrl);
                    curHost = uri.Host;
                }

                string lastHost = "";
                if (!string.IsNullOrEmpty(lastUrl)) {
                    Uri uri = new Uri(lastUrl);
                    lastHost = uri.Host;
                }

                if (!string.IsNullOrEmpty(lastHost)) {
                    Dictionary<string, object> properties = new Dictionary<string, object>();
                    _appProxy.FillCommonTrackProperties(properties, true);
                    properties["last_cdn"] = lastHost;
                    properties["cur_cdn"] = curHost;
                    properties["resource_url"] = currentUrl;
                    properties["download_result"] = isSuccess ? "success" : "fail";
                    properties["error_message"] = isSuccess ? "" : failMsg;
                    SensorsAnalytics.SensorsDataAPI.Track("download_change_cdn", properties);
                }
            }

            /// <summary>
            /// Copies the domains of the first config that contains the original host and sets the
            /// start index, either default_idx when in range or the host's own index. It then
            /// consumes one domain for the first attempt. For example, [a,b,c] with default_idx 2
            /// starts on c and wraps domainIndex to 0. With no match only the original domain is
            /// listed, so maxTryCount is 1.
            /// </summary>
            private void InitBackupDomainList() {
                bool found = false;
                foreach (var config in cdnConfigs) {
                    if (config.domains.Contains(originalDomain)) {
                        domainIndex = (config.default_idx >= 0 && config.default_idx < config.domains.Count) ? config.default_idx : config.domains.IndexOf(originalDomain);
                        backUpDomains.AddRange(config.domains);
                        currentUrl = GetNextUrl();
                        found = true;
                        break;
                    }
                }
                if (!found) {
                    backUpDomains.Add(originalDomain);
                }
                maxTryCount = backUpDomains.Count;
            }

            /// <summary>
            /// Swaps the host of currentUrl for the domain at domainIndex, keeping scheme, path and
            /// query, then advances the index circularly.
            /// </summary>
            private string GetNextUrl() {
                if (string.IsNullOrEmpty(originalDomain)) {
                    return currentUrl;
                }
                string nextDomain = backUpDomains[domainIndex];
                Uri uri = new Uri(currentUrl);
                string nextUrl = uri.Scheme + "://" + nextDomain + uri.AbsolutePath + uri.Query;
                domainIndex += 1;
                if (domainIndex == backUpDomains.Count) {
                    domainIndex = 0;
                }
                return nextUrl;
            }


            /// <summary>
            /// Only sets the flag; the UnityWebRequest itself is released by CleanUp.
            /// </summary>
            public void Dispose()
            {
                isDispose = true;
            }

            public void CleanUp() {
                req?.Dispose();
                req = null;
            }
        }
    }
}
