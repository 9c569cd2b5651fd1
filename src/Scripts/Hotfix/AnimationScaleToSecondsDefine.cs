/*
 * Defines the block that tweens a target's size to a percentage over a number of seconds with
 * easing.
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
    internal sealed class AnimationScaleToSecondsDefine : BlockDefineHotfixImpl<AnimationMotionToSeconds>
    {
        public override string Name => "AnimationScaleToSeconds";

        protected override void OnCreate(Block block)
        {
            // Slot 0 is read as a percent, so 100 ends at scale 1.
            block.GetSection(0).AddLabel("animation change size by").AddVariable("0", VariablePopupType.Number).AddLabel("in").AddVariable("1", VariablePopupType.Number)
                .AddLabel("with").AddVariable(new EasingList());
        }
    }
}
