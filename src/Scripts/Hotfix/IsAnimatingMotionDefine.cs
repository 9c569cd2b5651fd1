/*
 * Defines the label-only "is animating?" block, which has no parameters and takes its value from
 * IsAnimatingMotion.
 */
using Hetu.Block;
using Hetu.Block.Instructions;

using FairyGUI;

namespace Scripts.Hotfix
{
    internal sealed class IsAnimatingMotionDefine : BlockDefineHotfixImpl<IsAnimatingMotion>
    {
        public override string Name => "IsAnimationMotion";

        protected override void OnCreate(Block block)
        {
            block.GetSection(0).AddLabel("is animating?");
        }
    }
}
