/*
 * Lists the names of the view's transitions that are not playing at the moment the list is built.
 * Reopening it can therefore give different items.
 */
using FairyGUI;
using Hetu.Block;
using Hetu.Block.Instructions;
using System.Collections.Generic;
namespace Scripts.Hotfix
{
    public class TransitionList : DropListOperation
    {
        public override string[] GetItems(IInstructionStack stack)
        {
            List<string> list = new List<string>();
            // Non-UIView targets give an empty list.
            if (stack.Target is UIView view)
            {
                for (int i = 0; i < view.Go.asCom.Transitions.Count; i++)
                {
                    var trans = view.Go.asCom.GetTransitionAt(i);
                    if (!trans.playing)
                    {
                        list.Add(trans.name);
                    }
                }
            }
            return list.ToArray();
        }
    }
}
