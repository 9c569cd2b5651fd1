// Stand-in for the block IDE's IDEGUI.Screen (the block IDE is not here): the part of the screen the
// IDE lays itself out in (the whole screen, or a sub-window).
using UnityEngine;

namespace IDEGUI
{
    /// <summary>The area the IDE lays itself out in: the whole screen unless a sub-window is set.</summary>
    public static class Screen
    {
        private static Vector2? sSize;

        /// <summary>The top-left corner of the sub-window (zero for the whole screen).</summary>
        public static Vector2 position { get; private set; }

        public static float width => sSize?.x ?? UnityEngine.Screen.width;
        public static float height => sSize?.y ?? UnityEngine.Screen.height;

        /// <summary>Lays the IDE out in a sub-window of <paramref name="size"/> at <paramref name="pos"/> (screen pixels).</summary>
        public static void InitSubWindow(Vector2 size, Vector2 pos)
        {
            sSize = size;
            position = pos;
        }

        /// <summary>Back to the whole screen.</summary>
        public static void Reset()
        {
            sSize = null;
            position = Vector2.zero;
        }
    }
}
