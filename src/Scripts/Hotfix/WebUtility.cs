using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// HTTP helpers of the IDE. This name hides System.Net.WebUtility inside Scripts.Hotfix, so
    /// its encoders are handed on here.
    /// </summary>
    public static class WebUtility
    {
        public static string UrlEncode(string value) => System.Net.WebUtility.UrlEncode(value);

        public static string UrlDecode(string value) => System.Net.WebUtility.UrlDecode(value);

        /// <summary>The bytes at a URL; null when the request failed.</summary>
        public static FSTask<byte[]> RequestHttpByte(string url)
        {
            return AppWebAPI.RequestAsync(url, HttpMethodType.GET, null, null, false, false);
        }
    }
}
