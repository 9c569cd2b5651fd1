// Stand-in for the block IDE's Hetu.Block.Instructions.Operation (the block IDE is not here): a block that
// reports a value.
using Hetu.Block;
using VeryFS.Creation.Runtime;

namespace Hetu.Block.Instructions
{
    /// <summary>An instruction that reports a value.</summary>
    public abstract class Operation : Instruction
    {
        /// <summary>The value this operation reports; reused between runs.</summary>
        protected readonly SimpleValue mValue = new SimpleValue();

        /// <summary>Computes and returns the reported value.</summary>
        public virtual SimpleValue ReturnValue(IInstructionStack stack)
        {
            return mValue;
        }
    }
}
