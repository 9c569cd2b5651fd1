/*
 * Defines the block that moves a Part by an x, y, z offset over a number of seconds with easing.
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
    internal sealed class AnimationMotionDelta3DSecondsDefine : BlockDefineHotfixImpl<AnimationMotionToSeconds>
    {
        public override string Name => "AnimationMotionDelta3DSeconds";

        protected override void OnCreate(Block block)
        {
            // Parameter indices follow slot order: x 0, y 1, z 2, seconds 3 and easing 4, matching
            // the MeshPart branch of the delta case.
            block.GetSection(0).AddLabel("animation motion by x:").AddVariable("0", VariablePopupType.Number).AddLabel("y:").AddVariable("0", VariablePopupType.Number).AddLabel("z:").AddVariable("0", VariablePopupType.Number)
                .AddLabel("in").AddVariable("1", VariablePopupType.Number)
                .AddLabel("with").AddVariable(new EasingList());
        }
    }
}
