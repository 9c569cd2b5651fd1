using System.IO;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// File writes that make the folders they need first, and a folder delete that does not
    /// mind a missing folder.
    /// </summary>
    public static class FileModule
    {
        /// <summary>Writes the rest of <paramref name="data"/> to the file (replacing it).</summary>
        public static void Write(string path, Stream data)
        {
            MakeParent(path);
            using (var file = File.Create(path))
            {
                data.CopyTo(file);
            }
        }

        /// <summary>Writes the bytes to the file (replacing it).</summary>
        public static void WriteAllBytes(string path, byte[] bytes)
        {
            MakeParent(path);
            File.WriteAllBytes(path, bytes ?? new byte[0]);
        }

        /// <summary>Writes the text (UTF-8) to the file (replacing it).</summary>
        public static void WriteAllText(string path, string text)
        {
            MakeParent(path);
            File.WriteAllText(path, text ?? string.Empty);
        }

        /// <summary>Deletes the folder and all it holds, when it is there.</summary>
        public static void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        private static void MakeParent(string path)
        {
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }
    }
}
