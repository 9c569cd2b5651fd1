// Stand-in for Best HTTP's Best.HTTP.HTTPRequest (the library is not here): sends the request with
// System.Net.Http (this machine, or the server stand-in: LoopbackGuard), streams the body into DownloadContentStream and calls
// back on the engine's main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Best.HTTP.Response;
using Best.HTTP.Shared.PlatformSupport.Memory;
using UnityEngine;

namespace Best.HTTP
{
    /// <summary>Called when a request has finished (response is null on failure).</summary>
    public delegate void OnRequestFinishedDelegate(HTTPRequest req, HTTPResponse resp);

    /// <summary>An HTTP request.</summary>
    public class HTTPRequest
    {
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false })
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan
        };

        private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly OnRequestFinishedDelegate callback;
        private CancellationTokenSource cancel;

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            this.callback = callback;
        }

        public Uri Uri { get; private set; }

        public HTTPMethods MethodType { get; private set; }

        public DownloadSettings DownloadSettings { get; } = new DownloadSettings();

        public TimeoutSettings TimeoutSettings { get; } = new TimeoutSettings();

        /// <summary>
        /// RetrySettings is never read in this stub, so a failed request is not retried as Best
        /// HTTP does by these settings.
        /// </summary>
        public RetrySettings RetrySettings { get; } = new RetrySettings();

        public UploadSettings UploadSettings { get; } = new UploadSettings();

        /// <summary>Called when Abort is asked for.</summary>
        public Action<HTTPRequest> OnCancellationRequested;

        public HTTPRequestStates State { get; private set; }

        /// <summary>Why the request failed, or null.</summary>
        public Exception Exception { get; private set; }

        /// <summary>The response once headers arrived, or null.</summary>
        public HTTPResponse Response { get; private set; }

        public void SetHeader(string name, string value)
        {
            headers[name] = value;
        }

        public void RemoveHeader(string name)
        {
            headers.Remove(name);
        }

        /// <summary>The headers set on this request (for a WebSocket handshake).</summary>
        internal IEnumerable<KeyValuePair<string, string>> HeadersForHandshake()
        {
            return headers;
        }

        /// <summary>Starts the request; the callback comes on the main thread.</summary>
        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Processing;
            cancel = new CancellationTokenSource();
            // Runs at once on a thread-pool task rather than going through Best HTTP's request
            // queue and connection handling.
            Task.Run(() => Run(cancel.Token));
            return this;
        }

        /// <summary>Stops the request; it finishes as Aborted.</summary>
        public void Abort()
        {
            if (State >= HTTPRequestStates.Finished)
            {
                return;
            }
            Action<HTTPRequest> h = OnCancellationRequested;
            if (h != null)
            {
                h(this);
            }
            if (cancel != null)
            {
                cancel.Cancel();
            }
        }

        private async Task Run(CancellationToken token)
        {
            HTTPRequestStates final = HTTPRequestStates.Finished;
            try
            {
                HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
                msg.RequestUri = LoopbackGuard.Route(Uri, (k, v) => msg.Headers.TryAddWithoutValidation(k, v));
                string contentType = null;
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        contentType = h.Value;
                    }
                    else
                    {
                        msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                if (UploadSettings.UploadStream != null)
                {
                    msg.Content = new StreamContent(UploadSettings.UploadStream);
                    if (contentType != null)
                    {
                        msg.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                }
                using (CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
                {
                    // Only TimeoutSettings.Timeout is applied, so a connect timeout has no effect
                    // here; 24 days or more is left unset because CancelAfter accepts at most
                    // about 24.8 days.
                    if (TimeoutSettings.Timeout > TimeSpan.Zero && TimeoutSettings.Timeout < TimeSpan.FromDays(24))
                    {
                        timeout.CancelAfter(TimeoutSettings.Timeout);
                    }
                    using (HttpResponseMessage res = await client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, timeout.Token))
                    {
                        Dictionary<string, List<string>> hdrs = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                        foreach (KeyValuePair<string, IEnumerable<string>> h in res.Headers)
                        {
                            hdrs[h.Key] = new List<string>(h.Value);
                        }
                        foreach (KeyValuePair<string, IEnumerable<string>> h in res.Content.Headers)
                        {
                            hdrs[h.Key] = new List<string>(h.Value);
                        }
                        HTTPResponse response = new HTTPResponse(this, (int)res.StatusCode, res.ReasonPhrase, hdrs);
                        DownloadContentStream stream = DownloadSettings.DownloadStreamFactory != null
                            ? DownloadSettings.DownloadStreamFactory(this, response, null)
                            : new DownloadContentStream(response, DownloadSettings.ContentStreamMaxBuffered, null);
                        response.DownStream = stream;
                        Response = response;
                        await OnMain(() =>
                        {
                            if (DownloadSettings.OnHeadersReceived != null)
                            {
                                DownloadSettings.OnHeadersReceived(this, response, hdrs);
                            }
                            if (DownloadSettings.OnDownloadStarted != null)
                            {
                                DownloadSettings.OnDownloadStarted(this, response, stream);
                            }
                        });
                        long length = res.Content.Headers.ContentLength ?? -1;
                        long downloaded = 0;
                        using (Stream body = await res.Content.ReadAsStreamAsync(timeout.Token))
                        {
                            while (true)
                            {
                                byte[] buf = new byte[16 * 1024];
                                int n = await body.ReadAsync(buf, 0, buf.Length, timeout.Token);
                                if (n <= 0)
                                {
                                    break;
                                }
                                stream.Write(new BufferSegment(buf, 0, n));
                                downloaded += n;
                                long d = downloaded;
                                Action<HTTPRequest, long, long> progress = DownloadSettings.OnDownloadProgress;
                                if (progress != null)
                                {
                                    EngineLoop.Post(() => progress(this, d, length));
                                }
                            }
                        }
                        stream.Complete();
                    }
                }
            }
            catch (OperationCanceledException e)
            {
                final = token.IsCancellationRequested ? HTTPRequestStates.Aborted : HTTPRequestStates.TimedOut;
                Exception = e;
            }
            catch (Exception e)
            {
                final = HTTPRequestStates.Error;
                Exception = e;
            }
            EngineLoop.Post(() =>
            {
                State = final;
                if (callback != null)
                {
                    callback(this, final == HTTPRequestStates.Finished ? Response : null);
                }
            });
        }

        private static Task OnMain(Action action)
        {
            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            EngineLoop.Post(() =>
            {
                try
                {
                    action();
                }
                finally
                {
                    done.TrySetResult(true);
                }
            });
            return done.Task;
        }
    }
}
