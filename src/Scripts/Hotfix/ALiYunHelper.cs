using System;
using System.Text;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Uploads to the storage service: a "public" upload is PUT to the upload host under its
    /// object name, with the server callback that the service calls once it has the object.
    /// </summary>
    public class ALiYunHelper
    {
        /// <summary>Stores <paramref name="bytes"/> as <paramref name="objectName"/>; <paramref name="onDone"/> gets its address, or the error.</summary>
        public async void UploadPublicByteData(byte[] bytes, string objectName, string callbackUrl, Action<string> onDone)
        {
            string url = OssHelper.OSS_URL + "/" + (objectName ?? string.Empty).TrimStart('/');
            using (var request = new UnityWebRequest(url) { method = "PUT" })
            {
                request.uploadHandler = new UploadHandlerRaw(bytes ?? new byte[0]);
                request.downloadHandler = new DownloadHandlerBuffer();
                if (!string.IsNullOrEmpty(callbackUrl))
                {
                    request.SetRequestHeader("x-oss-callback", Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"callbackUrl\":\"" + callbackUrl + "\"}")));
                }
                await request.SendWebRequest();
                onDone?.Invoke(request.isHttpError || request.isNetworkError ? "upload failed: " + request.error : url);
            }
        }
    }
}
