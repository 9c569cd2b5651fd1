// Stand-in for the 3D creation engine's VeryFS.Creation.Editor.DragDropHelper (the engine is not
// here): drags a display object with the touch.
using FairyGUI;
using UnityEngine;

namespace VeryFS.Creation.Editor
{
    /// <summary>Drags a display object with the touch: StartDrag, Drag on each move, EndDrag.</summary>
    public class DragDropHelper
    {
        private Vector2 mLastPoint;

        /// <summary>The object being dragged (null: none).</summary>
        public GObject DragObject { get; private set; }

        public void StartDrag(DragContext context, GObject target)
        {
            DragObject = target;
            mLastPoint = context.context?.inputEvent != null ? context.context.inputEvent.position : Vector2.zero;
        }

        public void Drag(DragContext context)
        {
            if (DragObject == null || context.context?.inputEvent == null)
            {
                return;
            }
            var p = context.context.inputEvent.position;
            DragObject.xy += p - mLastPoint;
            mLastPoint = p;
        }

        public void EndDrag(DragContext context)
        {
            DragObject = null;
        }
    }
}
