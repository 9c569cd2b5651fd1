using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The last position (index) seen on each page, kept while the app runs.</summary>
    public class NavigationCache
    {
        private readonly Dictionary<string, int> _indexes = new Dictionary<string, int>();

        public void SetCacheIndex(string page, int index)
        {
            _indexes[page] = index;
        }

        public bool TryGetCacheIndex(string page, out int index)
        {
            return _indexes.TryGetValue(page, out index);
        }

        public void ClearCacheIndex(string page)
        {
            _indexes.Remove(page);
        }
    }
}
