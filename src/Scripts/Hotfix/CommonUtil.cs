namespace Scripts.Hotfix
{
    /// <summary>Small helpers shared by the proxies.</summary>
    public static class CommonUtil
    {
        /// <summary>
        /// The cache key of <paramref name="name"/> for a business: the name alone when there is
        /// no business key, else the business key, an underscore and the name.
        /// </summary>
        public static string BuildCacheKey(string businessKey, string name)
        {
            return string.IsNullOrEmpty(businessKey) ? name : businessKey + "_" + name;
        }
    }
}
