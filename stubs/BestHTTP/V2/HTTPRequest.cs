// Stand-in for Best HTTP 2's BestHTTP.HTTPRequest (the library is not here): a GET request sent with
// System.Net.Http (this machine or the server stand-in) and awaited with GetHTTPResponseAsync; download progress is
// reported on the engine's main thread.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    /// <summary>Reports download progress: (request, downloaded bytes, total bytes or -1).</summary>
    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, long downloaded, long downloadLength);

    /// <summary>An HTTP GET request.</summary>
    public class HTTPRequest
    {
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false });

        public HTTPRequest(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }

        /// <summary>Whether the cache is skipped (there is no cache here).</summary>
        public bool DisableCache { get; set; }

        /// <summary>Raised as the body arrives.</summary>
        public event OnDownloadProgressDelegate OnDownloadProgress;

        /// <summary>Sends the request and returns the whole response; throws when it fails.</summary>
        public async Task<HTTPResponse> GetHTTPResponseAsync(CancellationToken token = default(CancellationToken))
        {
            HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Get, Uri);
            msg.RequestUri = Best.HTTP.LoopbackGuard.Route(Uri, (k, v) => msg.Headers.TryAddWithoutValidation(k, v));
            using (HttpResponseMessage res = await client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
            {
                long length = res.Content.Headers.ContentLength ?? -1;
                MemoryStream body = new MemoryStream();
                using (Stream s = await res.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
                {
                    byte[] buf = new byte[16 * 1024];
                    int n;
                    while ((n = await s.ReadAsync(buf, 0, buf.Length, token).ConfigureAwait(false)) > 0)
                    {
                        body.Write(buf, 0, n);
                        long done = body.Length;
                        OnDownloadProgressDelegate h = OnDownloadProgress;
                        if (h != null)
                        {
                            EngineLoop.Post(() => h(this, done, length));
                        }
                    }
                }
                return new HTTPResponse((int)res.StatusCode, res.ReasonPhrase, body.ToArray());
            }
        }
    }
}
