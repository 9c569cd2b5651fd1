using System.IO;

namespace Scripts.Hotfix
{
    /// <summary>File helpers for the code screens' local saves.</summary>
    public static class ExtendIO
    {
        /// <summary>Whether <paramref name="path"/> names an existing file (false for an empty path).</summary>
        public static bool ExistFile(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        /// <summary>The bytes of the file at <paramref name="path"/>, or null when there is no such file.</summary>
        public static byte[] ReadBytes(string path)
        {
            return ExistFile(path) ? File.ReadAllBytes(path) : null;
        }
    }
}
