/*
 * Fills the drop-down lists of child names for blocks that run on a UI view. ChildDropList reads
 * the block's second parameter as a property kind ("icon", "title" or "progress") and collects the
 * dotted paths of matching descendants. ChildStringProperties instead collects which of the kinds
 * "progress" and "title" occur anywhere in the view. Both walk the tree the same way: first they
 * test every direct child of a component, then they recurse into each child component. So all
 * matches at one level are listed before any nested ones.
 */
using Hetu.Block;
using Hetu.Block.Instructions;
using FairyGUI;
using System.Collections.Generic;
namespace Scripts.Hotfix
{
    class ChildDropList : DropListOperation
    {
        /// <summary>
        /// Block whose parameter at index 1 picks which kind of child is listed.
        /// </summary>
        Block mOwner;
        public ChildDropList(Block owner) : base((string[])null)
        {
            mOwner = owner;
        }
        public override DropListItem GetDropListItem(IInstructionStack stack)
        {
            // Stays empty, giving an empty drop-down, when the target is not a UIView or its
            // object is not a component.
            List<string> children = new List<string>();
            if (stack.Target is UIView view)
            {
                var component = view.Go.asCom;
                if (component != null)
                {
                    string cmd = mOwner.GetParameterValue(stack, 1).AsString;
                    // An empty prefix keeps top-level names bare; nested ones get dotted paths.
                    BuildChildrenList(cmd,string.Empty, component, children);
                }
            }
            return new DropListItem(children.ToArray());
        }
        public static void BuildChildrenList(string cmd,string prefix, GComponent component, List<string> children)
        {
            // Counts every child, named or not, so an unnamed third child of a list becomes
            // "item2".
            int i = 0;
            for (int j = 0; j < component.numChildren; j++)
            {
                GObject child = component.GetChildAt(j);
                GList list = component as GList;
                if (list != null)
                {
                    // Inside a GList, a child with no name gets "item{i}" written onto the object
                    // itself, so later lookups can use that path.
                    if(string.IsNullOrEmpty(child.name))
                    {
                        child.name = $"item{i}";
                    }
                }
                bool valid = false;
                switch (cmd)
                {
                    case "icon":
                        // At the top level a loader named "icon" is left out, but inside a nested
                        // component it is listed.
                        valid = child is GLoader && (!string.IsNullOrEmpty(prefix) || child.name != "icon");
                        break;
                    case "title":
                        valid = child is GTextField && (!string.IsNullOrEmpty(prefix) || child.name != "title");
                        break;
                    case "progress":
                        valid = child is GProgressBar;
                        // Any other cmd leaves valid false, so nothing is added at this level,
                        // though recursion below still runs.
                        break;
                }

                if (valid)
                {
                    if (!string.IsNullOrEmpty(prefix))
                    {
                        // For example, prefix "panel" and child "bar" give "panel.bar".
                        children.Add(prefix + "." + child.name);
                    }
                    else
                    {
                        children.Add(child.name);
                    }
                }
                i++;
            }

            for (int j = 0; j < component.numChildren; j++)
            {
                GObject child = component.GetChildAt(j);
                var childComponent = child as GComponent;
                if (childComponent != null)
                {
                    // Nested paths build up one segment per level, so "a" inside "b" inside
                    // "panel" is listed as "panel.b.a".
                    string childPrefix = !string.IsNullOrEmpty(prefix) ? prefix + "." + child.name : child.name;
                    BuildChildrenList(cmd, childPrefix, childComponent,children);
                }
            }
        }
    }

    /// <summary>
    /// Lists which property kinds a view supports, not which children have them.
    /// </summary>
    class ChildStringProperties : DropListOperation
    {
        Block mOwner;
        public ChildStringProperties(Block owner)
        {
            mOwner = owner;
        }
        public override void SetValue(string val)
        {
            // Stores the value and calls Sync on the owner's ui only when the value really
            // changes; re-selecting the same item does nothing.
            if (val != mValue.AsString)
            {
                base.SetValue(val);
                mOwner?.ui?.Sync();
            }
        }
        public override DropListItem GetDropListItem(IInstructionStack stack)
        {
            List<string> children = new List<string>();
            if (stack.Target is UIView view)
            {
                var component = view.Go.asCom;
                if (component != null)
                {
                    BuildChildrenList(component, children);
                }
            }
            return new DropListItem(children.ToArray());
        }
        /// <summary>
        /// Adds each kind at most once, in the order first met, so a view with a text field before
        /// a bar gives ["title", "progress"].
        /// </summary>
        public static void BuildChildrenList(GComponent component, List<string> children)
        {
            for (int j = 0; j < component.numChildren; j++)
            {
                GObject child = component.GetChildAt(j);

                // GProgressBar is tested first, so a child that is one counts only as "progress".
                if (child is GProgressBar)
                {
                    if(!children.Contains("progress"))
                    {
                        children.Add("progress");
                    }
                }
                else if(child is GTextField)
                {
                    if (!children.Contains("title"))
                    {
                        children.Add("title");
                    }
                }
            }

            for (int j = 0; j < component.numChildren; j++)
            {
                GObject child = component.GetChildAt(j);
                var childComponent = child as GComponent;
                if (childComponent != null)
                {
                    BuildChildrenList(childComponent, children);
                }
            }
        }
    }
}
