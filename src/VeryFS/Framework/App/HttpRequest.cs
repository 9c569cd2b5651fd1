using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// The app's HTTP requests, sent through <see cref="UnityWebRequest"/> with the common headers
    /// (<see cref="SetCommonHeader"/>). A request that takes longer than
    /// <see cref="showModalWaitTimeMs"/> shows the modal wait unless it is sent with noWait. A
    /// request that gets no answer shows a message box of the given <see cref="MsgBoxType"/>
    /// (none for <see cref="MsgBoxType.None"/>; only in test builds for
    /// <see cref="MsgBoxType.DebugOnly"/>); with retry the box offers to send it again.
    /// </summary>
    public partial class HttpRequest
    {
        public const string DefaultContentType = "application/json";

        private static readonly List<string> JsonConverterApis = new List<string>();

        private readonly Dictionary<string, string> _commonHeaders = new Dictionary<string, string>();

        /// <summary>The app's one request sender.</summary>
        public static HttpRequest Instance { get; } = new HttpRequest();

        /// <summary>Whether bodies of the registered APIs are written by Json.NET rather than LitJson.</summary>
        public static bool EnableJsonConverter { get; set; }

        /// <summary>How long a request may take before the modal wait shows, in ms.</summary>
        public long showModalWaitTimeMs { get; set; } = 1000;

        /// <summary>Whether the last request that failed was cancelled by the user (declined to retry).</summary>
        public bool IsRequestCanceled { get; private set; }

        /// <summary>Writes bodies of URLs containing <paramref name="api"/> with Json.NET (when <see cref="EnableJsonConverter"/>).</summary>
        public static void RegisterJsonConverterAPI(string api)
        {
            if (!string.IsNullOrEmpty(api) && !JsonConverterApis.Contains(api))
            {
                JsonConverterApis.Add(api);
            }
        }

        /// <summary>The JSON text of <paramref name="data"/> (null for null).</summary>
        public static string GetJsonString(JsonData data)
        {
            return data != null ? data.ToJson() : null;
        }

        /// <summary>The UTF-8 bytes of <paramref name="data"/>'s JSON text, written as the URL's API asks.</summary>
        public static byte[] GetUploadBytes(string url, JsonData data)
        {
            if (data == null)
            {
                return null;
            }
            string json = data.ToJson();
            if (EnableJsonConverter && url != null && JsonConverterApis.Exists(api => url.Contains(api)))
            {
                json = Newtonsoft.Json.JsonConvert.SerializeObject(Newtonsoft.Json.JsonConvert.DeserializeObject(json));
            }
            return new UTF8Encoding(false).GetBytes(json);
        }

        // ----- headers -----

        /// <summary>Sets a header sent with every request (null removes it).</summary>
        public void SetCommonHeader(string key, string value)
        {
            if (value == null)
            {
                _commonHeaders.Remove(key);
            }
            else
            {
                _commonHeaders[key] = value;
            }
        }

        /// <summary>A common header's value (null if not set).</summary>
        public string GetCommonHeader(string key)
        {
            string value;
            return _commonHeaders.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>A copy of the common headers.</summary>
        public Dictionary<string, string> GetCommonHeaders()
        {
            return new Dictionary<string, string>(_commonHeaders);
        }

        /// <summary>A copy of the common headers.</summary>
        public Dictionary<string, string> GetCachedHeader()
        {
            return GetCommonHeaders();
        }

        // ----- requests that answer with the response text -----

        /// <summary>
        /// Sends a request with a JSON body; completes with the response text (null if no answer
        /// came). <paramref name="timeout"/> is in seconds (-1: none); with
        /// <paramref name="showRetry"/> a failed request offers to be sent again, and
        /// <paramref name="type"/> is the kind of message box a failure shows.
        /// <paramref name="requireToken"/>, <paramref name="reqOnErr"/> and <paramref name="down"/>
        /// are the callers' hints for the server's gateway; the requests here are sent the same
        /// way with or without them.
        /// </summary>
        public FSTask<string> SendRequest(string url, JsonData body = null, string method = "GET", bool noWait = false, string contentType = DefaultContentType, bool showRetry = false, int timeout = -1, MsgBoxType type = MsgBoxType.Warring, bool ignoreResultCheck = false, bool requireToken = false, bool reqOnErr = false, bool down = false)
        {
            return SendTextAsync(url, GetUploadBytes(url, body), method, noWait, contentType, showRetry, timeout, type, null);
        }

        /// <summary>
        /// As the JSON overload, saying how the answer may be got: <paramref name="needCache"/>
        /// allows a stored answer (requests here are never stored, so each one goes out), and
        /// <paramref name="useCookie"/> sends the cookies kept from earlier answers, which every
        /// request of the engine does.
        /// </summary>
        public FSTask<string> SendRequest(string url, JsonData body, string method, bool needCache, bool useCookie)
        {
            return SendTextAsync(url, GetUploadBytes(url, body), method, false, DefaultContentType, false, -1, MsgBoxType.Warring, null);
        }

        /// <summary>As the JSON overload, with a body given as text.</summary>
        public FSTask<string> SendRequest(string url, string body, string method = "GET", bool noWait = false, string contentType = DefaultContentType, bool showRetry = false, int timeout = -1, MsgBoxType type = MsgBoxType.Warring, bool ignoreResultCheck = false, bool requireToken = false, bool reqOnErr = false, bool down = false)
        {
            byte[] upload = body != null ? new UTF8Encoding(false).GetBytes(body) : null;
            return SendTextAsync(url, upload, method, noWait, contentType, showRetry, timeout, type, null);
        }

        /// <summary>As the text overload, with a body given as raw bytes (e.g. a recording).</summary>
        public FSTask<string> SendRequestWithBytes(string url, byte[] body, string method, bool noWait, string contentType)
        {
            return SendTextAsync(url, body, method, noWait, contentType, false, -1, MsgBoxType.Warring, null);
        }

        /// <summary>As <see cref="SendRequest(string, JsonData, string, bool, string, bool, int, MsgBoxType, bool)"/>, with extra headers.</summary>
        public FSTask<string> SendRequestWithHeaders(string url, JsonData body, string method, bool noWait, string contentType, bool retry, int timeout, Dictionary<string, string> extraHeader)
        {
            return SendTextAsync(url, GetUploadBytes(url, body), method, noWait, contentType, retry, timeout, MsgBoxType.Warring, extraHeader);
        }

        private async FSTask<string> SendTextAsync(string url, byte[] upload, string method, bool noWait, string contentType, bool retry, int timeout, MsgBoxType msgBoxType, Dictionary<string, string> extraHeader)
        {
            IsRequestCanceled = false;
            while (true)
            {
                RequestData data = new RequestData(url, method, upload, contentType, timeout);
                await SendAsync(data, null, extraHeader, noWait);
                if (data.response != null)
                {
                    return data.response;
                }
                bool showBox = msgBoxType != MsgBoxType.None && (msgBoxType != MsgBoxType.DebugOnly || AppDefines.IsTesting);
                if (!showBox)
                {
                    return null;
                }
                if (!retry)
                {
                    UIModule.MsgBox("网络错误", "网络出小差了\n请检查网络正常后重试", MsgBoxType.OK).Forget();
                    return null;
                }
                int choice = await UIModule.MsgBox("网络错误", "网络出小差了\n请检查网络正常后重试", MsgBoxType.RetryCancel, "重试");
                if (choice != (int)MsgBoxRes.OK)
                {
                    IsRequestCanceled = true;
                    return null;
                }
            }
        }

        /// <summary>
        /// Sends raw bytes (e.g. a recording) without the modal wait; completes with the response
        /// text (null if no answer came).
        /// </summary>
        public FSTask<string> PutRequest(string url, byte[] data, string method = "PUT", string contentType = "application/octet-stream", int timeout = -1)
        {
            return SendTextAsync(url, data, method, true, contentType, false, timeout, MsgBoxType.None, null);
        }

        /// <summary>
        /// Posts JSON text; completes with the parsed JSON answer (null if no answer came or it is
        /// not JSON).
        /// </summary>
        public async FSTask<JsonData> PostJsonRequest(string url, string json, int timeout = -1)
        {
            string response = await SendRequest(url, json, "POST", true, DefaultContentType, false, timeout, MsgBoxType.None);
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }
            try
            {
                return JsonMapper.ToObject(response);
            }
            catch (JsonException)
            {
                Log.Warn("[HttpRequest] not JSON from " + url);
                return null;
            }
        }

        // ----- requests that answer with their RequestData -----

        /// <summary>
        /// Sends a request; completes with its <see cref="RequestData"/>. The download handler is
        /// made by <paramref name="handlerFactory"/> from the URL (a buffer if none). With
        /// <paramref name="retry"/> a request that got no answer offers to be sent again;
        /// <paramref name="extraHeader"/> goes with the common headers.
        /// </summary>
        public async FSTask<RequestData> AsyncRequest(string url, Func<string, UnityEngine.Networking.DownloadHandler> handlerFactory = null, byte[] upload = null, string method = "GET", string contentType = DefaultContentType, int timeout = -1, bool retry = false, Dictionary<string, string> extraHeader = null)
        {
            while (true)
            {
                RequestData data = new RequestData(url, method, upload, contentType, timeout);
                await SendAsync(data, handlerFactory != null ? handlerFactory(url) : null, extraHeader, true);
                if (data.response != null || !retry)
                {
                    return data;
                }
                int choice = await UIModule.MsgBox("网络错误", "网络出小差了\n请检查网络正常后重试", MsgBoxType.RetryCancel, "重试");
                if (choice != (int)MsgBoxRes.OK)
                {
                    IsRequestCanceled = true;
                    return data;
                }
            }
        }

        /// <summary>A download handler that decodes the answer as an image (a readable texture).</summary>
        public UnityEngine.Networking.DownloadHandler GetDownloadHandlerAsync(string url)
        {
            return new DownloadHandlerTexture(true);
        }

        /// <summary>
        /// Starts a request and calls <paramref name="callback"/> when it ends (<paramref name="timeout"/>
        /// in seconds, -1: none). The callback form shows no message box, so
        /// <paramref name="showRetry"/> offers nothing here: the callback sees the failure.
        /// </summary>
        public RequestData PostRequest(string url, Action<RequestData> callback, byte[] upload = null, string method = "POST", string contentType = DefaultContentType, bool showRetry = false, int timeout = -1)
        {
            RequestData data = new RequestData(url, method, upload, contentType, timeout);
            SendThenCall(data, callback);
            return data;
        }

        /// <summary>Starts a request with a JSON body and calls <paramref name="callback"/> when it ends.</summary>
        public RequestData PostRequest(string url, Action<RequestData> callback, JsonData upload, string method = "POST", string contentType = DefaultContentType, bool showRetry = false, int timeout = -1)
        {
            return PostRequest(url, callback, GetUploadBytes(url, upload), method, contentType, showRetry, timeout);
        }

        private async void SendThenCall(RequestData data, Action<RequestData> callback)
        {
            await SendAsync(data, null, null, true);
            try
            {
                callback?.Invoke(data);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>A request with the common headers and a JSON body, made but not sent.</summary>
        public UnityWebRequest GetRequest(string url, JsonData body = null, string method = "GET", string contentType = DefaultContentType)
        {
            RequestData data = new RequestData(url, method, GetUploadBytes(url, body), contentType, -1);
            return MakeRequest(data, null, null);
        }

        private UnityWebRequest MakeRequest(RequestData data, UnityEngine.Networking.DownloadHandler handler, Dictionary<string, string> extraHeader)
        {
            UnityWebRequest request = new UnityWebRequest(data.url, data.method);
            request.downloadHandler = handler ?? new DownloadHandlerBuffer();
            if (data.upload != null)
            {
                request.uploadHandler = new UploadHandlerRaw(data.upload);
            }
            if (!string.IsNullOrEmpty(data.contentType))
            {
                request.SetRequestHeader("Content-Type", data.contentType);
            }
            foreach (KeyValuePair<string, string> header in _commonHeaders)
            {
                request.SetRequestHeader(header.Key, header.Value);
            }
            if (extraHeader != null)
            {
                foreach (KeyValuePair<string, string> header in extraHeader)
                {
                    request.SetRequestHeader(header.Key, header.Value);
                }
            }
            if (data.timeout > 0)
            {
                request.timeout = data.timeout;
            }
            return request;
        }

        /// <summary>
        /// Sends <paramref name="data"/>'s request and fills in its answer: <see cref="RequestData.response"/>
        /// is the response text of any answer (null if none came), <see cref="RequestData.IsError"/>
        /// tells whether it failed.
        /// </summary>
        private async FSTask SendAsync(RequestData data, UnityEngine.Networking.DownloadHandler handler, Dictionary<string, string> extraHeader, bool noWait)
        {
            UnityWebRequest request = MakeRequest(data, handler, extraHeader);
            data.request = request;
            data.handler = request.downloadHandler;
            data.startTime = Time.realtimeSinceStartupAsDouble;
            Stopwatch clock = Stopwatch.StartNew();
            bool waitShown = false;
            request.SendWebRequest();
            try
            {
                while (!request.isDone)
                {
                    if (!noWait && !waitShown && clock.ElapsedMilliseconds >= showModalWaitTimeMs)
                    {
                        UIModule.ShowModalWait();
                        waitShown = true;
                    }
                    await FSTask.NextFrame();
                }
            }
            finally
            {
                if (waitShown)
                {
                    UIModule.CloseModalWait();
                }
            }
            data.IsError = request.result != UnityWebRequest.Result.Success;
            data.error = request.error;
            bool answered = request.result == UnityWebRequest.Result.Success || request.result == UnityWebRequest.Result.ProtocolError;
            DownloadHandlerBuffer buffer = request.downloadHandler as DownloadHandlerBuffer;
            data.response = answered ? (buffer != null ? buffer.text : string.Empty) : null;
            if (data.IsError)
            {
                Log.Warn("[HttpRequest] " + data.method + " " + data.url + " failed: " + request.responseCode + " " + request.error);
            }
            else if (AppDefines.isLogHttpResponse && data.outputLog)
            {
                Log.Debug("[HttpRequest] " + data.method + " " + data.url + " -> " + data.response);
            }
            try
            {
                RequestData.RaiseSensorEvent(data);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
    }
}
