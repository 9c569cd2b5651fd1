// Stand-in for the Aliyun OSS SDK's Aliyun.OSS.OssClient (the SDK and the storage service are not
// here): an upload is an HTTP PUT of the object to its bucket's host,
// https://<bucket>.<endpoint host>/<key>, which LoopbackGuard sends to the server stand-in
// (HOTFIX_SERVER) or refuses when that is unset. It succeeds when the answer is 2xx; otherwise
// it fails with an OssException. Requests are not signed. Asynchronous uploads run on the thread
// pool and call their callback there; EndPutObject gives the result or throws the upload's error.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Aliyun.OSS.Common;

namespace Aliyun.OSS
{
    /// <summary>A client of the object storage service.</summary>
    public class OssClient
    {
        private const string NotConnectedCode = "NetworkNotConnected";

        private static readonly HttpClient sHttp = new HttpClient();

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret, string securityToken)
            : this(endpoint, accessKeyId, accessKeySecret, securityToken, new ClientConfiguration())
        {
        }

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret, string securityToken, ClientConfiguration configuration)
        {
            Endpoint = endpoint;
            Configuration = configuration ?? new ClientConfiguration();
        }

        public string Endpoint { get; private set; }

        public ClientConfiguration Configuration { get; private set; }

        /// <summary>Uploads an object and waits for the answer.</summary>
        public PutObjectResult PutObject(string bucketName, string key, Stream content)
        {
            return Put(new PutObjectRequest(bucketName, key, content));
        }

        /// <summary>Starts an upload; the callback follows on the thread pool.</summary>
        public IAsyncResult BeginPutObject(PutObjectRequest request, AsyncCallback callback, object state = null)
        {
            Task<PutObjectResult> t = Task.Factory.StartNew(_ => Put(request), state);
            if (callback != null)
            {
                t.ContinueWith(done => callback(done));
            }
            return t;
        }

        /// <summary>Starts an upload; the callback follows on the thread pool.</summary>
        public IAsyncResult BeginPutObject(string bucketName, string key, Stream content, AsyncCallback callback, object state = null)
        {
            return BeginPutObject(new PutObjectRequest(bucketName, key, content), callback, state);
        }

        /// <summary>Ends an upload: its result, or its error thrown.</summary>
        public PutObjectResult EndPutObject(IAsyncResult asyncResult)
        {
            Task<PutObjectResult> t = (Task<PutObjectResult>)asyncResult;
            try
            {
                return t.GetAwaiter().GetResult();
            }
            catch (AggregateException e)
            {
                throw e.InnerException;
            }
        }

        private PutObjectResult Put(PutObjectRequest request)
        {
            Uri endpoint = new Uri(Endpoint.Contains("://") ? Endpoint : "https://" + Endpoint);
            Uri uri = new Uri(endpoint.Scheme + "://" + request.BucketName + "." + endpoint.Authority + "/" + request.Key);
            byte[] body;
            using (MemoryStream copy = new MemoryStream())
            {
                request.Content.CopyTo(copy);
                body = copy.ToArray();
            }
            HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Put, uri);
            message.Content = new ByteArrayContent(body);
            HttpResponseMessage response;
            try
            {
                message.RequestUri = Best.HTTP.LoopbackGuard.Route(uri, (k, v) => message.Headers.TryAddWithoutValidation(k, v));
                using (var cancel = new System.Threading.CancellationTokenSource())
                {
                    if (Configuration.ConnectionTimeout > 0)
                    {
                        cancel.CancelAfter(Configuration.ConnectionTimeout);
                    }
                    response = sHttp.Send(message, cancel.Token);
                }
            }
            catch (Exception e) when (e is InvalidOperationException || e is HttpRequestException || e is OperationCanceledException)
            {
                throw new OssException(NotConnectedCode, "not connected: " + e.Message + " (" + uri.Host + ")");
            }
            using (response)
            {
                if (!response.IsSuccessStatusCode)
                {
                    throw new OssException(response.StatusCode.ToString(), "upload of " + request.Key + " answered " + (int)response.StatusCode);
                }
                request.ReportProgress(body.Length, body.Length, body.Length);
                return new PutObjectResult { ETag = response.Headers.ETag != null ? response.Headers.ETag.Tag : "" };
            }
        }
    }
}
