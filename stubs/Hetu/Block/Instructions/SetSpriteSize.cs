// Stand-in for the block IDE's Hetu.Block.Instructions.SetSpriteSize (the block IDE is not here):
// the bounds of the "set size to %" block. The IDE's own bounds are not known here; 5% to 500%
// are a guess.
namespace Hetu.Block.Instructions
{
    /// <summary>The bounds of a sprite's size in percent.</summary>
    public static class SetSpriteSize
    {
        /// <summary>The smallest size in percent.</summary>
        public const float MIN_SIZE = 5f;

        /// <summary>The largest size in percent.</summary>
        public const float MAX_SIZE = 500f;
    }
}
