using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Zip archive helpers.
    /// </summary>
    public static class ZipUtils
    {
        /// <summary>
        /// Packs every (entry name, bytes) pair into one zip archive and returns its bytes. Null
        /// byte arrays give empty entries.
        /// </summary>
        public static byte[] ZipDictionary(Dictionary<string, byte[]> entries)
        {
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (var pair in entries)
                    {
                        var entry = archive.CreateEntry(pair.Key);
                        using (var entryStream = entry.Open())
                        {
                            if (pair.Value != null)
                            {
                                entryStream.Write(pair.Value, 0, pair.Value.Length);
                            }
                        }
                    }
                }
                return stream.ToArray();
            }
        }
    }
}
