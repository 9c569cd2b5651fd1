/*
 * Reports as a boolean whether the current target has a running tween, writing the result into the
 * inherited mValue and returning it.
 */
using VeryFS.Creation.Runtime;
using Hetu.Block;
using Hetu.Block.Instructions;

using Hetu;
using Hetu.IDE;

using FairyGUI;

namespace Scripts.Hotfix
{
    internal sealed class IsAnimatingMotion : Operation
    {
        public override bool CanDebug => true;
        public override bool IsAttribute => true;

        public override SimpleValue ReturnValue(IInstructionStack stack)
        {
            var value = Hetu.IDE.AnimationTween.IsTweening(stack.Target);
            mValue.SetBool(value);
            return mValue;
        }
    }
}
