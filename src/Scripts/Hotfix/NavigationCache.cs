using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The last position (index) seen on each page, kept while the app runs.</summary>
    public class NavigationCache
    {
        private readonly Dictionary<string, int> _indexes = new Dictionary<string, int>();

        public void ClearCacheIndex(string page)
        {
            _indexes.Remove(page);
        }
    }
}
