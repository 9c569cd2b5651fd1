// Stand-in for the MediaPipe Unity plugin's Mediapipe.Unity.Experimental.TextureFramePool (the plugin is
// not here): a fixed number of frame buffers of one size.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mediapipe.Unity.Experimental
{
    /// <summary>Hands out frame buffers, up to a limit.</summary>
    public class TextureFramePool : IDisposable
    {
        private readonly object gate = new object();
        private readonly int width;
        private readonly int height;
        private readonly int poolSize;
        private readonly Queue<TextureFrame> free = new Queue<TextureFrame>();
        private int created;
        private bool disposed;

        public TextureFramePool(int width, int height, TextureFormat format = TextureFormat.RGBA32, int poolSize = 10)
        {
            this.width = width;
            this.height = height;
            this.poolSize = poolSize;
        }

        /// <summary>Takes a free frame, or makes one while under the limit.</summary>
        public bool TryGetTextureFrame(out TextureFrame frame)
        {
            lock (gate)
            {
                frame = null;
                if (disposed)
                {
                    return false;
                }
                if (free.Count > 0)
                {
                    frame = free.Dequeue();
                    return true;
                }
                if (created < poolSize)
                {
                    created++;
                    frame = new TextureFrame(this, width, height);
                    return true;
                }
                return false;
            }
        }

        internal void Return(TextureFrame frame)
        {
            lock (gate)
            {
                if (!disposed)
                {
                    free.Enqueue(frame);
                }
            }
        }

        public void Dispose()
        {
            lock (gate)
            {
                disposed = true;
                free.Clear();
            }
        }
    }
}
