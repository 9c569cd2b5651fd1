using System.IO;

namespace Scripts.Hotfix
{
    /// <summary>File-system path helpers.</summary>
    public static class IOUtil
    {
        /// <summary>Appends <paramref name="part"/> to the directory <paramref name="root"/>, with one separator between them.</summary>
        public static string AppendPath(string root, string part)
        {
            return Path.Combine(root, part);
        }
    }
}
