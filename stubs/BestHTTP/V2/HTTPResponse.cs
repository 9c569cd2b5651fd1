// Stand-in for Best HTTP 2's BestHTTP.HTTPResponse (the library is not here): a finished response
// with its whole body.
using System.Text;

namespace BestHTTP
{
    /// <summary>A server's answer with its body.</summary>
    public class HTTPResponse
    {
        internal HTTPResponse(int statusCode, string message, byte[] data)
        {
            StatusCode = statusCode;
            Message = message;
            Data = data ?? new byte[0];
        }

        public int StatusCode { get; private set; }

        public string Message { get; private set; }

        /// <summary>The body.</summary>
        public byte[] Data { get; private set; }
    }
}
