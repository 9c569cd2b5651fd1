// Stand-in for FairyGUI's GGroup (the UI library is not here): a named group of a component's
// children; moving it moves them and hiding it hides them (through their internalVisible).
using System;

namespace FairyGUI
{
    /// <summary>A group of sibling objects.</summary>
    public class GGroup : GObject
    {
        public int columnGap;

        /// <summary>Moves the members along with the group.</summary>
        internal void MoveChildren(float dx, float dy)
        {
            if (parent == null)
            {
                return;
            }

            foreach (GObject child in parent.GetChildren())
            {
                if (child.group == this)
                {
                    child.SetXY(child.x + dx, child.y + dy);
                }
            }
        }

        public void SetBoundsChangedFlag()
        {
            SetBoundsChangedFlag(false);
        }

        public void SetBoundsChangedFlag(bool positionChangedOnly)
        {
        }

        public void EnsureBoundsCorrect()
        {
        }
    }
}
