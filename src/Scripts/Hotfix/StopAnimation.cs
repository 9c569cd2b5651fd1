/*
 * Adds a "looks" block that stops a named effect or animation state on the running object. For a
 * MeshPart or Scene target it stops each Effect with that name whose direct parent is the target.
 * For a MeshPart it also stops the animator when the current state has that name.
 */
using System;
using VeryFS.Creation.Runtime;
using VeryFS.Utilities;
using VeryFS.Creation.Common;
using VeryFS.Creation.Editor;
using Hetu.Block;
using Hetu.Block.Instructions;
using Hetu.IDE;


namespace Scripts.Hotfix
{
    [Hetu.IDE.HetuExtension("UI", false)]
    [BlockDefineExtensionHotfix("looks")]
    internal sealed class StopAnimationDefine : BlockDefineHotfixImpl<StopAnimation>
    {
        public override string Name => "StopAnimation";
        public override int SortId => 1;
        protected override void OnCreate(Hetu.Block.Block block)
        {
            SetObjectTypes(new Type[] { typeof(Part), typeof(Scene), typeof(PartSet), typeof(Character) });
            block.GetSection(0).AddLabel("停止动画").AddVariable(new AnimationDropList(true));
        }
    }

    internal class StopAnimation : Hetu.Block.Statement
    {
        public override int Execute(IInstructionStack stack)
        {
            var stateName = block.GetParameterValue(stack, 0).AsString;
            if (stack.Target is MeshPart || stack.Target is Scene)
            {
                //关闭粒子
                stack.Target.Traverse((Effect eff) =>
                {
                    // The parent check limits this to effects attached directly to the target, so
                    // same-named effects deeper in the tree keep running.
                    if (eff.Name == stateName && ReferenceEquals(eff.Parent, stack.Target))
                    {
                        eff.StopEffect();
                    }
                });

                //关闭动画
                if (stack.Target is MeshPart mp)
                {
                    // The animator stops only when the named state is the one now playing; naming
                    // any other state leaves it running.
                    if (mp.Animator != null && mp.Animator.CurrentState == stateName)
                    {
                        mp.Animator.Stop();
                    }
                }
            }
            return NextIndex;
        }
    }
}
