using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The hardware IDE's cached dropdown options (the boards' devices), by board name.</summary>
    public static class IHardwareIDECache
    {
        private static readonly Dictionary<string, List<string>> dropdownOptions = new Dictionary<string, List<string>>();

        /// <summary>True once the options of all boards have been loaded.</summary>
        public static bool CachedIDEInfo;

        /// <summary>Replaces the options of <paramref name="boardName"/>.</summary>
        public static void SetDropdownOptions(string boardName, List<string> options)
        {
            dropdownOptions[boardName ?? string.Empty] = new List<string>(options);
        }

        /// <summary>Forgets the options of every board.</summary>
        public static void ClearAllDropdownCache()
        {
            dropdownOptions.Clear();
        }
    }
}
