namespace VeryFS.Framework.Runtime
{
    /// <summary>One file of a <see cref="ResourceManifest"/>: its path, content hash and size in bytes.</summary>
    public class ResourceManifestFile
    {
        public string name;
        public string hash;
        public ulong size;
    }
}
