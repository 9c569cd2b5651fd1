// Stand-in for the 3D creation engine's VeryFS.Creation.Editor.HitTestHelper (the engine is not
// here): which UI object of the stage lies under a touch.
using FairyGUI;
using UnityEngine;
using VeryFS.Creation.Runtime;
using Object = VeryFS.Creation.Runtime.Object;

namespace VeryFS.Creation.Editor
{
    /// <summary>Finds the UI object under a touch (by the bounds of its display object; 3D parts are not tested).</summary>
    public class HitTestHelper
    {
        /// <summary>Whether a visible UI object at or under <paramref name="root"/> lies under the touch.</summary>
        public bool HitTest(HitTestContext context, Object root)
        {
            return FindHit(context.TouchPosition, root) != null;
        }

        /// <summary>The topmost (last visited) visible UI object at or under <paramref name="root"/> containing <paramref name="stagePoint"/>, or null.</summary>
        public UIObject FindHit(Vector2 stagePoint, Object root)
        {
            UIObject hit = null;
            root?.Traverse((UIObject ui) =>
            {
                var go = ui.Go;
                if (go == null || !go.visible || !ui.Visible)
                {
                    return;
                }
                var local = go.GlobalToLocal(stagePoint);
                if (local.x >= 0 && local.y >= 0 && local.x <= go.width && local.y <= go.height)
                {
                    hit = ui;
                }
            });
            return hit;
        }
    }
}
