/*
 * Supplies the target list for a child-property block: when parameter 1 is "icon" it returns
 * IconDropList's icon list, otherwise the base list.
 */
using Hetu.Block;
using Hetu.Block.Instructions;
namespace Scripts.Hotfix
{
    public class ChildPropertyTargetList : DropListOperation
    {
        Block owner;
        public ChildPropertyTargetList(Block owner):base((string[])null)
        {
            this.owner = owner;
        }

        public override DropListItem GetDropListItem(IInstructionStack stack)
        {
            string prop = owner.GetParameterValue(stack, 1).AsString;
            if(prop == "icon")
            {
                return IconDropList.BuildIconDropList(stack);
            }
            return base.GetDropListItem(stack);
        }
    }
}
