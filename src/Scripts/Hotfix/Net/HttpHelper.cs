using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// HTTP helpers of the API client: requests of the course back end with their
    /// <see cref="MortonHttpOptions"/> (sent with the app's common headers, the options' application
    /// and API version headers and the caller's headers; answered with the response text), and the
    /// MD5 that the server checks an upload's content against.
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>The header that names the client application (its <see cref="VTMHttpApplicationCode"/> number).</summary>
        public const string ApplicationCodeHeader = "X-App-Code";

        /// <summary>The header that names the API version the caller was written against.</summary>
        public const string ApiVersionHeader = "X-Api-Version";

        /// <summary>The MD5 of text's UTF-8 bytes as 32 lower-case hex digits; null gives "".</summary>
        public static string CalculateMD5Hash(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// GETs <paramref name="url"/> with <paramref name="data"/>'s pairs as its query; completes
        /// with the response text (null if no answer came and the options do not throw).
        /// </summary>
        public static FSTask<string> Get(string url, MortonHttpOptions options = null, Dictionary<string, string> header = null, IDictionary data = null)
        {
            return SendAsync(UnityWebRequest.kHttpVerbGET, AppendQuery(url, data), null, null, header, options);
        }

        /// <summary>POSTs the text <paramref name="body"/> (JSON unless the headers name another Content-Type).</summary>
        public static FSTask<string> Post(string url, string body, Dictionary<string, string> header = null, MortonHttpOptions options = null)
        {
            return SendAsync(UnityWebRequest.kHttpVerbPOST, url, ToBytes(body), "application/json", header, options);
        }

        /// <summary>POSTs the bytes <paramref name="body"/> as they are (binary unless the headers name another Content-Type).</summary>
        public static FSTask<string> Post(string url, byte[] body, Dictionary<string, string> header = null, MortonHttpOptions options = null)
        {
            return SendAsync(UnityWebRequest.kHttpVerbPOST, url, body, "application/octet-stream", header, options);
        }

        /// <summary>POSTs a file as multipart form data: field <paramref name="fieldName"/> holds <paramref name="data"/> named <paramref name="fileName"/>.</summary>
        public static FSTask<string> Post(string url, string fileName, string fieldName, byte[] data, MortonHttpOptions options = null)
        {
            string boundary = "----" + Guid.NewGuid().ToString("N");
            using (var stream = new MemoryStream())
            {
                byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\n"
                    + "Content-Disposition: form-data; name=\"" + fieldName + "\"; filename=\"" + fileName + "\"\r\n"
                    + "Content-Type: application/octet-stream\r\n\r\n");
                byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
                stream.Write(head, 0, head.Length);
                if (data != null)
                {
                    stream.Write(data, 0, data.Length);
                }
                stream.Write(tail, 0, tail.Length);
                return SendAsync(UnityWebRequest.kHttpVerbPOST, url, stream.ToArray(), "multipart/form-data; boundary=" + boundary, null, options);
            }
        }

        /// <summary>PUTs the JSON text <paramref name="body"/>.</summary>
        public static FSTask<string> Put(string url, string body, Dictionary<string, string> header = null, MortonHttpOptions options = null)
        {
            return SendAsync(UnityWebRequest.kHttpVerbPUT, url, ToBytes(body), "application/json", header, options);
        }

        private static byte[] ToBytes(string body)
        {
            return body != null ? new UTF8Encoding(false).GetBytes(body) : null;
        }

        /// <summary><paramref name="url"/> with the pairs of <paramref name="data"/> appended as an escaped query.</summary>
        private static string AppendQuery(string url, IDictionary data)
        {
            if (data == null || data.Count == 0)
            {
                return url;
            }
            var sb = new StringBuilder(url);
            bool first = url.IndexOf('?') < 0;
            foreach (DictionaryEntry pair in data)
            {
                sb.Append(first ? '?' : '&');
                first = false;
                sb.Append(Uri.EscapeDataString(Convert.ToString(pair.Key, CultureInfo.InvariantCulture)));
                sb.Append('=');
                sb.Append(Uri.EscapeDataString(Convert.ToString(pair.Value, CultureInfo.InvariantCulture) ?? string.Empty));
            }
            return sb.ToString();
        }

        private static async FSTask<string> SendAsync(string method, string url, byte[] body, string contentType, Dictionary<string, string> header, MortonHttpOptions options)
        {
            while (true)
            {
                string failure;
                using (var request = new UnityWebRequest(url, method))
                {
                    request.downloadHandler = new DownloadHandlerBuffer();
                    if (body != null)
                    {
                        request.uploadHandler = new UploadHandlerRaw(body);
                    }
                    if (contentType != null)
                    {
                        request.SetRequestHeader("Content-Type", contentType);
                    }
                    foreach (KeyValuePair<string, string> common in VeryFS.Framework.App.HttpRequest.Instance.GetCommonHeaders())
                    {
                        request.SetRequestHeader(common.Key, common.Value);
                    }
                    if (options != null)
                    {
                        request.SetRequestHeader(ApplicationCodeHeader, ((int)options.ApplicationCode).ToString(CultureInfo.InvariantCulture));
                        if (!string.IsNullOrEmpty(options.ApiVersion))
                        {
                            request.SetRequestHeader(ApiVersionHeader, options.ApiVersion);
                        }
                    }
                    if (header != null)
                    {
                        foreach (KeyValuePair<string, string> pair in header)
                        {
                            request.SetRequestHeader(pair.Key, pair.Value);
                        }
                    }

                    bool hud = options != null && options.IsShowHud;
                    if (hud)
                    {
                        UIModule.ShowModalWait();
                    }
                    try
                    {
                        request.SendWebRequest();
                        while (!request.isDone)
                        {
                            await FSTask.NextFrame();
                        }
                    }
                    finally
                    {
                        if (hud)
                        {
                            UIModule.CloseModalWait();
                        }
                    }

                    // Any answer of the server, an error status included, is handed back for the
                    // caller's own error check.
                    if (request.result == UnityWebRequest.Result.Success || request.result == UnityWebRequest.Result.ProtocolError)
                    {
                        return request.downloadHandler.text;
                    }
                    failure = method + " " + url + " failed: " + request.error;
                }

                UnityEngine.Debug.LogWarning("[HttpHelper] " + failure);
                if (options != null && Retries(options, method))
                {
                    int choice = await UIModule.MsgBox("网络错误", "网络出小差了\n请检查网络正常后重试", MsgBoxType.RetryCancel, "重试");
                    if (choice == (int)MsgBoxRes.OK)
                    {
                        continue;
                    }
                }
                if (options != null && options.ShouldThrow)
                {
                    throw new IOException(failure);
                }
                return null;
            }
        }

        private static bool Retries(MortonHttpOptions options, string method)
        {
            return options.ShouldRetry || (method == UnityWebRequest.kHttpVerbGET ? options.GetRetry : options.PostRetry);
        }
    }
}
