// Stand-in for Unity's UnityEngine.Networking.UploadHandlerRaw (the engine is not here): sends a byte array.
namespace UnityEngine.Networking
{
    /// <summary>Sends the given bytes as the request body.</summary>
    public sealed class UploadHandlerRaw : UploadHandler
    {
        private readonly byte[] bytes;

        public UploadHandlerRaw(byte[] data)
        {
            bytes = data;
        }

        internal override byte[] GetData()
        {
            return bytes;
        }
    }
}
