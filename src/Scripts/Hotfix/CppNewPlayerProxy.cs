using Scripts.Application.Models;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The player-side data of a C++ lesson: where its code services are reached.
    /// </summary>
    public class CppNewPlayerProxy
    {
        /// <summary>Builds the URLs of the lesson's code requests.</summary>
        public CppNewRequestDataProcessor RequestDataProcessor { get; } = new CppNewRequestDataProcessor();
    }

    /// <summary>
    /// Builds the request URLs of the C++ code services on the app's gateway.
    /// </summary>
    public class CppNewRequestDataProcessor
    {
        /// <summary>The URL that turns source into the generated (evaluated) tab content.</summary>
        public string GetGenerateTabUrl()
        {
            return GlobalSettings.HttpGatewayUrl.TrimEnd('/') + "/cpp/generate-tab";
        }
    }
}
