// Stand-in for FairyGUI's Image display node (the UI library is not here): a texture to show.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>The display node of an image.</summary>
    public class Image : DisplayObject
    {
        public NTexture texture;
        public Rect? scale9Grid;

        public Vector2 scale = Vector2.one;

        public void SetScale(float x, float y)
        {
            scale = new Vector2(x, y);
        }

        /// <summary>The point of the world in this node's space (its owner's).</summary>
        public Vector3 WorldToLocal(Vector3 worldPoint, Vector3 direction)
        {
            if (gOwner == null)
            {
                return worldPoint;
            }

            Vector2 p = gOwner.GlobalToLocal(new Vector2(worldPoint.x, worldPoint.y));
            return new Vector3(p.x, p.y, 0);
        }

        public Rect GetBounds(DisplayObject targetSpace)
        {
            return new Rect(0, 0, width, height);
        }
    }
}
