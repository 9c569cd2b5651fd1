using System;

namespace VeryFS.Framework.App
{
    /// <summary>An app request that the server answered with an error code (not a network failure).</summary>
    public class HttpRequestException : Exception
    {
        public HttpRequestException(int errorCode, string message)
            : base(message)
        {
            this.errorCode = errorCode;
        }

        /// <summary>The error code of the answer (e.g. 100).</summary>
        public int errorCode { get; }

        public override string ToString()
        {
            return $"HttpRequestException errorCode={errorCode}: {Message}";
        }
    }
}
