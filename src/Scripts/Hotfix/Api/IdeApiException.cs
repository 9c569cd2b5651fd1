using System;

namespace Scripts.Hotfix.Api
{
    /// <summary>
    /// A failed call to the IDE's API, with the answer the server gave (null when none came).
    /// </summary>
    public class IdeApiException : Exception
    {
        public IdeApiException(string message, IdeApiResponse response = null) : base(message)
        {
            Response = response;
        }

        /// <summary>The server's answer: its status text (<see cref="StatusConstant.Unknown"/> if it gave none) and code.</summary>
        public IdeApiResponse Response { get; }
    }

    /// <summary>The status and code of an answer of the IDE's API.</summary>
    public class IdeApiResponse
    {
        public IdeApiResponse(string status, long code)
        {
            Status = status;
            Code = code;
        }

        public string Status { get; }

        public long Code { get; }
    }
}
