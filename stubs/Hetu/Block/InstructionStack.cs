// Stand-in for the block IDE's Hetu.Block.InstructionStack settings (the block IDE is not here):
// how many instructions a script may run in one frame.
namespace Hetu.Block
{
    /// <summary>Settings of running scripts.</summary>
    public static class InstructionStack
    {
        /// <summary>How many instructions one script may run in one frame before it yields.</summary>
        public static int MaxExecute = 100;
    }
}
