/*
 * Defines the block that turns a target to an angle over a number of seconds with easing.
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
    internal sealed class AnimationDirectionSecondsDefine : BlockDefineHotfixImpl<AnimationMotionToSeconds>
    {
        public override string Name => "AnimationDirectionSeconds";

        protected override void OnCreate(Block block)
        {
            // Slot order fixes the parameter indices: angle 0, seconds 1 and easing name 2, as the
            // rotation branch of AnimationMotionToSeconds reads them.
            block.GetSection(0).AddLabel("animation direction to").AddVariable("0", VariablePopupType.Degree).AddLabel("in").AddVariable("1", VariablePopupType.Number)
                .AddLabel("with").AddVariable(new EasingList());
        }
    }
}
