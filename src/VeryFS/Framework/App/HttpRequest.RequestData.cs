using System;
using UnityEngine.Networking;

namespace VeryFS.Framework.App
{
    public partial class HttpRequest
    {
        /// <summary>One request and, once it has ended, its answer.</summary>
        public class RequestData
        {
            /// <summary>Called after every request has ended (for network statistics).</summary>
            public static event Action<RequestData> SendSensorEvent;

            public RequestData(string url, string method, byte[] upload, string contentType, int timeout)
            {
                this.url = url;
                this.method = method;
                this.upload = upload;
                this.contentType = contentType;
                this.timeout = timeout;
            }

            public string url;
            public string method;
            public byte[] upload;
            public string contentType;

            /// <summary>Seconds (-1: none).</summary>
            public int timeout;

            /// <summary>The engine request (set when sent).</summary>
            public UnityWebRequest request;

            /// <summary>The request's download handler.</summary>
            public UnityEngine.Networking.DownloadHandler handler;

            /// <summary>The response text of any answer; null if no answer came.</summary>
            public string response;

            /// <summary>Whether the request failed (no answer, or an HTTP error status).</summary>
            public bool IsError;

            /// <summary>The engine's error text of a failed request.</summary>
            public string error;

            /// <summary>When it was sent (realtimeSinceStartup).</summary>
            public double startTime;

            /// <summary>A number for the sender's own use (e.g. how often it was retried).</summary>
            public int tag;

            /// <summary>Whether the response is logged (when AppDefines.isLogHttpResponse).</summary>
            public bool outputLog = true;

            internal static void RaiseSensorEvent(RequestData data)
            {
                SendSensorEvent?.Invoke(data);
            }
        }
    }
}
