// Stand-in for FairyGUI's CaptureCamera (the UI library is not here): renders a display node into a
// texture; nothing is rendered, the texture is left as it is.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>Captures display nodes into textures.</summary>
    public class CaptureCamera : MonoBehaviour
    {
        public static void Capture(DisplayObject target, RenderTexture texture, float contentHeight, Vector2 offset)
        {
        }

        public static RenderTexture CreateRenderTexture(int width, int height, bool stencilSupport)
        {
            return new RenderTexture(width, height, stencilSupport ? 24 : 0);
        }
    }
}
