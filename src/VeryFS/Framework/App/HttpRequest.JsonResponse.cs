using System.Collections.Generic;
using System.Text;
using Cysharp.Threading.Tasks;
using LitJson;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.App
{
    public partial class HttpRequest
    {
        /// <summary>The parsed JSON answer of a request (m_Result is null if none came).</summary>
        public class JsonResponse
        {
            public JsonData m_Result;
        }

        /// <summary>
        /// Posts JSON text with optional extra headers, as a UniTask (so callers can attach their
        /// own cancellation); with <paramref name="retry"/> a request that got no answer offers to
        /// be sent again.
        /// </summary>
        public UniTask<JsonResponse> PostJsonRequestToUniTask(string url, string json, Dictionary<string, string> extraHeader = null, int timeout = -1, bool retry = true)
        {
            return new UniTask<JsonResponse>(PostJsonResponse(url, json, extraHeader, timeout, retry).AsTask());
        }

        private async FSTask<JsonResponse> PostJsonResponse(string url, string json, Dictionary<string, string> extraHeader, int timeout, bool retry)
        {
            byte[] upload = json == null ? null : Encoding.UTF8.GetBytes(json);
            string text = await SendTextAsync(url, upload, "POST", true, DefaultContentType, retry, timeout, MsgBoxType.None, extraHeader);
            return new JsonResponse { m_Result = ParseJsonOrNull(text, url) };
        }

        /// <summary>
        /// Sends a GET carrying JSON text; completes with the parsed JSON answer (null if no
        /// answer came or it is not JSON).
        /// </summary>
        public async FSTask<JsonData> GetRequest(string url, string json)
        {
            string text = await SendRequest(url, json, "GET", true, DefaultContentType, false, -1, MsgBoxType.None);
            return ParseJsonOrNull(text, url);
        }

        private static JsonData ParseJsonOrNull(string text, string url)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            try
            {
                return JsonMapper.ToObject(text);
            }
            catch (JsonException)
            {
                Log.Warn("[HttpRequest] not JSON from " + url);
                return null;
            }
        }
    }
}
