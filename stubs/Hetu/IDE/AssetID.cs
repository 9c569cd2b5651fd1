// Stand-in for the block IDE's Hetu.IDE.AssetID (the block IDE is not here): scene assets by id:
// where each is and what it needs loaded first.
using System;
using System.Collections.Generic;

namespace Hetu.IDE
{
    /// <summary>Scene assets by id: their URLs and the assets they need first. The app registers them.</summary>
    public static class AssetID
    {
        private static readonly Dictionary<int, string> sUrls = new Dictionary<int, string>();
        private static readonly Dictionary<int, string[]> sDependencies = new Dictionary<int, string[]>();

        /// <summary>The URL of asset <paramref name="id"/> ("" when unknown).</summary>
        public static string GetUrl(int id)
        {
            return sUrls.TryGetValue(id, out var url) ? url : string.Empty;
        }

        /// <summary>The URLs asset <paramref name="id"/> needs loaded first (none when unknown).</summary>
        public static string[] GetDependencies(int id)
        {
            return sDependencies.TryGetValue(id, out var deps) ? (string[])deps.Clone() : Array.Empty<string>();
        }
    }
}
