// Stand-in for the block IDE's local resource store, LocalResourceStore (the block IDE is not here): resource files
// kept on disk by content hash.
using System;
using System.IO;

namespace Hetu.IDE
{
    /// <summary>Resource files kept on disk, one file per content hash, under <see cref="Root"/>.</summary>
    public static class LocalResourceStore
    {
        /// <summary>The folder the files are kept in.</summary>
        public static string Root = Path.Combine(Path.GetTempPath(), "hetu-resources");

        /// <summary>The path of the file with <paramref name="hash"/>.</summary>
        public static string PathOf(string hash)
        {
            if (string.IsNullOrEmpty(hash) || hash.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException("Bad resource hash: " + hash);
            }
            return Path.Combine(Root, hash);
        }

        /// <summary>Whether the file with <paramref name="hash"/> is kept.</summary>
        public static bool Has(string hash)
        {
            return !string.IsNullOrEmpty(hash) && hash.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && File.Exists(Path.Combine(Root, hash));
        }

        /// <summary>Keeps <paramref name="bytes"/> as the file with <paramref name="hash"/>.</summary>
        public static void Put(string hash, byte[] bytes)
        {
            Directory.CreateDirectory(Root);
            File.WriteAllBytes(PathOf(hash), bytes ?? new byte[0]);
        }
    }
}
