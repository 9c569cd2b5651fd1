/*
 * Adds a "motion" block that sets the animation playback speed of the running object. The define
 * limits it to Character and Part and places one number input defaulting to 1. The statement
 * clamps the value to 0–100 and passes it to the target's animator.
 */
using Hetu.Block;
using Hetu.Block.Instructions;
using Hetu.IDE;
using System;
using UnityEngine;
using VeryFS.Creation.Editor;
using VeryFS.Creation.Runtime;
using VeryFS.Utilities;


namespace Scripts.Hotfix
{
    [Hetu.IDE.HetuExtension("UI", false)]
    [BlockDefineExtensionHotfix("motion")]
    internal sealed class SetAnimationSpeedRatioDefine : BlockDefineHotfixImpl<SetAnimationSpeedRatio>
    {
        public override string Name => "SetAnimationSpeed";
        public override int SortId => 1;
        protected override void OnCreate(Hetu.Block.Block block)
        {
            SetObjectTypes(new Type[] { typeof(Character),typeof(Part)});
            block.GetSection(0).AddLabel("设置动画速率").AddVariable("1");
        }
    }

    public class SetAnimationSpeedRatio : Hetu.Block.Statement
    {
        public override int Execute(IInstructionStack stack)
        {
            // A target that is not a MeshPart, or a part without an animator, is left unchanged,
            // and the script continues.
            MeshPart part = stack.Target as MeshPart;
            if (part != null)
            {
                var speed = block.GetParameterValue(stack, 0).AsFloat;
                // For example, 250 becomes 100 and -1 becomes 0.
                speed = Mathf.Clamp(speed, 0, 100);

                part.Animator?.SetSpeed(speed);
            }
            return NextIndex;
        }
    }
}
