// Stand-in for the MediaPipe Unity plugin's Mediapipe.Image (the native MediaPipe runtime is not here): an
// image handed to a task; it only keeps its size.
using System;
using UnityEngine;

namespace Mediapipe
{
    /// <summary>An image for a MediaPipe task.</summary>
    public class Image : IDisposable
    {
        public Image(Texture texture)
        {
            Width = texture != null ? texture.width : 0;
            Height = texture != null ? texture.height : 0;
        }

        internal Image(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public void Dispose()
        {
        }
    }
}
