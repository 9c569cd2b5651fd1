// Stand-in for the HTTP client library's HTTP.HTTPResponse (the library is not here): the status
// and body of an answer.
using System.Text;

namespace HTTP
{
    /// <summary>An answer to a request.</summary>
    public class HTTPResponse
    {
        public HTTPResponse(int statusCode, string message, byte[] data)
        {
            StatusCode = statusCode;
            Message = message;
            Data = data ?? new byte[0];
        }

        public int StatusCode { get; private set; }

        /// <summary>The status text (or the transport's error text).</summary>
        public string Message { get; private set; }

        /// <summary>Whether the status is 2xx.</summary>
        public bool IsSuccess
        {
            get { return StatusCode >= 200 && StatusCode < 300; }
        }

        /// <summary>The body's bytes.</summary>
        public byte[] Data { get; private set; }

        /// <summary>The body as UTF-8 text.</summary>
        public string DataAsText
        {
            get { return Encoding.UTF8.GetString(Data); }
        }
    }
}
