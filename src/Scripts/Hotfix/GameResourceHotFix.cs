using System.Collections.Generic;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Downloads the game's hot-fix resources, keeping what it fetched.</summary>
    public static class GameResourceHotFix
    {
        private static readonly Dictionary<string, byte[]> _cache = new Dictionary<string, byte[]>();

        /// <summary>
        /// The resource's bytes, or null when there is no URL or no answer; a URL without a scheme
        /// (//host/path) is fetched over https.
        /// </summary>
        public static async FSTask<byte[]> GetResourceBytes(string url, bool useCache = true, bool overrideCache = false)
        {
            if (string.IsNullOrEmpty(url)) return null;
            if (useCache && !overrideCache && _cache.TryGetValue(url, out byte[] cached)) return cached;
            byte[] bytes = await ServiceRequester.GetBytes(WebAPI.AddHttpPrefix(url));
            if (bytes != null && (useCache || overrideCache)) _cache[url] = bytes;
            return bytes;
        }
    }
}
