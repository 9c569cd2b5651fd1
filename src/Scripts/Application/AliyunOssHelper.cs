using System.Collections.Generic;

namespace Scripts.Application
{
    /// <summary>
    /// Object-storage helpers: the domains whose files are fetched through signed URLs.
    /// </summary>
    public static class AliyunOssHelper
    {
        private static readonly HashSet<string> EnabledDomains = new HashSet<string>();

        /// <summary>Adds a storage domain whose URLs are signed.</summary>
        public static void AddEnableDomain(string domain)
        {
            if (!string.IsNullOrEmpty(domain))
            {
                EnabledDomains.Add(domain);
            }
        }
    }
}
