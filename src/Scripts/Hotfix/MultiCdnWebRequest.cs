using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// What requests that may switch CDN domains share: the domain groups the server gave
    /// (<see cref="MultiCdnMgr.InitCdnConfig"/> sets them).
    /// </summary>
    public static class MultiCdnWebRequest
    {
        /// <summary>The CDN domain groups (null until they were loaded).</summary>
        public static List<CdnConfig> cdnConfigs;
    }
}
