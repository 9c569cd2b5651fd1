using System;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Takes screenshots. Nothing is drawn here, so a capture gives a blank texture of the asked
    /// size.
    /// </summary>
    public class CaptureHandle
    {
        /// <summary>
        /// Captures <paramref name="rect"/> of what <paramref name="camera"/> (null: the screen)
        /// shows into <paramref name="target"/> (null: a new texture) and hands it to
        /// <paramref name="onCaptured"/>.
        /// </summary>
        public void CaptureScreenShotCamera(Camera camera, Texture2D target, Action<Texture2D> onCaptured, RectInt rect)
        {
            Texture2D texture = target ?? new Texture2D(Math.Max(1, rect.width), Math.Max(1, rect.height));
            onCaptured?.Invoke(texture);
        }
    }
}
