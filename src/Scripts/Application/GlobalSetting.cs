using Scripts.Application.Models;

namespace Scripts.Application
{
    /// <summary>
    /// The settings of the older API client under their older names. The API server is the HTTP
    /// gateway of <see cref="GlobalSettings"/>, so both names always give the same server.
    /// </summary>
    public static class GlobalSetting
    {
        public static string s_APIServerURL => GlobalSettings.HttpGatewayUrl;

        public static string s_AppId = string.Empty;
        public static string s_AppKey = string.Empty;

        /// <summary>Version of the signed API, sent in the "version" header.</summary>
        public static int s_API_GlobalVersion = 1;

        public static string GetGlobalAPIVersionString()
        {
            return s_API_GlobalVersion.ToString();
        }
    }
}
