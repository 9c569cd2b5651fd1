// Stand-in for the 3D creation engine's VeryFS.Creation.Editor.FairyGUIUtils (the engine is not
// here): display-tree questions the stage asks.
using FairyGUI;

namespace VeryFS.Creation.Editor
{
    /// <summary>Display-tree questions the stage asks.</summary>
    public static class FairyGUIUtils
    {
        /// <summary>Whether <paramref name="hit"/> is <paramref name="component"/>'s display object or inside it.</summary>
        public static bool IsHitFrom(DisplayObject hit, GComponent component)
        {
            if (hit == null || component == null)
            {
                return false;
            }
            var root = component.displayObject;
            for (var d = hit; d != null; d = d.parent)
            {
                if (d == root)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
