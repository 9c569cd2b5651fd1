/*
 * Gives names to the numeric statuses the app checks in server replies, and turns any status into
 * a log string through Describe. Describe never throws; an unknown number falls through to its
 * plain decimal text.
 */
namespace Scripts.Hotfix
{
    /// <summary>The server statuses that the app tells apart, and their descriptions for logs.</summary>
    public static class HttpErrorCode
    {
        public const int Success = 0;
        public const int DeviceBusy = 5004;
        public const int CodeRejected = 5005;
        public const int WifiDeviceBusy = 5006;
        public const int DeviceBusyOther = 5028;
        public const int FaceCaptureRetry = 431003;
        public const int InappropriateContent = 3331201;

        /// <summary>The status with its meaning where known, e.g. "5005 (code rejected)".</summary>
        public static string Describe(int code)
        {
            switch (code)
            {
                case Success:
                    return "0 (success)";
                // Three codes share one text; for example, 5006 gives "5006 (device busy)".
                case DeviceBusy:
                case WifiDeviceBusy:
                case DeviceBusyOther:
                    return code + " (device busy)";
                case CodeRejected:
                    return code + " (code rejected)";
                case FaceCaptureRetry:
                    return code + " (face capture failed, may retry)";
                case InappropriateContent:
                    return code + " (inappropriate content)";
                // HandlerUtil.NoStatus has to differ from every constant above, because C# rejects
                // duplicate case labels.
                case HandlerUtil.NoStatus:
                    return code + " (no status in reply)";
                default:
                    return code.ToString();
            }
        }
    }
}
