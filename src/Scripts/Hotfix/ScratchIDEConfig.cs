namespace Scripts.Hotfix
{
    /// <summary>The IDE's settings: where its JS code is downloaded from.</summary>
    public class ScratchIDEConfig
    {
        /// <summary>The JS code server's base URL (ends with a slash).</summary>
        public string sourceServerUrl = Scripts.Application.Models.GlobalSettings.HttpGatewayUrl + "/ide/js/";
    }
}
