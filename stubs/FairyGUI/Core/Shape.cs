// Stand-in for FairyGUI's Shape display node (the UI library is not here): keeps what would be drawn.
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>The display node of a graph: the kind of shape and its colours.</summary>
    public class Shape : DisplayObject
    {
        /// <summary>What is drawn: "", "rect", "roundRect", "ellipse" or "polygon".</summary>
        public string kind = string.Empty;
        public Color color = Color.white;
        public Color lineColor;
        public float lineSize;

        public void DrawRect(float lineSize, Color lineColor, Color fillColor)
        {
            Set("rect", lineSize, lineColor, fillColor);
        }

        public void DrawRoundRect(float lineSize, Color lineColor, Color fillColor, float topLeftRadius, float topRightRadius, float bottomLeftRadius, float bottomRightRadius)
        {
            Set("roundRect", lineSize, lineColor, fillColor);
        }

        public void DrawEllipse(Color fillColor)
        {
            Set("ellipse", 0, Color.white, fillColor);
        }

        public void Clear()
        {
            kind = string.Empty;
        }

        private void Set(string k, float size, Color line, Color fill)
        {
            kind = k;
            lineSize = size;
            lineColor = line;
            color = fill;
        }
    }
}
