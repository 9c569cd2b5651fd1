using FairyGUI;
using UnityEngine;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// Drag-and-drop for the course player's drag questions: one drag agent on the root that
    /// carries a "shadow" (a copy of the dragged object) under the finger. The questions add the
    /// shadow, start the drag, and listen to the agent's onDragEnd; when a drag ends the agent
    /// leaves the root.
    /// </summary>
    public class DravilixDragDropManager
    {
        private static DravilixDragDropManager _inst;

        public static DravilixDragDropManager inst => _inst ?? (_inst = new DravilixDragDropManager());

        /// <summary>The object dragged about; it holds the shadow.</summary>
        public GComponent dragAgent { get; }

        private GObject _shadow;

        /// <summary>The object the drag started from, and what it carries.</summary>
        public GObject source { get; private set; }
        public string icon { get; private set; }
        public object sourceData { get; private set; }

        /// <summary>True while the agent is being dragged.</summary>
        public bool dragging => dragAgent.parent != null;

        private DravilixDragDropManager()
        {
            dragAgent = new GComponent();
            dragAgent.name = "DravilixDragAgent";
            dragAgent.touchable = false;
            dragAgent.draggable = true;
            dragAgent.sortingOrder = int.MaxValue;
            dragAgent.onDragEnd.Add(OnDragEnd);
        }

        /// <summary>Puts obj into the agent as the shadow, in place of any earlier one.</summary>
        public void AddShadow(GObject obj)
        {
            RemoveShadow();
            if (obj == null)
            {
                return;
            }
            _shadow = obj;
            dragAgent.AddChild(obj);
        }

        /// <summary>Takes the shadow out of the agent and disposes it.</summary>
        public void RemoveShadow()
        {
            if (_shadow == null)
            {
                return;
            }
            var shadow = _shadow;
            _shadow = null;
            if (!shadow.isDisposed)
            {
                shadow.RemoveFromParent();
                shadow.Dispose();
            }
        }

        /// <summary>
        /// Puts the agent on the root under the touch (touchPointID, or the last touch for -1) and
        /// starts dragging it. Does nothing while a drag is on.
        /// </summary>
        public void StartDrag(GObject source, string icon, object sourceData, int touchPointID = -1)
        {
            if (dragging)
            {
                return;
            }
            this.source = source;
            this.icon = icon;
            this.sourceData = sourceData;
            GRoot.inst.AddChild(dragAgent);
            Vector2 pt = GRoot.inst.GlobalToLocal(Stage.inst.touchPosition);
            dragAgent.SetXY(pt.x, pt.y);
            dragAgent.StartDrag(touchPointID);
        }

        /// <summary>Stops a drag without a drop: the agent leaves the root and onDragEnd is not raised.</summary>
        public void Cancel()
        {
            if (!dragging)
            {
                return;
            }
            dragAgent.StopDrag();
            dragAgent.RemoveFromParent();
            source = null;
            sourceData = null;
        }

        private void OnDragEnd(EventContext context)
        {
            dragAgent.RemoveFromParent();
            source = null;
            sourceData = null;
        }
    }
}
