// Stand-in for FairyGUI's HitTestContext (the engine's hit test is not here): the point of the
// last touch, in the stand-in's world space, which is the stage's (screen) space.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>Where the current touch hits: the world point and the direction of the ray.</summary>
    public static class HitTestContext
    {
        /// <summary>The touch point in world space (the stage's coordinates here; z is 0).</summary>
        public static Vector3 worldPoint
        {
            get
            {
                Vector2 p = Stage.inst.touchPosition;
                return new Vector3(p.x, p.y, 0);
            }
        }

        /// <summary>The direction of the hit ray: into the screen.</summary>
        public static Vector3 direction
        {
            get { return Vector3.forward; }
        }
    }
}
