// Stand-in for the block IDE's Hetu.Block.Statement (the block IDE is not here): a block that does
// something and goes on.
namespace Hetu.Block
{
    /// <summary>An instruction that acts and returns the index of the next one.</summary>
    public abstract class Statement : Instruction
    {
        /// <summary>Runs the statement on <paramref name="stack"/> and returns the next index.</summary>
        public abstract int Execute(IInstructionStack stack);
    }
}
