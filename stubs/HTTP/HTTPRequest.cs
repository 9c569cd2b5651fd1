// Stand-in for the HTTP client library's HTTP.HTTPRequest (the library is not here): a request
// sent with System.Net.Http to this machine or the server stand-in (LoopbackGuard), awaited with CreateAsync; the
// finished callback and the await both come back on the caller's (the engine's main) thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace HTTP
{
    /// <summary>Called once a request has ended: its answer (null if none came) and the failure (null if none).</summary>
    public delegate void OnRequestFinishedDelegate(HTTPRequest request, HTTPResponse response, Exception error);

    /// <summary>
    /// One request. CreateAsync sends it and completes with (the request, the failure or null, the
    /// answers: one, or none if no answer came).
    /// </summary>
    public class HTTPRequest
    {
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false });

        private HTTPRequest(Uri uri, HTTPMethods method)
        {
            Uri = uri;
            MethodType = method;
        }

        public Uri Uri { get; private set; }

        public HTTPMethods MethodType { get; private set; }

        /// <summary>The answer, once one came.</summary>
        public HTTPResponse Response { get; private set; }

        /// <summary>Why the request failed without an answer (null otherwise).</summary>
        public Exception Exception { get; private set; }

        public static Task<(HTTPRequest, Exception, List<HTTPResponse>)> CreateAsync(string url, HTTPMethods method, IEnumerable<KeyValuePair<string, string>> headers = null, OnRequestFinishedDelegate callback = null)
        {
            return CreateAsync(new Uri(url), method, headers, callback);
        }

        public static Task<(HTTPRequest, Exception, List<HTTPResponse>)> CreateAsync(Uri uri, HTTPMethods method, IEnumerable<KeyValuePair<string, string>> headers = null, OnRequestFinishedDelegate callback = null)
        {
            return SendAsync(uri, method, null, null, null, headers, callback);
        }

        /// <summary>Sends <paramref name="body"/> in <paramref name="encoding"/> as <paramref name="contentType"/>.</summary>
        public static Task<(HTTPRequest, Exception, List<HTTPResponse>)> CreateAsync(string url, HTTPMethods method, string body, Encoding encoding, IEnumerable<KeyValuePair<string, string>> headers, string contentType)
        {
            return SendAsync(new Uri(url), method, body, encoding, contentType, headers, null);
        }

        /// <summary>Sends <paramref name="body"/> as UTF-8 JSON.</summary>
        public static Task<(HTTPRequest, Exception, List<HTTPResponse>)> CreateAsync(string url, HTTPMethods method, string body, OnRequestFinishedDelegate callback, IEnumerable<KeyValuePair<string, string>> headers = null)
        {
            return SendAsync(new Uri(url), method, body, Encoding.UTF8, "application/json", headers, callback);
        }

        private static async Task<(HTTPRequest, Exception, List<HTTPResponse>)> SendAsync(Uri uri, HTTPMethods method, string body, Encoding encoding, string contentType, IEnumerable<KeyValuePair<string, string>> headers, OnRequestFinishedDelegate callback)
        {
            HTTPRequest request = new HTTPRequest(uri, method);
            List<HTTPResponse> responses = new List<HTTPResponse>();
            try
            {
                HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), uri);
                msg.RequestUri = Best.HTTP.LoopbackGuard.Route(uri, (k, v) => msg.Headers.TryAddWithoutValidation(k, v));
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            contentType = contentType ?? h.Value;
                        }
                        else
                        {
                            msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                }
                if (body != null)
                {
                    msg.Content = new ByteArrayContent((encoding ?? Encoding.UTF8).GetBytes(body));
                    msg.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/json");
                }
                using (HttpResponseMessage answer = await client.SendAsync(msg))
                {
                    byte[] data = await answer.Content.ReadAsByteArrayAsync();
                    request.Response = new HTTPResponse((int)answer.StatusCode, answer.ReasonPhrase, data);
                    responses.Add(request.Response);
                }
            }
            catch (Exception e)
            {
                request.Exception = e;
            }
            if (callback != null)
            {
                callback(request, request.Response, request.Exception);
            }
            return (request, request.Exception, responses);
        }
    }
}
