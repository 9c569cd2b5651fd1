// Stand-in for Unity's UnityEngine.Networking.DownloadHandlerBuffer (the engine is not here): keeps
// a web request's body in memory.
using System.IO;

namespace UnityEngine.Networking
{
    /// <summary>Keeps the downloaded body in memory.</summary>
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        private readonly MemoryStream buffer = new MemoryStream();

        protected override byte[] GetData()
        {
            return buffer.ToArray();
        }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            buffer.Write(data, 0, dataLength);
            return true;
        }
    }
}
