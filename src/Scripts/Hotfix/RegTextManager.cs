using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Indexes of the IDE's prompt texts by key: the first key asked for gets 0, the next new
    /// key 1, and so on; a key keeps its index.
    /// </summary>
    public static class RegTextManager
    {
        private static readonly Dictionary<string, int> Indexes = new Dictionary<string, int>();

        public static int GetTextIndex(string key)
        {
            if (!Indexes.TryGetValue(key, out int index))
            {
                index = Indexes.Count;
                Indexes[key] = index;
            }
            return index;
        }
    }
}
