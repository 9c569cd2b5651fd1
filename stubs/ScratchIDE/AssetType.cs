// Stand-in for the block IDE's ScratchIDE.AssetType (the block IDE is not here): the kinds of asset
// a property can pick, by the ids the asset picker uses.
namespace ScratchIDE
{
    /// <summary>The kinds of asset a property can pick (asset picker ids).</summary>
    public static class AssetType
    {
        /// <summary>An item of a UI package, stored as its URL.</summary>
        public const int UIPackageItem = 100008;

        /// <summary>An icon, stored as its name.</summary>
        public const int UIIcon = 100009;
    }
}
