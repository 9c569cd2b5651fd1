namespace Scripts.Application.Models
{
    /// <summary>
    /// App-wide settings: the servers the app talks to, the pages it links to and the IDs it
    /// sends. They are plain static fields so that the start-up (the host) can point them at the
    /// servers it runs; by default every server is on this machine (127.0.0.1) and every ID is
    /// empty.
    /// </summary>
    public static class GlobalSettings
    {
        /// <summary>Name of the app; course pages pick their section from it.</summary>
        public static string AppName = string.Empty;

        /// <summary>Base URL of the HTTP gateway all API paths are appended to.</summary>
        public static string HttpGatewayUrl = "http://127.0.0.1:8080";

        /// <summary>The service that turns a code-check script into its rule JSON (this machine by default).</summary>
        public static string WebRegexServerUrl = "http://127.0.0.1:8080/textjs/parse";

        /// <summary>Cookies the gateway handed out at login, sent with later page loads.</summary>
        public static string Cookies = string.Empty;

        public static string AdCampaignUrl = "http://127.0.0.1:8080/ad-campaign";
        public static string LearningReportUrl = "http://127.0.0.1:8080/learning-report?templateId={0}&userId={1}&flag={2}&courseId={3}&classId={4}&mode={5}&unitId={6}";
        public static string T1LearningReportUrl = "http://127.0.0.1:8080/t1/learning-report?templateId={0}&userId={1}&flag={2}&courseId={3}&classId={4}&mode={5}&unitId={6}";
        public static string UserProtocolUrl = "http://127.0.0.1:8080/protocol/user";
        public static string PrivacyUrl = "http://127.0.0.1:8080/protocol/privacy";
        public static string ChildrenPrivacyUrl = "http://127.0.0.1:8080/protocol/children-privacy";
        public static string PurchasePrivacyUrl = "http://127.0.0.1:8080/protocol/purchase";
        public static string QualificationUrl = "http://127.0.0.1:8080/protocol/qualification";

        /// <summary>Prefix of the student's IM user id, as in "student:123".</summary>
        public static string IMReveiverPrefix = "student";
        public static string IMAppID = string.Empty;
        public static string RongYunKey = string.Empty;
        public static string RongYunKeyDev = string.Empty;

        /// <summary>Whether the login page offers the guest login.</summary>
        public static bool EnableGuestLogin;

        /// <summary>
        /// Captcha app id, client name and business type per operating system (Windows, macOS,
        /// Android, iOS, in PlatformDetector's order); the three arrays have the same length.
        /// </summary>
        public static string[] CaptchaAppIds = { string.Empty, string.Empty, string.Empty, string.Empty };
        public static string[] Clientnames = { "windows", "mac", "android", "ios" };
        public static string[] BusinessTypes = { string.Empty, string.Empty, string.Empty, string.Empty };
    }
}
