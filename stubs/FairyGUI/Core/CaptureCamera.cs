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
    }
}
