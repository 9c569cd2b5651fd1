namespace Scripts.Hotfix
{
    /// <summary>Addresses of the code services, under the app's HTTP gateway.</summary>
    public static class DarkaConstDefine
    {
        /// <summary>Translates and explains C++ compiler errors for learners.</summary>
        public static string ErrorTranslateUrl =>
            Scripts.Application.Models.GlobalSettings.HttpGatewayUrl.TrimEnd('/') + "/code/error/translate";
    }
}
