// Stand-in for the block IDE's Hetu.Block.Instructions.AnimationDropList (the block IDE is not here):
// the list of animations (and, if asked, effects) that a block may start or stop on its object.
using System.Collections.Generic;
using VeryFS.Creation.Runtime;

namespace Hetu.Block.Instructions
{
    /// <summary>
    /// Lists the animation the script's model plays and, with effects, the names of the effects
    /// directly under the script's object (the engine holds no clip list here).
    /// </summary>
    public class AnimationDropList : DropListOperation
    {
        private readonly bool mWithEffects;

        public AnimationDropList(bool withEffects)
        {
            mWithEffects = withEffects;
        }

        public override string[] GetItems(IInstructionStack stack)
        {
            var names = new List<string>();
            var target = stack?.Target;
            if (target is MeshPart part && !string.IsNullOrEmpty(part.Animator.CurrentState))
            {
                names.Add(part.Animator.CurrentState);
            }
            if (mWithEffects && target != null)
            {
                target.Traverse((Effect effect) =>
                {
                    if (ReferenceEquals(effect.Parent, target) && !names.Contains(effect.Name))
                    {
                        names.Add(effect.Name);
                    }
                });
            }
            return names.ToArray();
        }
    }
}
