// Stand-in for the 3D creation engine's VeryFS.Creation.Editor.HitTestContext (the engine is not
// here): what a stage touch is tested with.
using FairyGUI;
using UnityEngine;

namespace VeryFS.Creation.Editor
{
    /// <summary>What a stage touch is tested with: the camera and the touch event.</summary>
    public struct HitTestContext
    {
        public Camera camera;
        public EventContext uiContext;

        /// <summary>The touch position in stage (root) pixels.</summary>
        public Vector2 TouchPosition => uiContext?.inputEvent != null ? uiContext.inputEvent.position : Vector2.zero;
    }
}
