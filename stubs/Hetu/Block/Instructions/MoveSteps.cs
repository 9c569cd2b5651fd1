// Stand-in for the block IDE's Hetu.Block.Instructions.MoveSteps (the block IDE is not here): how
// far one "step" of the move blocks goes.
namespace Hetu.Block.Instructions
{
    /// <summary>How far one step of the move blocks goes.</summary>
    public static class MoveSteps
    {
        /// <summary>One step on the 2D stage, in UI pixels.</summary>
        public const float OneStep2D = 10f;

        /// <summary>One step in the 3D world, in world units.</summary>
        public const float OneStep = 1f;
    }
}
