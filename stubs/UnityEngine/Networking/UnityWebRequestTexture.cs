// Stand-in for Unity's UnityEngine.Networking.UnityWebRequestTexture (the engine is not here):
// makes GET requests whose body is decoded into a Texture2D.
namespace UnityEngine.Networking
{
    /// <summary>Helpers to download textures.</summary>
    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return GetTexture(uri, false);
        }

        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        }
    }
}
