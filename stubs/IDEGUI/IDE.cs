// Stand-in for the block IDE's IDEGUI.IDE settings (the block IDE is not here): switches the app
// sets for the IDE's stage.
namespace IDEGUI
{
    /// <summary>Switches the app sets for the IDE's stage.</summary>
    public static class IDE
    {
        /// <summary>Whether costume textures are compressed when no "touching colour" block needs their pixels.</summary>
        public static bool CompressWhenNoColorTouching;
    }
}
