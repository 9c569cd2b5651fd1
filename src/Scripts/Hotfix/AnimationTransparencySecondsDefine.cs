/*
 * Defines the block that tweens a target's transparency to a percentage over a number of seconds
 * with easing.
 */
using UnityEngine;

using VeryFS.Creation.Common;
using VeryFS.Creation.Runtime;

using Hetu.Block;
using Hetu.IDE;

using VeryFS.Creation.Editor;

using FairyGUI;

namespace Scripts.Hotfix
{
    internal sealed class AnimationTransparencySecondsDefine : BlockDefineHotfixImpl<AnimationMotionToSeconds>
    {
        public override string Name => "AnimationTransparencyToSeconds";

        protected override void OnCreate(Block block)
        {
            // Slot 0 is a whole percent, so 25 ends at transparency 0.25.
            block.GetSection(0).AddLabel("animation transparency to").AddVariable("0", VariablePopupType.Number).AddLabel("in").AddVariable("1", VariablePopupType.Number)
                .AddLabel("with").AddVariable(new EasingList());
        }
    }
}
