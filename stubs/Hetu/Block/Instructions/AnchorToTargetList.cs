// Stand-in for the block IDE's Hetu.Block.Instructions.AnchorToTargetList (the block IDE is not
// here): the list of objects that a block's object may be anchored to.
using System.Collections.Generic;
using VeryFS.Creation.Runtime;
using Object = VeryFS.Creation.Runtime.Object;

namespace Hetu.Block.Instructions
{
    /// <summary>Lists the names of the objects (other than the script's own) to anchor to.</summary>
    public class AnchorToTargetList : DropListOperation
    {
        private readonly Block mBlock;
        private readonly bool mSeperate;

        public AnchorToTargetList(Block block, bool seperate)
        {
            mBlock = block;
            mSeperate = seperate;
        }

        public override string[] GetItems(IInstructionStack stack)
        {
            var names = new List<string>();
            if (stack?.Root != null)
            {
                stack.Root.Traverse((Object x) =>
                {
                    if (x != null && x != stack.Target && !names.Contains(x.Name))
                    {
                        names.Add(x.Name);
                    }
                });
            }
            return names.ToArray();
        }
    }
}
