using System.Collections.Generic;
using UnityEngine;

namespace Scripts.Brush
{
    /// <summary>The screen areas of the drawing board: where drawing happens and where it must not (tool panels).</summary>
    public static class GeometryUtil
    {
        /// <summary>The screen rect (origin bottom left) that can be drawn on.</summary>
        public static Rect DrawArea;

        /// <summary>Screen rects over the draw area where touches are left to the UI.</summary>
        public static readonly List<Rect> ExcludeAreas = new List<Rect>();

        /// <summary>Whether a screen point is a touch on the board: inside the draw area and outside every excluded area.</summary>
        public static bool InputIsValid(Vector2 screenPos)
        {
            if (!DrawArea.Contains(screenPos))
            {
                return false;
            }
            for (int i = 0; i < ExcludeAreas.Count; i++)
            {
                if (ExcludeAreas[i].Contains(screenPos))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
