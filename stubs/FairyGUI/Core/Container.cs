// Stand-in for FairyGUI's Container (the UI library is not here): a display node with children;
// the children of a component's node are its UI children's nodes.
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A display node that holds other display nodes.</summary>
    public class Container : DisplayObject
    {
        private readonly List<DisplayObject> _loose = new List<DisplayObject>();

        private GComponent owner
        {
            get { return gOwner as GComponent; }
        }

        /// <summary>The clipping rectangle (nothing is clipped here).</summary>
        public Rect? clipRect;

        /// <summary>The child nodes: the UI children's nodes, then the others.</summary>
        public DisplayObject[] GetChildren()
        {
            List<DisplayObject> list = new List<DisplayObject>();
            if (owner != null)
            {
                foreach (GObject g in owner._children)
                {
                    list.Add(g.displayObject);
                }
            }

            list.AddRange(_loose);
            return list.ToArray();
        }

        public DisplayObject GetChildAt(int index)
        {
            return GetChildren()[index];
        }

        public int numChildren
        {
            get { return (owner != null ? owner.numChildren : 0) + _loose.Count; }
        }

        /// <summary>Adds a node: a UI object's node joins the owner's children, any other is kept aside.</summary>
        public DisplayObject AddChild(DisplayObject child)
        {
            return AddChildAt(child, numChildren);
        }

        public DisplayObject AddChildAt(DisplayObject child, int index)
        {
            if (child.gOwner != null && owner != null)
            {
                owner.AddChildAt(child.gOwner, System.Math.Min(index, owner.numChildren));
            }
            else if (!_loose.Contains(child))
            {
                _loose.Add(child);
            }

            return child;
        }

        public DisplayObject RemoveChild(DisplayObject child)
        {
            if (child.gOwner != null && owner != null && child.gOwner.parent == owner)
            {
                owner.RemoveChild(child.gOwner);
            }
            else
            {
                _loose.Remove(child);
            }

            return child;
        }

        public int GetChildIndex(DisplayObject child)
        {
            if (child.gOwner != null && owner != null)
            {
                int i = owner.GetChildIndex(child.gOwner);
                if (i != -1)
                {
                    return i;
                }
            }

            int j = _loose.IndexOf(child);
            return j == -1 ? -1 : (owner != null ? owner.numChildren : 0) + j;
        }
    }
}
