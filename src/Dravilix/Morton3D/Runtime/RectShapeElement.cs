/*
 * Draws a rectangle on the graph object supplied by ShapeElement, with the given size, line width,
 * line color and fill color. If any corner radius is positive it draws a rounded rectangle, and
 * otherwise a plain one.
 */
using FairyGUI;
using UnityEngine;

namespace Dravilix.Morton3D.Runtime
{
    /// <summary>
    /// 矩形边框
    /// </summary>
    public class RectShapeElement : ShapeElement
    {
        public RectShapeElement(float aWidth, float aHeight, int lineSize, Color lineColor, Color fillColor, int topLeftRadius = 0, int topRightRadius = 0, int bottomLeftRadius = 0, int bottomRightRadius = 0)
        {
            // Set the size before drawing so the shape is drawn at the requested dimensions.
            go.SetSize(aWidth, aHeight);
            var graph = go.asGraph;

            // A single positive radius is enough to switch to a rounded rectangle; the other
            // corners keep their own radii, zero included.
            if (topLeftRadius > 0 || topRightRadius > 0 || bottomLeftRadius > 0 || bottomRightRadius > 0)
            {
                graph.shape.DrawRoundRect(lineSize, lineColor, fillColor, topLeftRadius, topRightRadius, bottomLeftRadius, bottomRightRadius);
            }
            else
            {
                graph.shape.DrawRect(lineSize, lineColor, fillColor);
            }
        }
    }
}
