namespace VeryFS.Framework.Runtime
{
    /// <summary>Folder names and hosts that the framework and the app share.</summary>
    public static class Constants
    {
        /// <summary>
        /// The folder, under the persistent-data folder, that downloaded assets lie in: the
        /// persistent-data folder itself, where <see cref="ResourceModule.GetResourceFullPath"/>
        /// looks first.
        /// </summary>
        public const string AssetRootDirectory = "";

        /// <summary>The HTTP host that the app's requests go to now (the gateway of the settings).</summary>
        public static string HttpHost
        {
            get { return Scripts.Application.Models.GlobalSettings.HttpGatewayUrl; }
        }

        /// <summary>The host that released builds talk to: the settings' default gateway.</summary>
        public const string ReleaseHttpHost = "http://127.0.0.1:8080";

        /// <summary>The second brand's release host: the same gateway in this build.</summary>
        public const string ReleaseHttpHost_zy = ReleaseHttpHost;
    }
}
