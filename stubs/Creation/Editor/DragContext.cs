// Stand-in for the 3D creation engine's VeryFS.Creation.Editor.DragContext (the engine is not here):
// the touch that drives a drag.
using FairyGUI;

namespace VeryFS.Creation.Editor
{
    /// <summary>The touch event that drives a drag.</summary>
    public struct DragContext
    {
        public EventContext context;
    }
}
