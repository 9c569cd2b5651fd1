namespace Scripts.Hotfix
{
    /// <summary>
    /// Reads an upload's result text: a URL when it succeeded; "error_" + the
    /// <see cref="EUploadError"/> flags as a number (+ "_" + the reason) when it failed; empty or
    /// null when no answer came.
    /// </summary>
    public static class UploadResultExtensions
    {
        private const string ErrorPrefix = "error_";

        /// <summary>Whether the upload succeeded (the text is a URL).</summary>
        public static bool IsNoErr(this string result)
        {
            return !string.IsNullOrEmpty(result) && !result.StartsWith(ErrorPrefix);
        }

        /// <summary>The failure's flags (None for a success, no answer or an error without flags).</summary>
        public static EUploadError GetErr(this string result)
        {
            if (string.IsNullOrEmpty(result) || !result.StartsWith(ErrorPrefix))
            {
                return EUploadError.None;
            }
            int end = ErrorPrefix.Length;
            while (end < result.Length && char.IsDigit(result[end]))
            {
                end++;
            }
            int flags;
            return int.TryParse(result.Substring(ErrorPrefix.Length, end - ErrorPrefix.Length), out flags)
                ? (EUploadError)flags
                : EUploadError.None;
        }

        /// <summary>Whether trying again may help: no answer came, or the failure has flags.</summary>
        public static bool IsNeedRetry(this string result)
        {
            return string.IsNullOrEmpty(result) || result.GetErr() != EUploadError.None;
        }
    }
}
