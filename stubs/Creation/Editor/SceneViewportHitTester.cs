// Stand-in for the 3D creation engine's VeryFS.Creation.Editor.SceneViewportHitTester (the engine is
// not here): finds what a touch on the stage viewport hits.
using FairyGUI;
using VeryFS.Creation.Runtime;
using Object = VeryFS.Creation.Runtime.Object;

namespace VeryFS.Creation.Editor
{
    /// <summary>Finds what a touch on the stage viewport hits: a sprite object or a piece of scene UI.</summary>
    public abstract class SceneViewportHitTester
    {
        /// <summary>A piece of scene UI that was hit.</summary>
        public class SceneUIHit
        {
            public GComponent component;
        }

        /// <summary>The sprite object hit (null: none).</summary>
        public Object HitObject { get; protected set; }

        /// <summary>The scene UI hit (null: none).</summary>
        public SceneUIHit HitSceneUI { get; protected set; }

        /// <summary>The name reported as the click's sender.</summary>
        public string SenderName { get; protected set; }

        /// <summary>Clears the last result; false when there is nothing to test.</summary>
        public virtual bool PrepareHit(object target, ref HitTestContext context)
        {
            HitObject = null;
            HitSceneUI = null;
            SenderName = null;
            return Object.context != null && Object.context.global.root != null;
        }

        /// <summary>Tests the touch of <paramref name="context"/>.</summary>
        public abstract void DoHit(object target, ref HitTestContext context);
    }
}
