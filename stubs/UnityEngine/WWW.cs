// Stand-in for Unity's old UnityEngine.WWW (the engine is not here): a GET request started at once
// through UnityWebRequest; a coroutine can yield it until it is done.
using System;
using UnityEngine.Networking;

namespace UnityEngine
{
    /// <summary>A simple web download (obsolete in the engine; kept for its callers).</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly UnityWebRequest request;

        public WWW(string url)
        {
            this.url = url;
            request = UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public string url { get; private set; }

        public bool isDone
        {
            get { return request.isDone; }
        }

        public string error
        {
            get { return request.isDone ? request.error : null; }
        }

        public byte[] bytes
        {
            get { return request.isDone && request.downloadHandler != null ? request.downloadHandler.data : new byte[0]; }
        }

        public string text
        {
            get { return request.isDone && request.downloadHandler != null ? request.downloadHandler.text : string.Empty; }
        }

        public override bool keepWaiting
        {
            get { return !request.isDone; }
        }

        public void Dispose()
        {
            request.Dispose();
        }
    }
}
