using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Calls to the game server: a JSON body out, the answer's bytes back.
    /// </summary>
    public static class AppWebAPI
    {
        /// <summary>The game server's host: the API host of the current environment.</summary>
        public static string API_GameServerHost
        {
            get { return WebAPI.GetWebUrl; }
        }

        /// <summary>
        /// Sends the request and completes with the answer's bytes, or null when no answer came
        /// or the status was not a success. A route without a scheme is put under
        /// <paramref name="host"/>; <paramref name="withToken"/> adds the session token, and
        /// <paramref name="logError"/> logs failures as errors rather than warnings.
        /// </summary>
        public static async FSTask<byte[]> RequestAsync(string url, HttpMethodType method, string host, string body, bool logError, bool withToken)
        {
            if (!url.Contains("://"))
            {
                url = (host ?? string.Empty).TrimEnd('/') + "/" + url.TrimStart('/');
            }
            List<KeyValuePair<string, string>> headers = null;
            if (withToken)
            {
                headers = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("token", WebAPI.Instance.Token ?? string.Empty),
                };
            }
            HTTP.HTTPMethods httpMethod;
            switch (method)
            {
                case HttpMethodType.POST: httpMethod = HTTP.HTTPMethods.Post; break;
                case HttpMethodType.PUT: httpMethod = HTTP.HTTPMethods.Put; break;
                case HttpMethodType.DELETE: httpMethod = HTTP.HTTPMethods.Delete; break;
                default: httpMethod = HTTP.HTTPMethods.Get; break;
            }
            HTTP.HTTPResponse response = await HttpRequest.Instance.SendRequestAsync(url, httpMethod, headers, body, "application/json");
            if (response == null || !response.IsSuccess)
            {
                string reason = response == null ? "no answer" : response.StatusCode + " " + response.Message;
                if (logError)
                    Debug.LogError("AppWebAPI " + method + " " + url + ": " + reason);
                else
                    Debug.LogWarning("AppWebAPI " + method + " " + url + ": " + reason);
                return null;
            }
            return response.Data;
        }
    }
}
