/*
 * Defines the stop-animations block with a fixed drop-list of all, others and self.
 * StopAllAnimationMotions switches on the chosen string.
 */
using Hetu.Block;
using Hetu.IDE;

using FairyGUI;

namespace Scripts.Hotfix
{
    internal sealed class StopAllAnimationMotionsDefine : BlockDefineHotfixImpl<StopAllAnimationMotions>
    {
        public override string Name => "StopAllAnimationMotions";

        protected override void OnCreate(Block block)
        {
            block.GetSection(0).AddLabel("stop all animations of").AddFixedDroplist(new string[] { "all", "others", "self" });
        }
    }
}
