/*
 * Runs a GET through the engine's web request and wraps the pending answer in an operation that
 * also carries the URL. Because the async builder runs the method at once, SendAsync starts
 * sending as soon as GetAsync is called. It fills one WebGetResponse and reports an empty URL as a
 * connection error rather than throwing.
 */
using System;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.App
{
    /// <summary>Downloads: <c>await AppModule.WebRequest.GetAsync(url).Response</c> gives the answer's bytes and state.</summary>
    public class WebRequestModule
    {
        /// <summary>Starts a GET of <paramref name="url"/>.</summary>
        public WebRequestOperation GetAsync(string url)
        {
            return new WebRequestOperation(url, SendAsync(url));
        }

        private static async FSTask<WebGetResponse> SendAsync(string url)
        {
            var response = new WebGetResponse { RequestURL = url };
            // A null or empty URL never reaches the network: the response gets a connection error,
            // the text "no url", code 0 and no data.
            if (string.IsNullOrEmpty(url))
            {
                response.Result = UnityWebRequest.Result.ConnectionError;
                response.Error = "no url";
                return response;
            }
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                await request.SendWebRequest();
                response.Result = request.result;
                response.Error = request.error;
                // True only when the server answered with an error status; connection and
                // data-processing failures leave it false.
                response.IsHttpError = request.result == UnityWebRequest.Result.ProtocolError;
                response.ResponseCode = request.responseCode;
                // Data stays null when the request has no download handler.
                response.Data = request.downloadHandler != null ? request.downloadHandler.data : null;
            }
            return response;
        }
    }
}
