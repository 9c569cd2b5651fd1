/*
 * Builds a UnityWebRequest from a NetworkPayload (the URL with its query, a UTF-8 body, a JSON
 * content type and the payload's headers), then sends it and waits frame by frame until it ends.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;
using VeryFS.Utilities.Async;

namespace Scripts.Application.Models
{
    /// <summary>A web request made from a <see cref="NetworkPayload"/>, sent and awaited with <see cref="SendAsync"/>.</summary>
    public class CustomWebRequest : UnityWebRequest
    {
        public CustomWebRequest(NetworkPayload payload, string method)
            : base(payload.GetFullUrl(), method)
        {
            // The buffer keeps the answer, so callers can read downloadHandler.text after
            // SendAsync.
            downloadHandler = new DownloadHandlerBuffer();
            if (payload.body != null)
            {
                // UTF8Encoding(false) writes no byte-order mark, so the body starts with its first
                // character.
                uploadHandler = new UploadHandlerRaw(new UTF8Encoding(false).GetBytes(payload.body));
            }
            if (payload.isJson)
            {
                SetRequestHeader("Content-Type", "application/json");
            }
            if (payload.headers != null)
            {
                foreach (KeyValuePair<string, string> header in payload.headers)
                {
                    SetRequestHeader(header.Key, header.Value);
                }
            }
        }

        /// <summary>Sends the request; completes when it has ended (see <see cref="UnityWebRequest.error"/>).</summary>
        public async FSTask SendAsync()
        {
            SendWebRequest();
            // Polls isDone once per frame instead of blocking; a failed request does not throw
            // here, so callers check error after the await.
            while (!isDone)
            {
                await FSTask.NextFrame();
            }
        }
    }
}
