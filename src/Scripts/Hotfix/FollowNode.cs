/*
 * Makes the target UI object follow another object, found by name under the stack root, at a named
 * node. An empty name or "none" sets Follow to null.
 */
using Hetu.Block;
using VeryFS.Creation.Runtime;

namespace Scripts.Hotfix
{
    public class FollowNode : Statement
    {
        public override int Execute(IInstructionStack stack)
        {
            string targetName = block.GetParameterValue(stack, 0).AsString;
            string node = block.GetParameterValue(stack, 1).AsString;
            
            Object target = null;
            if (!string.IsNullOrEmpty(targetName)&& targetName != "none")
            {
                target = stack.Root.Select(x => x.Name == targetName);
            }
            if (stack.Target is VeryFS.Creation.Runtime.UIObject objTarget)
            {
                // The offset is read first and written back last, so setting Follow and FollowNode
                // leaves it as it was.
                var offset = objTarget.FollowOffset;
                objTarget.Follow = target;
                objTarget.FollowNode = node;
                objTarget.FollowOffset = offset;
            }
            return NextIndex;
        }
}
}
