// Stand-in for the block IDE's Hetu.IDE.BlockConfig (the block IDE is not here): settings of the
// block runtime.
namespace Hetu.IDE
{
    /// <summary>Settings of the block runtime.</summary>
    public static class BlockConfig
    {
        /// <summary>Whether a statement yields the frame after it runs (off while a stage plays at full speed).</summary>
        public static bool StatementYield = true;

        /// <summary>The volume of a project's background music (0..1).</summary>
        public static float MusicVolume = 0.6f;
    }
}
