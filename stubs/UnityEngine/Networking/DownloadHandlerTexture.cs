// Stand-in for Unity's UnityEngine.Networking.DownloadHandlerTexture (the engine is not here): keeps
// the body and decodes it (PNG or JPEG) into a Texture2D.
using System.IO;

namespace UnityEngine.Networking
{
    /// <summary>Downloads an image into a Texture2D.</summary>
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private readonly MemoryStream buffer = new MemoryStream();
        private Texture2D decoded;

        public DownloadHandlerTexture()
        {
        }

        public DownloadHandlerTexture(bool readable)
        {
        }

        /// <summary>The decoded image, or null if the body is not an image this stand-in reads.</summary>
        public Texture2D texture
        {
            get
            {
                if (decoded == null && isDone)
                {
                    Texture2D t = new Texture2D(2, 2);
                    if (t.LoadImage(buffer.ToArray()))
                    {
                        decoded = t;
                    }
                }
                return decoded;
            }
        }

        protected override byte[] GetData()
        {
            return buffer.ToArray();
        }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            buffer.Write(data, 0, dataLength);
            return true;
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            DownloadHandlerTexture handler = www.downloadHandler as DownloadHandlerTexture;
            return handler != null ? handler.texture : null;
        }
    }
}
