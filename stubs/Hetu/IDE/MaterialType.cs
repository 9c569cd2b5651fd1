// Stand-in for the block IDE's Hetu.IDE.MaterialType (the block IDE is not here): the kinds of
// material (asset) a creative project uses.
namespace Hetu.IDE
{
    /// <summary>The kinds of material a creative project uses.</summary>
    public enum MaterialType
    {
        Unknown,
        Ethos,
        Icon,
        LOOKS_IMAGE,
        LOOKS_VIDEO,
        MortonPPT,
        Package,
        RemoteText,
        SceneLibrary,
        UI,
        UIPackage,
        UI_SOUND,
        UI_VIDEO,
    }
}
