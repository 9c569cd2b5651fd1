/*
 * Lists either the controller names of a UI view or, when getName is false, the page names of the
 * controller chosen in parameter 0.
 */
using FairyGUI;
using Hetu.Block;
using Hetu.Block.Instructions;
using System.Collections.Generic;
namespace Scripts.Hotfix
{
    public class ControllerList : DropListOperation
    {
        bool getName;
        Block owner;
        public ControllerList(Block owner, bool getName) : base((string[])null)
        {
            this.owner = owner;
            this.getName = getName;
        }

        /// <summary>
        /// The page list depends on parameter 0, so only the name-mode list calls Sync on the
        /// owner's ui. Even then it does so only when the value actually changes.
        /// </summary>
        public override void SetValue(string val)
        {
            if (val != mValue.AsString)
            {
                base.SetValue(val);
                if (getName)
                {
                    owner?.ui?.Sync();
                }
            }
        }

        /// <summary>
        /// Returns an empty array when the target is not a UIView.
        /// </summary>
        public override string[] GetItems(IInstructionStack stack)
        {
            List<string> list = new List<string>();
            if (stack.Target is UIView view)
            {
                if (getName)
                {
                    foreach (var controller in view.Go.asCom.Controllers)
                    {
                        list.Add(controller.name);
                    }
                }
                else
                {
                    string controllerName = owner.GetParameterValue(stack, 0).AsString;
                    var controller = view.Go.asCom.GetController(controllerName);
                    // An unknown controller name gives an empty page list.
                    if (controller != null)
                    {
                        for (int i = 0; i < controller.pageCount; i++)
                        {
                            list.Add(controller.GetPageName(i));
                        }
                    }
                }
            }
            return list.ToArray();
        }
    }
}
