// Stand-in for FairyGUI's GImage (the UI library is not here): an image of a package; nothing is drawn.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A UI object showing an image.</summary>
    public class GImage : GObject
    {
        public Color color = Color.white;
        public float fillAmount = 1;
        public NTexture texture;
    }
}
