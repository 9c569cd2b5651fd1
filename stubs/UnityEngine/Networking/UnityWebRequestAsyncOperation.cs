// Stand-in for Unity's UnityEngine.Networking.UnityWebRequestAsyncOperation (the engine is not
// here): the operation SendWebRequest returns; the frame loop completes it when the request is over.
namespace UnityEngine.Networking
{
    /// <summary>The running send of a UnityWebRequest.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; internal set; }

        public override float progress
        {
            get { return isDone ? 1f : Mathf.Max(0f, webRequest.downloadProgress); }
        }

        internal override bool PollDone()
        {
            return webRequest.Pump();
        }
    }
}
