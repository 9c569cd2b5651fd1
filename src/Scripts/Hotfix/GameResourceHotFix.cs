using System.Collections.Generic;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Downloads the game's hot-fix resources, keeping what it fetched.</summary>
    public static class GameResourceHotFix
    {
        private static readonly Dictionary<string, byte[]> _cache = new Dictionary<string, byte[]>();

        public static async FSTask<byte[]> GetResourceBytes(string url, bool useCache = true, bool overrideCache = false)
        {
            if (useCache && !overrideCache && _cache.TryGetValue(url, out byte[] cached)) return cached;
            byte[] bytes = await ServiceRequester.GetBytes(url);
            if (bytes != null && (useCache || overrideCache)) _cache[url] = bytes;
            return bytes;
        }
    }
}
