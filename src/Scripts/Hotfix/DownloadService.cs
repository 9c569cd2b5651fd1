using System;
using System.Collections.Generic;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Downloads files' bytes, keeping them in memory for later requests of the same URL.</summary>
    public static class DownloadService
    {
        private static readonly Dictionary<string, byte[]> _cache = new Dictionary<string, byte[]>();

        /// <summary>
        /// The bytes at <paramref name="url"/> (null when the request fails). With
        /// <paramref name="useCache"/>, a URL already downloaded is answered from memory.
        /// <paramref name="onProgress"/> gets 1 when the download is done.
        /// </summary>
        public static async FSTask<byte[]> DownloadDataTaskAsync(string url, Action<float> onProgress, bool useCache)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            byte[] bytes;
            if (useCache && _cache.TryGetValue(url, out bytes))
            {
                onProgress?.Invoke(1f);
                return bytes;
            }
            bytes = await ServiceRequester.GetBytes(url);
            if (bytes != null)
            {
                _cache[url] = bytes;
                onProgress?.Invoke(1f);
            }
            return bytes;
        }
    }
}
