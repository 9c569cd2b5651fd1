/*
 * Holds what one GET gave back: the requested URL, the engine's result state, the body bytes, the
 * error text, the HTTP error flag and the status code.
 */
using UnityEngine.Networking;

namespace VeryFS.Framework.App
{
    /// <summary>The answer of a download.</summary>
    public class WebGetResponse
    {
        public string RequestURL;
        public UnityWebRequest.Result Result;
        public byte[] Data;
        public string Error;
        public bool IsHttpError;
        public long ResponseCode;
    }
}
