// Stand-in for the block IDE's Hetu.Block.Instructions.AnchorBoneList (the block IDE is not here):
// the list of bones of the anchor target; the stand-in engine holds no skeletons, so it is empty.
namespace Hetu.Block.Instructions
{
    /// <summary>Lists the bones of the anchor target (none here: no skeletons are loaded).</summary>
    public class AnchorBoneList : DropListOperation
    {
        private readonly Block mBlock;
        private readonly bool mWithNone;

        public AnchorBoneList(Block block, bool withNone)
        {
            mBlock = block;
            mWithNone = withNone;
        }

        public override string[] GetItems(IInstructionStack stack)
        {
            return System.Array.Empty<string>();
        }
    }
}
