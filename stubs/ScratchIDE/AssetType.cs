// Stand-in for the block IDE's ScratchIDE.AssetType (the block IDE is not here): the kinds of asset
// a property can pick, by the ids the asset picker uses, and the kinds of the IDE's stored assets.
namespace ScratchIDE
{
    /// <summary>The kinds of asset a property can pick (asset picker ids).</summary>
    public static class AssetType
    {

        /// <summary>An icon, stored as its name.</summary>
        public const int UIIcon = 100009;

        /// <summary>A sound of the IDE's storage.</summary>
        public static readonly Storage.TypeItem Sound = new Storage.TypeItem("Sound", "audio/x-wav", Storage.DataFormat.WAV);

        /// <summary>A vector image (SVG) of the IDE's storage.</summary>
        public static readonly Storage.TypeItem ImageVector = new Storage.TypeItem("ImageVector", "image/svg+xml", Storage.DataFormat.SVG);

        /// <summary>A bitmap image (PNG) of the IDE's storage.</summary>
        public static readonly Storage.TypeItem ImageBitmap = new Storage.TypeItem("ImageBitmap", "image/png", Storage.DataFormat.PNG);
    }
}
