// Stand-in for the block IDE's Hetu.IDE.UI.Configs (the block IDE is not here): IDE-wide settings
// the app sets.
namespace Hetu.IDE.UI
{
    /// <summary>IDE-wide settings the app sets.</summary>
    public static class Configs
    {
        /// <summary>The host relative resource paths are resolved against.</summary>
        public static string OssHost = string.Empty;
    }
}
