// Stand-in for Best HTTP's Best.HTTP.HTTPResponse (the library is not here): status, headers and
// body of a finished or streaming request.
using System.Collections.Generic;
using Best.HTTP.Response;

namespace Best.HTTP
{
    /// <summary>A server's answer.</summary>
    public class HTTPResponse
    {
        internal HTTPResponse(HTTPRequest request, int statusCode, string message, Dictionary<string, List<string>> headers)
        {
            Request = request;
            StatusCode = statusCode;
            Message = message;
            Headers = headers;
        }

        /// <summary>The request this answers.</summary>
        public HTTPRequest Request { get; private set; }

        /// <summary>The HTTP status code.</summary>
        public int StatusCode { get; private set; }

        /// <summary>The status text.</summary>
        public string Message { get; private set; }

        /// <summary>The response headers.</summary>
        public Dictionary<string, List<string>> Headers { get; private set; }

        /// <summary>The body as it arrives.</summary>
        public DownloadContentStream DownStream { get; internal set; }
    }
}
