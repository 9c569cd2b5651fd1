// Stand-in for FairyGUI's GGraph (the UI library is not here): a drawn shape; the shape's kind,
// size and colours are kept, nothing is drawn. It can also hold a native display node.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A UI object showing a rectangle, ellipse or polygon, or a native node.</summary>
    public class GGraph : GObject
    {
        public GGraph()
        {
            shape = new Shape();
            shape.gOwner = this;
            displayObject = shape;
        }

        public Shape shape { get; private set; }

        public Color color
        {
            get { return shape.color; }
            set { shape.color = value; }
        }

        public void DrawRect(float aWidth, float aHeight, int lineSize, Color lineColor, Color fillColor)
        {
            SetSize(aWidth, aHeight);
            shape.DrawRect(lineSize, lineColor, fillColor);
        }

        public void DrawRoundRect(float aWidth, float aHeight, Color fillColor, params float[] corner)
        {
            SetSize(aWidth, aHeight);
            shape.DrawRoundRect(0, Color.white, fillColor, corner[0], corner.Length > 1 ? corner[1] : corner[0],
                corner.Length > 2 ? corner[2] : corner[0], corner.Length > 3 ? corner[3] : corner[0]);
        }

        public void DrawEllipse(float aWidth, float aHeight, Color fillColor)
        {
            SetSize(aWidth, aHeight);
            shape.DrawEllipse(fillColor);
        }

        /// <summary>Puts a native display node (e.g. a GoWrapper) in place of the shape.</summary>
        public void SetNativeObject(DisplayObject obj)
        {
            nativeObject = obj;
        }

        /// <summary>The native node set by SetNativeObject, or null.</summary>
        public DisplayObject nativeObject { get; private set; }
    }
}
