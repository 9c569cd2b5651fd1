// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest (the engine is not here): hands the
// request on to System.Net.Http (a host off this machine goes to the server stand-in, or is refused:
// Best.HTTP.LoopbackGuard). SendWebRequest starts an async send; the body arrives on a worker
// thread and is handed to the download handler on the main thread by the frame loop (EngineLoop),
// which then sets result/error/responseCode and completes the operation. file:// URLs read the file.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>An HTTP request, sent through System.Net.Http.</summary>
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";

        private static readonly HttpRequestOptionsKey<UnityWebRequest> OwnerKey = new HttpRequestOptionsKey<UnityWebRequest>("UnityWebRequest");
        private static HttpClient client;

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentQueue<byte[]> pendingChunks = new ConcurrentQueue<byte[]>();
        private Dictionary<string, string> responseHeaders;
        private CancellationTokenSource cancel;
        private UnityWebRequestAsyncOperation operation;
        private volatile bool transferDone;
        private volatile bool aborted;
        private volatile bool timedOut;
        private volatile bool connectionFailed;
        private long contentLength = -1;
        private long receivedBytes;
        private long sentBytes;
        private long pendingResponseCode;
        private string transferError;
        private bool lengthDelivered;
        private bool handlerFailed;

        /// <summary>The possible outcomes of a request.</summary>
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4
        }

        public UnityWebRequest()
        {
            method = kHttpVerbGET;
        }

        public UnityWebRequest(string url) : this()
        {
            this.url = url;
        }

        public UnityWebRequest(Uri uri) : this(uri.ToString())
        {
        }

        public UnityWebRequest(string url, string method) : this(url)
        {
            this.method = method;
        }

        public UnityWebRequest(Uri uri, string method) : this(uri.ToString(), method)
        {
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(uri.ToString(), method, downloadHandler, uploadHandler)
        {
        }

        public string url { get; set; }

        public string method { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public CertificateHandler certificateHandler { get; set; }

        /// <summary>Seconds before the request is aborted (0: no limit).</summary>
        public int timeout { get; set; }

        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public bool disposeCertificateHandlerOnDispose { get; set; } = true;

        public long responseCode { get; private set; }

        public Result result { get; private set; }

        public string error { get; private set; }

        public bool isDone { get; private set; }

        [Obsolete("Use result instead")]
        public bool isNetworkError
        {
            get { return result == Result.ConnectionError; }
        }

        [Obsolete("Use result instead")]
        public bool isHttpError
        {
            get { return result == Result.ProtocolError; }
        }

        public float downloadProgress
        {
            get
            {
                if (isDone)
                {
                    return 1f;
                }
                if (operation == null)
                {
                    return -1f;
                }
                long total = Interlocked.Read(ref contentLength);
                return total > 0 ? Mathf.Clamp01((float)Interlocked.Read(ref receivedBytes) / total) : 0f;
            }
        }

        /// <summary>
        /// Unity reports the fraction of the body sent so far. This stub reports only 0 or 1: it
        /// gives 1 once response headers have arrived or the request is done, and 0 before that,
        /// whatever the size of the upload. Both return -1 before SendWebRequest.
        /// </summary>
        public float uploadProgress
        {
            get
            {
                if (operation == null)
                {
                    return -1f;
                }
                return Interlocked.Read(ref pendingResponseCode) != 0 || isDone ? 1f : 0f;
            }
        }

        public ulong downloadedBytes
        {
            get { return (ulong)Interlocked.Read(ref receivedBytes); }
        }

        public ulong uploadedBytes
        {
            get { return (ulong)Interlocked.Read(ref sentBytes); }
        }

        /// <summary>
        /// Unity throws once the request has been sent. This stub never checks whether the request
        /// has been sent, so it accepts a header at any time.
        /// </summary>
        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            }
            if (value == null)
            {
                throw new ArgumentException("Cannot set a Request header with a null");
            }
            requestHeaders[name] = value;
        }

        public string GetResponseHeader(string name)
        {
            string v;
            return responseHeaders != null && responseHeaders.TryGetValue(name, out v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return responseHeaders == null ? null : new Dictionary<string, string>(responseHeaders, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Starts the request; the returned operation completes on a later frame.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            }
            operation = new UnityWebRequestAsyncOperation(this);
            result = Result.InProgress;
            cancel = new CancellationTokenSource();
            if (timeout > 0)
            {
                cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            }
            Task.Run(() => TransferAsync(cancel.Token));
            operation.Begin();
            return operation;
        }

        public void Abort()
        {
            if (operation == null || isDone)
            {
                return;
            }
            aborted = true;
            try
            {
                cancel.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null)
            {
                downloadHandler.Dispose();
            }
            if (disposeUploadHandlerOnDispose && uploadHandler != null)
            {
                uploadHandler.Dispose();
            }
            if (disposeCertificateHandlerOnDispose && certificateHandler != null)
            {
                certificateHandler.Dispose();
            }
        }

        private static HttpClient Client
        {
            get
            {
                if (client == null)
                {
                    HttpClientHandler handler = new HttpClientHandler
                    {
                        AllowAutoRedirect = true,
                        AutomaticDecompression = DecompressionMethods.All,
                        UseCookies = true,
                        ServerCertificateCustomValidationCallback = ValidateServerCertificate
                    };
                    client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
                }
                return client;
            }
        }

        private static bool ValidateServerCertificate(HttpRequestMessage message, X509Certificate2 certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            UnityWebRequest owner;
            if (message != null && message.Options.TryGetValue(OwnerKey, out owner) && owner.certificateHandler != null)
            {
                return owner.certificateHandler.Validate(certificate != null ? certificate.RawData : new byte[0]);
            }
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        private static readonly HashSet<string> ContentHeaders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Content-Type", "Content-Length", "Content-Encoding", "Content-Language", "Content-Location",
            "Content-MD5", "Content-Range", "Content-Disposition", "Expires", "Last-Modified", "Allow"
        };

        /// <summary>Runs on a worker thread: sends the request and queues the body chunks.</summary>
        private async Task TransferAsync(CancellationToken token)
        {
            try
            {
                Uri target;
                if (!Uri.TryCreate(url, UriKind.Absolute, out target))
                {
                    throw new HttpRequestException("Malformed URL");
                }
                if (target.IsFile)
                {
                    ReadFile(target.LocalPath);
                    return;
                }
                if (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps)
                {
                    throw new HttpRequestException("Unsupported Protocol");
                }
                using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), target))
                {
                    message.RequestUri = Best.HTTP.LoopbackGuard.Route(target, (k, v) => message.Headers.TryAddWithoutValidation(k, v));
                    message.Options.Set(OwnerKey, this);
                    byte[] body = uploadHandler != null ? uploadHandler.data : null;
                    if (body != null)
                    {
                        message.Content = new ByteArrayContent(body);
                        if (!string.IsNullOrEmpty(uploadHandler.contentType))
                        {
                            message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                        }
                    }
                    bool hasAgent = false;
                    foreach (KeyValuePair<string, string> h in requestHeaders)
                    {
                        if (ContentHeaders.Contains(h.Key))
                        {
                            if (message.Content != null)
                            {
                                message.Content.Headers.Remove(h.Key);
                                message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                        }
                        else
                        {
                            message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            hasAgent |= string.Equals(h.Key, "User-Agent", StringComparison.OrdinalIgnoreCase);
                        }
                    }
                    if (!hasAgent)
                    {
                        message.Headers.TryAddWithoutValidation("User-Agent", "UnityPlayer/" + Application.unityVersion);
                    }
                    using (HttpResponseMessage response = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                    {
                        Interlocked.Exchange(ref sentBytes, body != null ? body.Length : 0);
                        Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
                        {
                            headers[h.Key] = string.Join(", ", h.Value);
                        }
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
                        {
                            headers[h.Key] = string.Join(", ", h.Value);
                        }
                        responseHeaders = headers;
                        long? length = response.Content.Headers.ContentLength;
                        Interlocked.Exchange(ref contentLength, length.HasValue ? length.Value : -1);
                        if ((int)response.StatusCode >= 400)
                        {
                            transferError = "HTTP/" + response.Version.ToString(2) + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                        Interlocked.Exchange(ref pendingResponseCode, (long)response.StatusCode);
                        if (!string.Equals(method, kHttpVerbHEAD, StringComparison.OrdinalIgnoreCase))
                        {
                            using (Stream stream = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
                            {
                                byte[] buffer = new byte[81920];
                                int read;
                                while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                                {
                                    byte[] chunk = new byte[read];
                                    Buffer.BlockCopy(buffer, 0, chunk, 0, read);
                                    pendingChunks.Enqueue(chunk);
                                    Interlocked.Add(ref receivedBytes, read);
                                }
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                if (!aborted)
                {
                    timedOut = true;
                }
            }
            catch (Exception e)
            {
                transferError = ConnectionErrorText(e);
                Interlocked.Exchange(ref pendingResponseCode, 0);
                connectionFailed = true;
            }
            finally
            {
                transferDone = true;
            }
        }

        private static string ConnectionErrorText(Exception e)
        {
            HttpRequestException http = e as HttpRequestException;
            if (http != null && http.Message == "Malformed URL")
            {
                return "Malformed URL";
            }
            if (http != null && http.Message == "Unsupported Protocol")
            {
                return "Unsupported Protocol";
            }
            if (e.InnerException is System.Security.Authentication.AuthenticationException)
            {
                return "Unable to complete SSL connection";
            }
            if (e.InnerException is System.Net.Sockets.SocketException)
            {
                System.Net.Sockets.SocketException se = (System.Net.Sockets.SocketException)e.InnerException;
                if (se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound || se.SocketErrorCode == System.Net.Sockets.SocketError.NoData)
                {
                    return "Cannot resolve destination host";
                }
            }
            return "Cannot connect to destination host";
        }

        private void ReadFile(string path)
        {
            if (!File.Exists(path))
            {
                transferError = "Cannot connect to destination host";
                connectionFailed = true;
                return;
            }
            byte[] bytes = File.ReadAllBytes(path);
            Interlocked.Exchange(ref contentLength, bytes.Length);
            Interlocked.Exchange(ref pendingResponseCode, 200);
            responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "Content-Length", bytes.Length.ToString() } };
            pendingChunks.Enqueue(bytes);
            Interlocked.Add(ref receivedBytes, bytes.Length);
        }

        /// <summary>Main thread, once a frame: hands received bytes over; true once the request is over.</summary>
        internal bool Pump()
        {
            if (!lengthDelivered && responseHeaders != null && downloadHandler != null)
            {
                lengthDelivered = true;
                long len = Interlocked.Read(ref contentLength);
                if (len >= 0)
                {
                    SafeHandler(() => downloadHandler.DeliverLength((ulong)len));
                }
            }
            byte[] chunk;
            while (pendingChunks.TryDequeue(out chunk))
            {
                if (downloadHandler != null && !handlerFailed)
                {
                    byte[] c = chunk;
                    bool ok = true;
                    SafeHandler(() => ok = downloadHandler.DeliverData(c, c.Length));
                    if (!ok)
                    {
                        handlerFailed = true;
                        Abort();
                    }
                }
            }
            if (!transferDone || !pendingChunks.IsEmpty)
            {
                return false;
            }
            Finish();
            return true;
        }

        private void SafeHandler(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                handlerFailed = true;
            }
        }

        private void Finish()
        {
            responseCode = Interlocked.Read(ref pendingResponseCode);
            if (handlerFailed)
            {
                result = Result.DataProcessingError;
                error = "Data Processing Error, see Download Handler error";
            }
            else if (aborted)
            {
                result = Result.ConnectionError;
                error = "Request aborted";
            }
            else if (timedOut)
            {
                result = Result.ConnectionError;
                error = "Request timeout";
                responseCode = 0;
            }
            else if (connectionFailed)
            {
                result = Result.ConnectionError;
                error = transferError;
                responseCode = 0;
            }
            else if (transferError != null)
            {
                result = Result.ProtocolError;
                error = transferError;
            }
            else
            {
                result = Result.Success;
                error = null;
            }
            if (downloadHandler != null && result != Result.ConnectionError)
            {
                SafeHandler(() => downloadHandler.DeliverComplete());
            }
            if (uploadHandler != null)
            {
                uploadHandler.progress = 1f;
            }
            isDone = true;
            cancel.Dispose();
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Head(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbHEAD);
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            UploadHandlerRaw upload = new UploadHandlerRaw(bodyData) { contentType = "application/octet-stream" };
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            UploadHandlerRaw upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? string.Empty)) { contentType = contentType };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        private const string UrlForbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";

        /// <summary>URL-escapes a string (UTF-8; space becomes '+').</summary>
        public static string EscapeURL(string s)
        {
            return EscapeURL(s, Encoding.UTF8);
        }

        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null)
            {
                return null;
            }
            if (s.Length == 0)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            foreach (byte b in e.GetBytes(s))
            {
                if (b == (byte)' ')
                {
                    sb.Append('+');
                }
                else if (b < 32 || b > 126 || UrlForbidden.IndexOf((char)b) >= 0)
                {
                    sb.Append('%').Append(b.ToString("X2"));
                }
                else
                {
                    sb.Append((char)b);
                }
            }
            return sb.ToString();
        }

        /// <summary>Reverses EscapeURL ('+' becomes a space, %XX a byte).</summary>
        public static string UnEscapeURL(string s)
        {
            return UnEscapeURL(s, Encoding.UTF8);
        }

        public static string UnEscapeURL(string s, Encoding e)
        {
            if (s == null)
            {
                return null;
            }
            if (s.IndexOf('%') < 0 && s.IndexOf('+') < 0)
            {
                return s;
            }
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '+')
                {
                    bytes.Add((byte)' ');
                }
                else if (c == '%' && i + 2 < s.Length && IsHex(s[i + 1]) && IsHex(s[i + 2]))
                {
                    bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    bytes.AddRange(e.GetBytes(c.ToString()));
                }
            }
            return e.GetString(bytes.ToArray());
        }

        private static bool IsHex(char c)
        {
            return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        }
    }
}
