/*
 * Kills tweens in the scope chosen on the block. "all" walks every object under the root's parent,
 * and "others" does the same but skips the current target. Any other value, including "self",
 * kills only the target's tweens.
 */
using Hetu.Block;
using Hetu.Block.Instructions;

using VeryFS.Creation.Runtime;

using Hetu;
using Hetu.IDE;

using FairyGUI;

namespace Scripts.Hotfix
{
    internal sealed class StopAllAnimationMotions : Statement
    {
        public override int Execute(IInstructionStack stack)
        {
            var animType = this.block.GetParameterValue(stack, 0).AsString;
            switch (animType)
            {
                case "all":
                    stack.Context.global.root.Parent.Traverse(x => Hetu.IDE.AnimationTween.Kill(x));
                    break;
                case "others":
                    stack.Context.global.root.Parent.Traverse(x =>
                    {
                        if (x == stack.Target)
                        {
                            return;
                        }
                        Hetu.IDE.AnimationTween.Kill(x);
                    });
                    break;
                default:
                    // The "self" choice from the drop-list ends up here.
                    Hetu.IDE.AnimationTween.Kill(stack.Target);
                    break;
            }
            return NextIndex;
        }
    }
}
