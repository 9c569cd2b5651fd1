using System;
using System.IO;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A small local store: text records by folder and key, one file each under the app's
    /// persistent data folder.
    /// </summary>
    public class AppLocalStorageUtil
    {
        private readonly string _root;

        public AppLocalStorageUtil()
            : this(Path.Combine(UnityEngine.Application.persistentDataPath, "LocalStorage"))
        {
        }

        public AppLocalStorageUtil(string root)
        {
            _root = root;
        }

        private string FilePath(string folder, string key)
        {
            return Path.Combine(_root, folder ?? "", key + ".txt");
        }

        /// <summary>True when a record is stored under folder and key.</summary>
        public bool IsExistsData(string folder, string key)
        {
            return File.Exists(FilePath(folder, key));
        }

        /// <summary>Writes (or replaces) the record under folder and key.</summary>
        public void UpdateData(string folder, string key, string data)
        {
            var path = FilePath(folder, key);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, data ?? "");
            }
            catch (Exception e)
            {
                Debug.LogError($"[LocalStorage] write {path} failed: {e.Message}");
            }
        }

        /// <summary>The record under folder and key, or null.</summary>
        public string ReadData(string folder, string key)
        {
            var path = FilePath(folder, key);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
    }
}
