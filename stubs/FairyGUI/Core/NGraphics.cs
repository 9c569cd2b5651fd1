// Stand-in for FairyGUI's NGraphics (the UI library is not here): the mesh of a display node; nothing is drawn.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>The mesh and material of a display node (nothing is drawn).</summary>
    public class NGraphics
    {
        public NTexture texture;
        public Color color = Color.white;
        public BlendMode blendMode;
        public bool dontClip;

        public void SetMeshDirty()
        {
        }

        public void Dispose()
        {
        }
    }
}
