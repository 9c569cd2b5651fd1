// Stand-in for Unity's UnityEngine.Networking.UploadHandlerFile (the engine is not here): sends a file's contents.
using System.IO;

namespace UnityEngine.Networking
{
    /// <summary>Sends a file as the request body.</summary>
    public sealed class UploadHandlerFile : UploadHandler
    {
        private readonly string path;

        public UploadHandlerFile(string filePath)
        {
            path = filePath;
        }

        internal override byte[] GetData()
        {
            return File.ReadAllBytes(path);
        }
    }
}
