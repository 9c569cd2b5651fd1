namespace Scripts.Hotfix
{
    /// <summary>Where the login page's account calls go.</summary>
    public static class LoginPage
    {
        /// <summary>
        /// Base URL of the account service (verify codes and the like), without a closing '/':
        /// the gateway of <see cref="Scripts.Application.Models.GlobalSettings"/>.
        /// </summary>
        public static string LoginHost
        {
            get { return Scripts.Application.Models.GlobalSettings.HttpGatewayUrl.TrimEnd('/'); }
        }
    }
}
