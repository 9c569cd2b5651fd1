/*
 * Wraps one view-level HTTP call. Request and RequestAsync hand the URL, body and this task (as
 * context) to WebRequestTaskQueue, and HeadAsync sends a HEAD request there. Every reply passes
 * through ParseWebRequestResponse, which replaces the inherited response with a
 * ViewRequestResponse and marks failures with errorCode -1. Request and HeadAsync call OnResponse
 * and Finished themselves, while RequestAsync leaves finishing to the caller.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime.MVC;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class ViewRequestTask : RequestTask
    {
        protected VeryFacade Facade { get { return VeryFacade.Instance; } }

        /// <summary>
        /// Sealed, so every subclass reports zero retries.
        /// </summary>
        public sealed override int retryCount { get { return 0; } }
        public override bool addToFailedQueue { get { return true; } }

        public ViewRequestTask() : base(null) { }
        public ViewRequestTask(object context) : base(context) { }

        protected override void OnCancel()
        {
            // Both request paths pass this task as the context argument, so cancelling asks the
            // queue to drop it under that context.
            WebRequestTaskQueue.Instance.RemoveFromContext(this);
        }

        protected sealed override void HandleStatusChanged(Status status)
        {
            // The base handling runs first, then EVENT_VIEWTASK_STATUS_CHANGED is broadcast with
            // this task and the status formatted as a string.
            base.HandleStatusChanged(status);

            Facade.SendNotification("EVENT_VIEWTASK_STATUS_CHANGED", this, string.Format("{0}", status));
        }

        public void Request(string url, string host = "", bool ignoreError = false)
        {
            RequestInternal(url, null, host, "", ignoreError);
        }

        public void Request(string url, JsonData body = null, string host = "", string method = "", bool ignoreError = false)
        {
            RequestInternal(url, body, host, method, ignoreError);
        }

        public async FSTask<ViewRequestResponse> HeadAsync(string url, float timeout = 3f)
        {
            // Any exception from the queue or from parsing is swallowed, and Finished runs either
            // way. After a parse failure the result is the new ViewRequestResponse with errorCode
            // -1. If the queue call throws before parsing, whatever response held before is
            // returned, possibly null.
            try
            {
                var webresponse = await WebRequestTaskQueue.Instance.HeadAsync(url, timeout);
                ParseWebRequestResponse(url, webresponse);
                OnResponse(response as ViewRequestResponse);
            }
            catch
            {
            }
            finally
            {
                Finished();
            }

            return response as ViewRequestResponse;
        }

        public async FSTask<ViewRequestResponse> RequestAsync(string url, string host = "")
        {
            var result = await RequestAsyncInternal(url, null, host);
            return result;
        }

        public async FSTask<ViewRequestResponse> RequestAsync(string url, JsonData body, string host = "", string method = "")
        {
            var result = await RequestAsyncInternal(url, body, host, method);
            return result;
        }

        /// <summary>
        /// Callers cannot await an async void method, so subclasses see results only through
        /// OnResponse. OnResponse and Finished are skipped when errorCode is -1, the failure mark.
        /// </summary>
        async void RequestInternal(string url, JsonData body, string host = "", string method = "", bool ignoreError = false)
        {
            var webresponse = await WebRequestTaskQueue.Instance.RequestAsync(url, body, this, host, method, ignoreError);
            ParseWebRequestResponse(url, webresponse);

            if (response.errorCode != -1)
            {
                OnResponse(response as ViewRequestResponse);

                Finished();
            }
        }

        /// <summary>
        /// Neither OnResponse nor Finished is called here; ViewTaskQueue.RequestAsync finishes the
        /// task.
        /// </summary>
        async FSTask<ViewRequestResponse> RequestAsyncInternal(string url, JsonData body, string host = "", string method = "")
        {
            var webresponse = await WebRequestTaskQueue.Instance.RequestAsync(url, body, this, host, method);
            ParseWebRequestResponse(url, webresponse);
            return response as ViewRequestResponse;
        }

        protected void ParseWebRequestResponse(string url, WebRequestResponse webresponse)
        {
            try
            {
                Debug.Log("[ViewRequestTask]ParseWebRequestResponse, url=" + url + ",code=" + webresponse?.errorCode + ",message=" + webresponse?.errorMessage);

                // The response is stored before any check, so the catch block always has a
                // non-null object to mark with -1.
                var result = new ViewRequestResponse();
                response = result;

                // A missing reply and a NetworkError reply both become an exception, so they share
                // the -1 path.
                if (webresponse == null || webresponse.errorCode == (int)WebRequestResponse.Error.NetworkError)
                {
                    throw new NetworkException();
                }

                result.From(webresponse);
            }
            catch (Exception e)
            {
                response.errorCode = -1;
                Error("[RequestTask]exception on response, e=" + e + ", " + GetType());

                // HeadAsync catches this rethrow, and the other request paths let it propagate.
                throw e;
            }
        }

        /// <summary>
        /// Subclass hook, called with the parsed reply on success.
        /// </summary>
        protected virtual void OnResponse(ViewRequestResponse response)
        {

        }

    }
}
