using System.IO;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Data files dropped under the app's data folder.</summary>
    public static class DropDataManager
    {
        private static string FullPath(string path) => UnityEngine.Application.persistentDataPath + path;

        /// <summary>The file's text when it exists; otherwise empty.</summary>
        public static string CheckFileExists(string path)
        {
            string full = FullPath(path);
            return File.Exists(full) ? File.ReadAllText(full) : string.Empty;
        }

        /// <summary>Reads the file's text (empty when it is missing).</summary>
        public static async FSTask<string> LoadFromFile(string path)
        {
            await FSTask.Yield();
            return CheckFileExists(path);
        }
    }
}
