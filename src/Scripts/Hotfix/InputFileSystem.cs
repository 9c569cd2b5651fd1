using System;
using System.IO;

namespace Scripts.Hotfix
{
    /// <summary>The files of a project's workspace, given to the page as file URLs.</summary>
    public class InputFileSystem
    {
        private readonly string _root;

        public InputFileSystem(string root)
        {
            _root = root ?? string.Empty;
        }

        /// <summary>The URL of <paramref name="path"/> (relative to the workspace, or absolute); null for no path.</summary>
        public string GetURL(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            if (path.Contains("://"))
            {
                return path;
            }
            string full = Path.IsPathRooted(path) ? path : Path.Combine(_root, path.TrimStart('/', '\\'));
            return new Uri(Path.GetFullPath(full)).AbsoluteUri;
        }
    }
}
