using System;
using Scripts.Hotfix;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Utilities.Async;

namespace Scripts.Application
{
    /// <summary>
    /// Uploads one file to a Tencent COS bucket in a single signed PUT (signed as
    /// <see cref="OssProxy_Tencent_UnityWebRequest.GetTxkey"/> signs) and tells its public address.
    /// </summary>
    public static class TencentCloudUploadHelper
    {
        /// <summary>Where to upload and with which key; a field left empty takes the app's default.</summary>
        public class TencentConfig
        {
            public string ossBucketName;
            public string ossEndPoint;
            /// <summary>The public address the bucket's files are read from.</summary>
            public string ossUrl;
            public string secretKey;
            public string secretId;
        }

        /// <summary>
        /// Uploads <paramref name="data"/> as <paramref name="path"/> (e.g. "appUploads/a.png") and
        /// calls <paramref name="successCallback"/> with the file's public address, or with null
        /// if the upload failed. The signature is timed by the app's clock, which already keeps
        /// <paramref name="serverTimeDistance"/> (the server clock's offset) in step.
        /// </summary>
        public static async void UploadToTencentOSS(string path, byte[] data, Action<string> successCallback, long serverTimeDistance, TencentConfig config)
        {
            string bucket = string.IsNullOrEmpty(config?.ossBucketName) ? OssProxy_Tencent_UnityWebRequest.TencentOssBucket : config.ossBucketName;
            string endPoint = string.IsNullOrEmpty(config?.ossEndPoint) ? OssProxy_Tencent_UnityWebRequest.TencentOssRegion : config.ossEndPoint;
            string publicUrl = string.IsNullOrEmpty(config?.ossUrl) ? OssProxy_Tencent_UnityWebRequest.TencentCDNHost : config.ossUrl;
            string objectPath = (path ?? string.Empty).TrimStart('/');
            string result = null;
            try
            {
                string sign = OssProxy_Tencent_UnityWebRequest.GetTxkey("put", "/" + objectPath, "", "", config?.secretKey ?? "", config?.secretId ?? "");
                using (UnityWebRequest request = UnityWebRequest.Put("https://" + bucket + "." + endPoint + "/" + objectPath, data))
                {
                    request.SetRequestHeader("Authorization", sign);
                    request.SetRequestHeader("Content-Type", "application/octet-stream");
                    request.timeout = 20;
                    request.SendWebRequest();
                    while (!request.isDone)
                    {
                        await FSTask.NextFrame();
                    }
                    if (request.result == UnityWebRequest.Result.Success)
                    {
                        result = publicUrl.TrimEnd('/') + "/" + objectPath;
                    }
                    else
                    {
                        Debug.LogWarning("[TencentCloudUpload] " + objectPath + ": " + request.error);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("[TencentCloudUpload] " + objectPath + ": " + e.Message);
            }
            successCallback?.Invoke(result);
        }
    }
}
