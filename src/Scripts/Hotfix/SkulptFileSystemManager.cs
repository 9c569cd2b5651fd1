using System.IO;
using System.Text;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The code IDE's project files on disk; relative paths are under the IDE's folder in the
    /// app's data directory.
    /// </summary>
    public class SkulptFileSystemManager
    {
        /// <summary>The folder that relative paths are under.</summary>
        public string RootPath = Path.Combine(UnityEngine.Application.persistentDataPath, "ide");

        private string FullPath(string path)
        {
            return Path.IsPathRooted(path) ? path : Path.Combine(RootPath, path);
        }

        /// <summary>The bytes of the file at <paramref name="path"/>; null when it does not exist.</summary>
        public byte[] ReadTextToBytes(string path)
        {
            string full = FullPath(path);
            return File.Exists(full) ? File.ReadAllBytes(full) : null;
        }

        /// <summary>Writes <paramref name="text"/> (UTF-8) to the file at <paramref name="path"/>.</summary>
        public void WriteText(string path, string text)
        {
            string full = FullPath(path);
            string dir = Path.GetDirectoryName(full);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllText(full, text ?? string.Empty, new UTF8Encoding(false));
        }
    }
}
