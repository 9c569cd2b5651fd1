/*
 * Acts as the single shared queue for web calls and as the source of the common headers sent with
 * them. The constructor fills those headers with client and device details, which SetCommonHeader
 * can later change. The Async helpers build a UnityWebRequestTask, hand it to the base queue
 * through Add, and await its WaitResult. A status-change handler turns each outcome into an
 * app-wide network notification or a retry of failed view tasks. AddHttpTask sends through a
 * separate HTTP client with the same headers and can cache successful results by key.
 */
using LitJson;
using UnityEngine;
using System.Collections.Generic;
using System;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class WebRequestTaskQueue : RequestTaskQueue<WebRequestTask>
    {
        private const bool useDummy = false;
        private static WebRequestTaskQueue _instance;

        /// <summary>
        /// Created on first access, and its constructor runs only then, so the headers are filled
        /// the first time Instance is read.
        /// </summary>
        public static WebRequestTaskQueue Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new WebRequestTaskQueue();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy; UnityWebRequestTask reads it when each request
        /// starts, so changes affect every later request.
        /// </summary>
        public Dictionary<string, string> Headers
        {
            get { return mCachedHeaders; }
        }

        protected readonly Dictionary<string, string>
            mCachedHeaders = new Dictionary<string, string>(32);

        private WebRequestTaskQueue()
        {
            mCachedHeaders.Add("X-Client-Version",AppDefines.AppVersion.ToString());
            mCachedHeaders.Add("X-Platform",SystemInfo.operatingSystem);
            mCachedHeaders.Add("HT_DEVICENO", SystemInfo.deviceUniqueIdentifier);
            mCachedHeaders.Add("HT_SYSTEM", DeviceInfo.OS);
            mCachedHeaders.Add("HT_VERSION", UnityEngine.Application.version);
            mCachedHeaders.Add("HT_PLATFORM", GlobalDefine.HTPlatform);
            
            OnStatusChangedEvent += OnWebRequestStatusChangedEvent;
        }

        private void OnWebRequestStatusChangedEvent(WebRequestTask task)
        {
            // Only tasks that reach Success status are handled. A nonzero error code raises
            // EVENT_NETWORK_ERROR unless the task asked to ignore errors. A zero code either
            // retries failed view tasks or, if there are none, announces EVENT_NETWORK_NORMAL.
            if (task.status == RequestTask.Status.Success)
            {
                if (task.response.errorCode != 0)
                {
                    if (!task.ignoreError)
                    {
                        VeryFacade.Instance.SendNotification("EVENT_NETWORK_ERROR");
                    }
                }
                else
                {
                    if (!ViewTaskQueue.Instance.ExistFailed())
                    {
                        VeryFacade.Instance.SendNotification("EVENT_NETWORK_NORMAL");
                    }
                    else
                    {
                        ViewTaskQueue.Instance.Retry();
                    }
                }
            }
        }

        public void SetCommonHeader(string key, string value)
        {
            // A null or empty value removes an existing key. If the key is absent, the empty value
            // is stored as is, so SetCommonHeader("k", "") on an unknown key adds "k" with "".
            if (string.IsNullOrEmpty(value) && mCachedHeaders.ContainsKey(key))
            {
                mCachedHeaders.Remove(key);
            }
            else
            {
                mCachedHeaders[key] = value;
            }
        }

        public WebRequestTask CreateWebRequestTask(object context, string url, JsonData body = null,
            string host = "", string method = "")
        {
            // The host is joined to the url as plain text with no separator added: host "h/" and
            // url "login" give "h/login".
            if (string.IsNullOrEmpty(host))
            {
                host = WebAPI.Instance.strHost;
            }

            url = host + url;
            WebRequestTask task = new UnityWebRequestTask(this, url, body, method);
            task.SetCommonHeader("Content-Type", "application/json");
            return task;
        }

        public async FSTask<WebRequestResponse> DownloadAsync(string url, object context = null,
            Action<WebRequestTask> onProgress = null, float timeout = float.MinValue)
        {
            // With no context given, the queue itself is the context. The Download type leaves the
            // request without headers and keeps raw bytes instead of JSON.
            UnityWebRequestTask task =
                new UnityWebRequestTask(context != null ? context : this, url, null);
            task.SetTimeout(timeout);
            task.SetType(WebRequestTask.Type.Download);
            // The task that Add returns is the one whose progress callback and result are used
            // from here on.
            task = Add(task) as UnityWebRequestTask;
            task.OnProgress = onProgress;
            RequestResponse response = await task.WaitResult();
            return response as WebRequestResponse;
        }

        public async FSTask<WebRequestResponse> RequestAsync(string url, JsonData body = null,
            object context = null, string host = "", string method = "", bool ignoreError = false)
        {
            JsonData targetBody = body;
            WebRequestTask task = CreateWebRequestTask(context, url, targetBody, host, method);
            task = Add(task) as WebRequestTask;
            // ignoreError is read later by the status handler to decide whether
            // EVENT_NETWORK_ERROR is sent.
            task.SetIgnoreError(ignoreError);
            RequestResponse response = await task.WaitResult();
            return response as WebRequestResponse;
        }

        public async FSTask<WebRequestResponse> HeadAsync(string url, float timeout = 3f)
        {
            // Head type with no body makes OnStart send a HEAD request. The default 3-second
            // timeout applies to each stall window, not to the whole call.
            UnityWebRequestTask task = new UnityWebRequestTask(null, url, null);
            task.SetType(WebRequestTask.Type.Head);
            task.SetTimeout(timeout);
            task = Add(task) as UnityWebRequestTask;
            RequestResponse response = await task.WaitResult();
            return response as WebRequestResponse;
        }

        /// <summary>
        /// Cached AddHttpTask results, keyed by the caller's key and holding the whole result
        /// tuple.
        /// </summary>
        private readonly Dictionary<string, (HTTP.HTTPRequest, Exception, List<HTTP.HTTPResponse>)> mHttpCache =
            new Dictionary<string, (HTTP.HTTPRequest, Exception, List<HTTP.HTTPResponse>)>();

        /// <summary>
        /// Pre-incremented before use, so the first X-TASK-ID sent is "1".
        /// </summary>
        private long mHttpTaskId;

        /// <summary>
        /// Sends a request through the HTTP client with the queue's common headers, then the
        /// given ones; its X-TASK-ID header is set to the queue's own running task number.
        /// Completes with (the request, the failure or null, the answers). With
        /// <paramref name="cacheable"/> a successful answer is kept under <paramref name="key"/>
        /// and given back for that key without sending again. The client sends off the main
        /// thread whatever <paramref name="multithread"/> says.
        /// </summary>
        public async FSTask<(HTTP.HTTPRequest, Exception, List<HTTP.HTTPResponse>)> AddHttpTask(string key, string url,
            HTTP.HTTPMethods method, Dictionary<string, string> headers, string body = null, bool cacheable = false,
            bool multithread = false)
        {
            (HTTP.HTTPRequest, Exception, List<HTTP.HTTPResponse>) cached;
            if (cacheable && key != null && mHttpCache.TryGetValue(key, out cached))
            {
                return cached;
            }
            // Starts from a copy of the common headers so the caller's headers can override them
            // without changing the shared dictionary. X-TASK-ID is written last and so replaces
            // any value the caller passed.
            var allHeaders = new Dictionary<string, string>(mCachedHeaders);
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    allHeaders[header.Key] = header.Value;
                }
            }
            allHeaders["X-TASK-ID"] = (++mHttpTaskId).ToString();
            // A null body selects the CreateAsync overload that sends no body at all.
            var result = body != null
                ? await HTTP.HTTPRequest.CreateAsync(url, method, body, null, allHeaders)
                : await HTTP.HTTPRequest.CreateAsync(url, method, allHeaders);
            // A result is stored only when there is at least one answer and the first one
            // succeeded. Failures are never cached, so the next call with that key sends again.
            if (cacheable && key != null && result.Item3.Count > 0 && result.Item3[0].IsSuccess)
            {
                mHttpCache[key] = result;
            }
            return result;
        }
    }
}
