// Stand-in for Unity's UnityEngine.Networking.DownloadHandlerFile (the engine is not here): writes a
// web request's body to a file.
using System.IO;

namespace UnityEngine.Networking
{
    /// <summary>Writes the downloaded body to a file.</summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string path;
        private readonly bool append;
        private FileStream stream;

        public DownloadHandlerFile(string path) : this(path, false)
        {
        }

        public DownloadHandlerFile(string path, bool append)
        {
            this.path = path;
            this.append = append;
        }

        public bool removeFileOnAbort { get; set; }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            if (stream == null)
            {
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                stream = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
            }
            stream.Write(data, 0, dataLength);
            return true;
        }

        protected override void CompleteContent()
        {
            if (stream == null)
            {
                ReceiveData(new byte[0], 0);
            }
            stream.Dispose();
            stream = null;
        }

        public override void Dispose()
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
        }
    }
}
