using FairyGUI;
using UnityEngine;

namespace VeryFS.Framework.Runtime
{
    /// <summary>Helpers between the UI's coordinates and the screen's.</summary>
    public static class FGUIUtils
    {
        /// <summary>
        /// The screen rect an object covers: its bounds taken to the stage, with y flipped so the
        /// origin is at the bottom left of the screen (as touch and mouse positions are).
        /// </summary>
        public static Rect LocalArea2Screen(GObject obj)
        {
            Vector2 start = obj.LocalToGlobal(new Vector2(0, obj.height));
            Vector2 end = obj.LocalToGlobal(new Vector2(obj.width, 0));
            start.y = Screen.height - start.y;
            end.y = Screen.height - end.y;
            return new Rect(start.x, start.y, end.x - start.x, end.y - start.y);
        }
    }
}
