// Stand-in for the 3D creation engine's VeryFS.Creation.Common.CloudStorage (the engine is not
// here): the cache of files loaded from the cloud, by URL.
using System.Collections.Generic;

namespace VeryFS.Creation.Common
{
    /// <summary>The files loaded from the cloud, by URL.</summary>
    public class CloudStorage
    {
        private static CloudStorage sInstance;

        private readonly Dictionary<string, CloudFile> mFiles = new Dictionary<string, CloudFile>();

        public static CloudStorage Instance => sInstance ?? (sInstance = new CloudStorage());

        /// <summary>The cached file for <paramref name="url"/>, made when there is none.</summary>
        public T GetOrCreate<T>(string url, string version = "")
            where T : CloudFile, new()
        {
            var key = url ?? string.Empty;
            if (mFiles.TryGetValue(key, out var f) && f is T t)
            {
                return t;
            }
            t = Create<T>(url, version);
            mFiles[key] = t;
            return t;
        }

        /// <summary>A new file for <paramref name="url"/>, not cached.</summary>
        public T Create<T>(string url, string version = "")
            where T : CloudFile, new()
        {
            var t = new T();
            t.Init(url, version);
            return t;
        }

        /// <summary>Drops every cached file.</summary>
        public void Release()
        {
            mFiles.Clear();
        }
    }
}
