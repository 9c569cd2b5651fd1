/*
 * Runs every timed animation block. The statement checks which definition owns its block and
 * starts one tween on the current target. Each branch first kills any running tween of the same
 * property on that target, so the new tween replaces the earlier one. It then reads parameters by
 * index in the order the definition laid out its slots, and maps the easing name through
 * EaseUtils. Every path returns NextIndex, so the script goes on to the next block as soon as the
 * tween has started.
 */
using Hetu.Block;
using Hetu.Block.Instructions;

using VeryFS.Creation.Runtime;
using Hetu;
using Hetu.IDE;

using UnityEngine;

using FairyGUI;

namespace Scripts.Hotfix
{
    internal sealed class AnimationMotionToSeconds : Statement
    {
        public override int Execute(IInstructionStack stack)
        {
            var target = stack.Target;
            // The 2D and 3D "to" definitions share this branch. The target's type decides whether
            // two or three coordinates are read, and a target that is neither type gets no tween.
            if (this.block.define is AnimationMotionTo2DSecondsDefine || this.block.define is AnimationMotionTo3DSecondsDefine)
            {
                if (target is UIObject uiObj)
                {
                    uiObj.Follow = null;
                    Hetu.IDE.AnimationTween.Kill(target, TweenPropType.XY);

                    var x = this.block.GetParameterValue(stack, 0).AsFloat;
                    var y = this.block.GetParameterValue(stack, 1).AsFloat;
                    var duration = this.block.GetParameterValue(stack, 2).AsFloat;
                    var easeType = this.block.GetParameterValue(stack, 3).AsString;

                    // The typed x and y go through MathUtils.ToUI to give the end point. The tween
                    // starts from the object's current Position.
                    Hetu.IDE.AnimationTween.To(uiObj.Position, MathUtils.ToUI(new UnityEngine.Vector2(x, y)), duration)
                        .SetTarget(uiObj, TweenPropType.XY)
                        .SetEase(EaseUtils.GetEaseType(easeType));
                }
                else if (target is MeshPart partObj)
                {
                    // Parts use the Position channel and UI objects use XY, so each kind of target
                    // only kills tweens on its own channel.
                    Hetu.IDE.AnimationTween.Kill(target, TweenPropType.Position);

                    var x = this.block.GetParameterValue(stack, 0).AsFloat;
                    var y = this.block.GetParameterValue(stack, 1).AsFloat;
                    var z = this.block.GetParameterValue(stack, 2).AsFloat;
                    var duration = this.block.GetParameterValue(stack, 3).AsFloat;
                    var easeType = this.block.GetParameterValue(stack, 4).AsString;

                    // The typed coordinates go through MathUtils.ToUnity before they become the
                    // end point.
                    Hetu.IDE.AnimationTween.To(partObj.Position, MathUtils.ToUnity(new Vector3(x, y, z)), duration)
                        .SetTarget(partObj, TweenPropType.Position)
                        .SetEase(EaseUtils.GetEaseType(easeType));
                }
            }
            else if (this.block.define is AnimationMotionDelta2DSecondsDefine || this.block.define is AnimationMotionDelta3DSecondsDefine)
            {
                if (target is UIObject uiObj)
                {
                    uiObj.Follow = null;
                    Hetu.IDE.AnimationTween.Kill(target, TweenPropType.XY);

                    var x = this.block.GetParameterValue(stack, 0).AsFloat;
                    var y = this.block.GetParameterValue(stack, 1).AsFloat;
                    var duration = this.block.GetParameterValue(stack, 2).AsFloat;
                    var easeType = this.block.GetParameterValue(stack, 3).AsString;

                    // The offset is scaled by MoveSteps.OneStep2D and added to the current
                    // position with no ToUI conversion. For example, x 2 and y 0 move the object 2
                    // × OneStep2D along x.
                    var to = uiObj.Position + new Vector2(x * MoveSteps.OneStep2D, y * MoveSteps.OneStep2D);

                    Hetu.IDE.AnimationTween.To(uiObj.Position, to, duration)
                        .SetTarget(uiObj, TweenPropType.XY)
                        .SetEase(EaseUtils.GetEaseType(easeType));
                }
                else if (target is MeshPart partObj)
                {
                    Hetu.IDE.AnimationTween.Kill(target, TweenPropType.Position);

                    var x = this.block.GetParameterValue(stack, 0).AsFloat;
                    var y = this.block.GetParameterValue(stack, 1).AsFloat;
                    var z = this.block.GetParameterValue(stack, 2).AsFloat;
                    var duration = this.block.GetParameterValue(stack, 3).AsFloat;
                    var easeType = this.block.GetParameterValue(stack, 4).AsString;

                    // A 3D step is half of MoveSteps.OneStep. For example, x 4 gives 4 × OneStep ×
                    // 0.5, which is 2 × OneStep, and no ToUnity conversion is applied.
                    var to = partObj.Position + new Vector3(x * MoveSteps.OneStep * 0.5f, y * MoveSteps.OneStep * 0.5f, z * MoveSteps.OneStep * 0.5f);

                    Hetu.IDE.AnimationTween.To(partObj.Position, to, duration)
                        .SetTarget(partObj, TweenPropType.Position)
                        .SetEase(EaseUtils.GetEaseType(easeType));
                }
            }
            else if (this.block.define is AnimationTransparencySecondsDefine)
            {
                // Here the kill and the tween apply to any target type. Only the start value
                // depends on the type.
                Hetu.IDE.AnimationTween.Kill(target, TweenPropType.Alpha);

                // The value is a whole percent that is divided by 100 below, so 50 tweens to 0.5.
                var to = this.block.GetParameterValue(stack, 0).AsInt;
                var duration = this.block.GetParameterValue(stack, 1).AsFloat;
                var easeType = this.block.GetParameterValue(stack, 2).AsString;

                // A target that is neither a UIView nor a MeshPart starts from 0.
                float current = 0;
                if (target is UIView uiObj)
                {
                    current = uiObj.Transparency;
                }
                else if (target is MeshPart partObj)
                {
                    current = partObj.Transparency;
                }

                Hetu.IDE.AnimationTween.To(current, to / 100f, duration)
                    .SetTarget(target, TweenPropType.Alpha)
                    .SetEase(EaseUtils.GetEaseType(easeType));
            }
            else if (this.block.define is AnimationScaleToSecondsDefine)
            {
                Hetu.IDE.AnimationTween.Kill(target, TweenPropType.Scale);

                // Scale is also read as a percent, so 150 ends at 1.5, starting from the target's
                // current single Scale value.
                var to = this.block.GetParameterValue(stack, 0).AsInt;
                var duration = this.block.GetParameterValue(stack, 1).AsFloat;
                var easeType = this.block.GetParameterValue(stack, 2).AsString;

                float current = 0;
                if (target is UIObject uiObj)
                {
                    current = uiObj.Scale;
                }
                else if (target is MeshPart partObj)
                {
                    current = partObj.Scale;
                }

                Hetu.IDE.AnimationTween.To(current, to / 100f, duration)
                    .SetTarget(target, TweenPropType.Scale)
                    .SetEase(EaseUtils.GetEaseType(easeType));
            }
            else if (this.block.define is AnimationDirectionSecondsDefine)
            {
                Hetu.IDE.AnimationTween.Kill(target, TweenPropType.Rotation);

                // The angle goes through MathUtils.SpritePitch2Runtime. For parts, the start value
                // is taken from EulerAngles.y only.
                var to = this.block.GetParameterValue(stack, 0).AsFloat;
                var duration = this.block.GetParameterValue(stack, 1).AsFloat;
                var easeType = this.block.GetParameterValue(stack, 2).AsString;

                float current = 0;
                if (target is UIObject uiObj)
                {
                    current = uiObj.Rotation;
                }
                else if (target is MeshPart partObj)
                {
                    current = partObj.EulerAngles.y;
                }

                Hetu.IDE.AnimationTween.To(current, MathUtils.SpritePitch2Runtime(to), duration)
                    .SetTarget(target, TweenPropType.Rotation)
                    .SetEase(EaseUtils.GetEaseType(easeType));
            }
            // Execution continues at the next block at once, while the tween runs on its own.
            return NextIndex;
        }
    }
}
