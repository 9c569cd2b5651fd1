// Stand-in for UniTask's Cysharp.Threading.Tasks.UnityWebRequestException (the library is not
// here): the exception a failed web request raises when it is awaited.
using System;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    /// <summary>A web request that ended with an error (network, or an HTTP status of 400 and up).</summary>
    public class UnityWebRequestException : Exception
    {
        public UnityWebRequestException(UnityWebRequest unityWebRequest)
        {
            UnityWebRequest = unityWebRequest;
        }

        /// <summary>The failed request.</summary>
        public UnityWebRequest UnityWebRequest { get; }

        /// <summary>The request's error, e.g. "HTTP/1.1 404 Not Found".</summary>
        public override string Message
        {
            get { return UnityWebRequest == null ? base.Message : UnityWebRequest.error ?? ("HTTP/1.1 " + UnityWebRequest.responseCode); }
        }
    }
}
