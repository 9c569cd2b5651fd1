// Stand-in for the Aliyun OSS SDK's Aliyun.OSS.Common.OssException (the SDK is not here): an error
// of the storage service.
using System;

namespace Aliyun.OSS.Common
{
    /// <summary>A storage service error.</summary>
    public class OssException : Exception
    {
        public OssException(string errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
            RequestId = "";
            HostId = "";
        }

        public string ErrorCode { get; private set; }

        public string RequestId { get; private set; }

        public string HostId { get; private set; }
    }
}
