// Stand-in for the block IDE's Hetu.Block.Instructions.TargetDropList (the block IDE is not here):
// the list of objects a block may aim at.
using System;
using System.Collections.Generic;
using VeryFS.Creation.Runtime;
using Object = VeryFS.Creation.Runtime.Object;

namespace Hetu.Block.Instructions
{
    /// <summary>Lists the names of the objects that the script's object may aim at.</summary>
    public class TargetDropList : DropListOperation
    {
        /// <summary>
        /// Extra rule: (source, target, seperate) → true lets target be aimed at although the
        /// built-in rule (same type) says no.
        /// </summary>
        public static event Func<Object, Object, bool, bool> filterExtension;

        /// <summary>Whether <paramref name="source"/> may aim at <paramref name="target"/>.</summary>
        public static bool IsValidTarget(Object source, Object target, bool seperate)
        {
            if (source == null || target == null || source == target)
            {
                return false;
            }
            if (source.GetType() == target.GetType())
            {
                return true;
            }
            if (filterExtension != null)
            {
                foreach (Func<Object, Object, bool, bool> f in filterExtension.GetInvocationList())
                {
                    if (f(source, target, seperate))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override string[] GetItems(IInstructionStack stack)
        {
            var names = new List<string>();
            if (stack?.Root != null)
            {
                stack.Root.Traverse((Object x) =>
                {
                    if (IsValidTarget(stack.Target, x, true))
                    {
                        names.Add(x.Name);
                    }
                });
            }
            return names.ToArray();
        }
    }
}
