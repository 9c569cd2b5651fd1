// Stand-in for the block IDE's Hetu.Block.IInstructionStack (the block IDE is not here): what a
// running script sees.
using VeryFS.Creation.Common;
using VeryFS.Creation.Runtime;

namespace Hetu.Block
{
    /// <summary>The running state a block's instruction works on.</summary>
    public interface IInstructionStack
    {
        /// <summary>The object the script belongs to.</summary>
        Object Target { get; }

        /// <summary>The scene the script runs in.</summary>
        Scene Scene { get; }

        /// <summary>The root object of the running project.</summary>
        Object Root { get; }

        /// <summary>The context of the running project.</summary>
        CreationContext Context { get; }
    }
}
