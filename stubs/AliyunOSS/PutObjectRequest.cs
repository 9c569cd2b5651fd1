// Stand-in for the Aliyun OSS SDK's Aliyun.OSS.PutObjectRequest (the SDK is not here): an upload of
// one object.
using System;
using System.IO;

namespace Aliyun.OSS
{
    /// <summary>What to upload where.</summary>
    public class PutObjectRequest
    {
        public PutObjectRequest(string bucketName, string key, Stream content)
        {
            BucketName = bucketName;
            Key = key;
            Content = content;
        }

        public string BucketName { get; private set; }

        public string Key { get; private set; }

        public Stream Content { get; private set; }

        /// <summary>Raised as the upload goes (here once, when the object has been sent).</summary>
        public event EventHandler<StreamTransferProgressArgs> StreamTransferProgress;

        internal void ReportProgress(long increment, long transferred, long total)
        {
            StreamTransferProgress?.Invoke(this, new StreamTransferProgressArgs(increment, transferred, total));
        }
    }
}
