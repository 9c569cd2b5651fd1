// Stand-in for FairyGUI's GImage (the UI library is not here): an image of a package; nothing is drawn.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A UI object showing an image.</summary>
    public class GImage : GObject
    {
        public Color color = Color.white;
        public FlipType flip;
        public FillMethod fillMethod;
        public int fillOrigin;
        public bool fillClockwise = true;
        public float fillAmount = 1;
        public NTexture texture;
        public Material material;
        public string shader;
    }
}
