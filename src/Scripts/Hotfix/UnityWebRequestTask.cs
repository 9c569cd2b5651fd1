/*
 * Runs one HTTP call through UnityWebRequest for the queue and reports its progress and outcome by
 * polling. OnStart builds and sends the request but does not wait for it. OnUpdate then checks the
 * request on each tick. It either aborts the request when no bytes arrive within the timeout, or
 * turns the finished request into a WebRequestResponse and calls Finished. OnFinished and OnCancel
 * release the request. After that, downloadedBytes reads 0 and OnUpdate does nothing.
 */
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Text;
using System;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class UnityWebRequestTask : WebRequestTask
    {
        private UnityWebRequest _request;
        /// <summary>
        /// Start of the current stall window and the byte count at that time; OnUpdate compares
        /// against these to tell a stalled transfer from a slow one.
        /// </summary>
        private float _lastCheckTime;
        private ulong _lastBytes;

        public override ulong downloadedBytes
        {
            get { return _request != null ? _request.downloadedBytes : 0; }
        }

        public UnityWebRequestTask(object context, string url, JsonData json, string method = "")
            : base(context, url, json, method)
        {
        }

        protected override async FSTask OnStart()
        {
            _lastCheckTime = Time.time;
            _lastBytes = 0;

            // Clears any response left from an earlier run so a restarted task does not report a
            // stale result.
            if (response != null)
            {
                response = null;
            }

            // With no body, a Head task sends HEAD and every other type sends GET. With a body,
            // the JSON is sent as UTF-8 using the given method, or POST when none is given.
            if (_body == null)
            {
                if (_type == Type.Head)
                {
                    _request = UnityWebRequest.Head(_url);
                }
                else
                {
                    _request = new UnityWebRequest(_url, "GET");
                }

                Debug.Log("[RequestTask]Get url=>" + _url);
            }
            else
            {
                string jsString = _body.ToJson();
                byte[] byteArray = Encoding.UTF8.GetBytes(jsString);
                var method = string.IsNullOrEmpty(_method) ? "POST" : _method;
                _request = new UnityWebRequest(_url, method);
                _request.uploadHandler = new UploadHandlerRaw(byteArray);
                Debug.Log("[RequestTask]Post url=>" + _url + ", data=>" + jsString);
            }

            // Only Request tasks get headers. The task's own headers are applied first and the
            // queue's shared headers after them, so Download and Head calls go out without either
            // set.
            if (_type == Type.Request)
            {
                foreach (var kv in mCachedHeaders)
                {
                    _request.SetRequestHeader(kv.Key, kv.Value);
                }
                foreach (KeyValuePair<string, string> kv in WebRequestTaskQueue.Instance.Headers)
                {
                    _request.SetRequestHeader(kv.Key, kv.Value);
                }
            }

            _request.certificateHandler = new AppWebRequestCert();
            // DownloadHandlerBuffer keeps the whole answer in memory; OnUpdate reads it as text
            // for JSON or as raw bytes.
            _request.downloadHandler = new DownloadHandlerBuffer();
            _request.SendWebRequest();
        }

        protected override void OnUpdate()
        {
            if (_request != null)
            {
                if (_request.result == UnityWebRequest.Result.InProgress)
                {
                    ulong bytes = _request.downloadedBytes;
                    OnProgress?.Invoke(this);
                    // Once a full timeout period has passed, the call is aborted only if no new
                    // bytes arrived in that period; otherwise the window restarts. With _timeout
                    // 3, if 500 bytes have arrived by t=3 the window restarts at t=3 with 500, and
                    // if the count is still 500 at t=6 the call times out.
                    if (Time.time - _lastCheckTime >= _timeout)
                    {
                        if (bytes == _lastBytes)
                        {
                            UtilityHelper.CalculateHostAddresses(url);
                            HotLog.Debug($"[WebRequestTask]Time out, elapsed time={Time.time - _lastCheckTime}, config={_timeout}, url={_url}");
                            response = new WebRequestResponse();
                            response.errorCode = 1;
                            response.errorMessage =
                                $"result={_request.result}, error={_request.error}, url={_url}";

                            _request.Abort();

                            Finished();
                        }
                        else
                        {
                            _lastCheckTime = Time.time;
                            _lastBytes = bytes;
                        }
                    }
                }
                else
                {
                    // Any result other than InProgress ends the task: success fills data or bytes,
                    // anything else gets error code 1.
                    var webResponse = new WebRequestResponse();
                    response = webResponse;
                    if (_request.isDone && _request.result == UnityWebRequest.Result.Success)
                    {
                        Debug.Log($"[RequestTask]url=>{_url}, response data {_request.downloadHandler.text}");
                        response.errorCode = 0;
                        if (_type == Type.Request)
                        {
                            // Only request-type calls are parsed as JSON; a body that is not valid
                            // JSON is reported as an error and the call still finishes.
                            try
                            {
                                webResponse.data = JsonMapper.ToObject(_request.downloadHandler.text);
                            }
                            catch (JsonException e)
                            {
                                response.errorCode = 1;
                                response.errorMessage = $"parse error={e.Message}, url={_url}";
                            }
                        }
                        else
                        {
                            // Download and Head tasks keep the raw body bytes instead of parsing
                            // them.
                            webResponse.bytes = _request.downloadHandler.data;
                        }

                        OnProgress?.Invoke(this);
                    }
                    else
                    {
                        UtilityHelper.CalculateHostAddresses(url);
                        response.errorCode = 1;
                        response.errorMessage =
                            $"result={_request.result}, error={_request.error}, url={_url}";
                        // When the error text contains "401", the error code goes back to 0 and
                        // the account-risk handling in AppProxy runs in place of a normal error.
                        if (_request != null &&
                            _request.error != null &&
                            _request.error != null &&
                            _request.error.Contains("401"))
                        {
                            response.errorCode = 0;
                            AppProxy appProxy =
                                (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy);
                            appProxy.HandleAccountRisk();
                        }
                    }

                    // Finished is reached on both success and failure, so the caller's wait always
                    // ends here or on the timeout path.
                    Finished();
                }
            }
        }

        protected override void OnFinished()
        {
            base.OnFinished();
            if (_request != null)
            {
                // Disposing and nulling the request makes downloadedBytes read 0 and stops
                // OnUpdate from touching it again.
                _request.Dispose();
                _request = null;
            }
        }

        protected override void OnCancel()
        {
            base.OnCancel();
            if (_request != null)
            {
                _request.Abort();
                _request.Dispose();
                _request = null;
            }
        }
    }
}
