/*
 * Hides FairyGUI objects by moving them past the right edge of the root, and later puts them back.
 * The caller keeps the saved coordinates and the moved flag and passes them in through ref
 * parameters.
 */
using FairyGUI;
using UnityEngine;

namespace Scripts.Hotfix.Services.Runtime
{
    internal static class BrowserVisibility
    {
        public static void MoveOffscreen(GObject obj, ref bool moved, ref float ox, ref float oy)
        {
            if (obj == null) return;
            // The position is saved only on the first move, so a second hide cannot overwrite the
            // real position with the offscreen one.
            if (!moved)
            {
                ox = obj.x;
                oy = obj.y;
                moved = true;
            }
            obj.SetXY(GRoot.inst.width + 3000f, 0);
        }

        public static void RestorePosition(GObject obj, ref bool moved, float ox, float oy)
        {
            if (obj == null) return;
            if (moved)
            {
                obj.SetXY(ox, oy);
                moved = false;
            }
        }

        public static void SetAlpha(GObject obj, float alpha)
        {
            if (obj == null) return;
            obj.alpha = Mathf.Clamp01(alpha);
        }
    }
}
