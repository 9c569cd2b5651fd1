// Stand-in for the Aliyun OSS SDK's Aliyun.OSS.PutObjectResult (the SDK is not here).
namespace Aliyun.OSS
{
    /// <summary>The result of an upload.</summary>
    public class PutObjectResult
    {
        public string ETag { get; set; }
    }
}
