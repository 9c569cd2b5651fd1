// Stand-in for Unity's UnityEngine.Networking.UnityWebRequestMultimedia (the engine is not here):
// makes GET requests whose body is read into an AudioClip.
namespace UnityEngine.Networking
{
    /// <summary>Helpers to download audio.</summary>
    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
        }
    }
}
