// Stand-in for FairyGUI's ToolSet (the UI library is not here): colour parsing and rectangle helpers.
using System;
using UnityEngine;

namespace FairyGUI.Utils
{
    /// <summary>Small helpers: HTML colours and rectangle union and intersection.</summary>
    public static class ToolSet
    {
        /// <summary>A colour from "#rgb", "#rrggbb" or "#aarrggbb" (black when not one).</summary>
        public static Color ConvertFromHtmlColor(string str)
        {
            if (string.IsNullOrEmpty(str) || str.Length < 4 || str[0] != '#')
            {
                return Color.black;
            }

            try
            {
                if (str.Length == 4)
                {
                    str = "#" + str[1] + str[1] + str[2] + str[2] + str[3] + str[3];
                }

                if (str.Length == 9)
                {
                    return new Color32(Hex(str, 3), Hex(str, 5), Hex(str, 7), Hex(str, 1));
                }

                return new Color32(Hex(str, 1), Hex(str, 3), Hex(str, 5), 255);
            }
            catch (FormatException)
            {
                return Color.black;
            }
        }

        private static byte Hex(string s, int start)
        {
            return Convert.ToByte(s.Substring(start, 2), 16);
        }

        /// <summary>The smallest rectangle holding both (an empty one counts as nothing).</summary>
        public static Rect Union(ref Rect rect1, ref Rect rect2)
        {
            if (rect2.width == 0 || rect2.height == 0)
            {
                return rect1;
            }

            if (rect1.width == 0 || rect1.height == 0)
            {
                return rect2;
            }

            float x = Mathf.Min(rect1.x, rect2.x);
            float y = Mathf.Min(rect1.y, rect2.y);
            return new Rect(x, y, Mathf.Max(rect1.xMax, rect2.xMax) - x, Mathf.Max(rect1.yMax, rect2.yMax) - y);
        }

        /// <summary>The overlap of both (zero-sized when they do not overlap).</summary>
        public static Rect Intersection(ref Rect rect1, ref Rect rect2)
        {
            if (rect1.width == 0 || rect1.height == 0 || rect2.width == 0 || rect2.height == 0)
            {
                return new Rect(0, 0, 0, 0);
            }

            float left = Mathf.Max(rect1.xMin, rect2.xMin);
            float right = Mathf.Min(rect1.xMax, rect2.xMax);
            float top = Mathf.Max(rect1.yMin, rect2.yMin);
            float bottom = Mathf.Min(rect1.yMax, rect2.yMax);
            if (left > right || top > bottom)
            {
                return new Rect(0, 0, 0, 0);
            }

            return Rect.MinMaxRect(left, top, right, bottom);
        }
    }
}
