// Stand-in for Unity's UnityEngine.Networking.DownloadHandlerScript (the engine is not here): a
// download handler whose subclass receives the body bytes itself.
namespace UnityEngine.Networking
{
    /// <summary>Base class for download handlers written in script.</summary>
    public class DownloadHandlerScript : DownloadHandler
    {
        public DownloadHandlerScript()
        {
        }

        public DownloadHandlerScript(byte[] preallocatedBuffer)
        {
        }
    }
}
