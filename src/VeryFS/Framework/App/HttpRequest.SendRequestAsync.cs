using System.Collections.Generic;
using System.Text;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.App
{
    public partial class HttpRequest
    {
        /// <summary>
        /// Sends a request with the common headers and a text body, without the modal wait;
        /// completes with the answer (null if none came). <paramref name="timeout"/> is in seconds
        /// (-1: none).
        /// </summary>
        public FSTask<HTTP.HTTPResponse> SendRequestAsync(string url, HTTP.HTTPMethods method, string body = null, string contentType = DefaultContentType, int timeout = -1)
        {
            return SendRequestAsync(url, method, null, body, contentType, timeout);
        }

        /// <summary>As the other overload, with extra headers.</summary>
        public async FSTask<HTTP.HTTPResponse> SendRequestAsync(string url, HTTP.HTTPMethods method, List<KeyValuePair<string, string>> headers, string body, string contentType = DefaultContentType, int timeout = -1)
        {
            byte[] upload = body != null ? new UTF8Encoding(false).GetBytes(body) : null;
            RequestData data = new RequestData(url, method.ToString().ToUpperInvariant(), upload, contentType, timeout);
            Dictionary<string, string> extraHeader = null;
            if (headers != null)
            {
                extraHeader = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> header in headers)
                {
                    extraHeader[header.Key] = header.Value;
                }
            }
            await SendAsync(data, null, extraHeader, true);
            if (data.response == null)
            {
                return null;
            }
            return new HTTP.HTTPResponse((int)data.request.responseCode, data.error, new UTF8Encoding(false).GetBytes(data.response));
        }
    }
}
