// Stand-in for the Aliyun OSS SDK's Aliyun.OSS.OssClient (the SDK and the storage service are not
// here): every upload fails with an OssException ("not connected"); asynchronous uploads call their
// callback on the thread pool, and EndPutObject throws that error.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Aliyun.OSS.Common;

namespace Aliyun.OSS
{
    /// <summary>A client of the object storage service (not reachable here).</summary>
    public class OssClient
    {
        private const string NotConnectedCode = "NetworkNotConnected";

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

        /// <summary>Uploads an object: fails, the service is not reachable.</summary>
        public PutObjectResult PutObject(string bucketName, string key, Stream content)
        {
            throw NotConnected();
        }

        /// <summary>Starts an upload; the callback follows on the thread pool.</summary>
        public IAsyncResult BeginPutObject(PutObjectRequest request, AsyncCallback callback, object state = null)
        {
            return Fail(callback, state);
        }

        /// <summary>Starts an upload; the callback follows on the thread pool.</summary>
        public IAsyncResult BeginPutObject(string bucketName, string key, Stream content, AsyncCallback callback, object state = null)
        {
            return Fail(callback, state);
        }

        /// <summary>Ends an upload: throws the upload's error.</summary>
        public PutObjectResult EndPutObject(IAsyncResult asyncResult)
        {
            throw NotConnected();
        }

        private OssException NotConnected()
        {
            return new OssException(NotConnectedCode, "not connected: no object storage service in this build (" + Endpoint + ")");
        }

        private static IAsyncResult Fail(AsyncCallback callback, object state)
        {
            Task t = Task.Factory.StartNew(_ => { }, state);
            if (callback != null)
            {
                t.ContinueWith(done => callback(done));
            }
            return t;
        }
    }
}
