using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>Resources already fetched, by URL, kept while the app runs.</summary>
    public class ResourceCache
    {
        public static readonly ResourceCache Instance = new ResourceCache();

        public Dictionary<string, byte[]> DataDic { get; } = new Dictionary<string, byte[]>();
    }
}
