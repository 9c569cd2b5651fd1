/*
 * Holds the server manifest's raw bytes, a ResourceManifest object and an array of
 * ResourceManifestFile entries; all three start as null.
 */
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    class DownloadData
    {
        public byte[] serverManifestBytes   = null;
        public ResourceManifest serveManifest = null;
        public ResourceManifestFile[] arrayDiff = null;
    }
}
