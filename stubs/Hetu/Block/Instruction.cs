// Stand-in for the block IDE's Hetu.Block.Instruction (the block IDE is not here): the code that a
// block runs.
namespace Hetu.Block
{
    /// <summary>
    /// The runnable part of a block. Execution returns the index of the next instruction to run.
    /// </summary>
    public abstract class Instruction
    {
        /// <summary>The block this instruction belongs to; set when the block is made.</summary>
        public Block block;

        /// <summary>The index of this instruction in its script.</summary>
        public int Index { get; set; }

        /// <summary>The index of the instruction that follows this one.</summary>
        public int NextIndex => Index + 1;

        /// <summary>Whether the instruction writes trace lines as it runs.</summary>
        public bool debug;

        /// <summary>Whether the debugger may stop on this instruction.</summary>
        public virtual bool CanDebug => false;

        /// <summary>Whether the instruction reads an attribute of its target.</summary>
        public virtual bool IsAttribute => false;
    }
}
