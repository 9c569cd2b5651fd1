using System;

namespace Scripts.Hotfix
{
    /// <summary>A request to the student API that came back with an error status.</summary>
    public class ApiException : Exception
    {
        public int StatusCode { get; }
        public string ResponseBody { get; }

        public ApiException(int statusCode, string message, string responseBody)
            : base(message ?? ("HTTP " + statusCode))
        {
            StatusCode = statusCode;
            ResponseBody = responseBody;
        }
    }
}
