using System.IO;

namespace Scripts.Hotfix
{
    /// <summary>Helpers for unpacking files.</summary>
    public static class UnzipFileUtility
    {
        /// <summary>Writes the bytes to the file, making its folder first.</summary>
        public static void DirectFileWriteWithDirCreate(string filePath, byte[] content)
        {
            string dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllBytes(filePath, content);
        }
    }
}
