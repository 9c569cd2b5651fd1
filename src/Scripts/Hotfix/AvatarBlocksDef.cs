/**
 * Block definition C# template
 */
using UnityEngine;
using Dravilix.Morton3D.Runtime;
using Hetu.Block;
using Hetu.Block.Instructions;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Registered under the name below; all three definitions here bind to the same
    /// AnimationMotionToSeconds instruction type and differ only in their name and the slots they
    /// lay out.
    /// </summary>
    internal sealed class AnimationMotionTo2DSecondsDefine : BlockDefineHotfixImpl<AnimationMotionToSeconds>
    {
        /// <summary>
        /// block名字
        /// </summary>
        public override string Name { get => "AnimationMotionTo2DSeconds"; }
        /// <summary>
        /// 界面层的rendering
        /// </summary>
        protected override void OnCreate(Block block)
        {
            // Slots are appended left to right in section 0: numeric x and y inputs default to 0,
            // the duration input defaults to 1, and an EasingList picker comes last.
            block.GetSection(0)
                .AddLabel("animation motion to x:")
                .AddVariable("0", VariablePopupType.Number)
                .AddLabel("y:")
                .AddVariable("0", VariablePopupType.Number)
                .AddLabel("in")
                .AddVariable("1")
                .AddLabel("with")
                .AddVariable(new EasingList());
        }
    }

    internal sealed class AnimationMotionTo3DSecondsDefine : BlockDefineHotfixImpl<AnimationMotionToSeconds>
    {
        /// <summary>
        /// block名字
        /// </summary>
        public override string Name { get => "AnimationMotionTo3DSeconds"; }
        protected override void OnCreate(Block block)
        {
            // Same layout as the 2D block, with an extra numeric z input between y and the
            // duration, giving three coordinates before "in".
            block.GetSection(0)
                .AddLabel("animation motion to x:")
                .AddVariable("0", VariablePopupType.Number)
                .AddLabel("y:")
                .AddVariable("0", VariablePopupType.Number)
                .AddLabel("z:")
                .AddVariable("0", VariablePopupType.Number)
                .AddLabel("in")
                .AddVariable("1")
                .AddLabel("with")
                .AddVariable(new EasingList());
        }
    }

    internal sealed class AnimationMotionDelta2DSecondsDefine : BlockDefineHotfixImpl<AnimationMotionToSeconds>
    {
        /// <summary>
        /// block名字
        /// </summary>
        public override string Name { get => "AnimationMotionDelta2DSeconds"; }
        protected override void OnCreate(Block block)
        {
            // The label reads "by" rather than "to"; otherwise the slot order matches the 2D "to"
            // block, with numeric x and y defaulting to 0 and the duration defaulting to 1.
            block.GetSection(0)
                .AddLabel("animation motion by x:")
                .AddVariable("0", VariablePopupType.Number)
                .AddLabel("y:")
                .AddVariable("0", VariablePopupType.Number)
                .AddLabel("in")
                .AddVariable("1")
                .AddLabel("with")
                .AddVariable(new EasingList());
        }
    }
}
