// Stand-in for the 3D creation engine's loaded file contents (the engine is not here).
namespace VeryFS.Creation.Common
{
    /// <summary>The bytes of a loaded file.</summary>
    public class StorageData
    {
        private readonly byte[] mBytes;

        public StorageData(byte[] bytes)
        {
            mBytes = bytes ?? new byte[0];
        }

        /// <summary>The file's bytes.</summary>
        public byte[] GetBytes()
        {
            return mBytes;
        }
    }
}
