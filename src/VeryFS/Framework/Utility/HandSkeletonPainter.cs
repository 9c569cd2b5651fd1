using System;
using UnityEngine;

namespace VeryFS.Framework.Utility
{
    /// <summary>
    /// Draws a hand's 21 keypoints (wrist, then four joints per finger from thumb to little
    /// finger) as a skeleton on a readable texture: bones as lines, joints as dots. Keypoints are
    /// normalized 0..1 with y going down, as the hand tracker gives them.
    /// </summary>
    public static class HandSkeletonPainter
    {
        /// <summary>The bones, as pairs of keypoint indices.</summary>
        private static readonly int[] Bones =
        {
            0, 1, 1, 2, 2, 3, 3, 4,
            0, 5, 5, 6, 6, 7, 7, 8,
            5, 9, 9, 10, 10, 11, 11, 12,
            9, 13, 13, 14, 14, 15, 15, 16,
            13, 17, 0, 17, 17, 18, 18, 19, 19, 20,
        };

        private static readonly Color32 BoneColor = new Color32(255, 255, 255, 255);
        private static readonly Color32 JointColor = new Color32(255, 196, 0, 255);

        /// <summary>
        /// The icon style: joints are drawn as large marks (for icon-like joints); otherwise as
        /// small dots. Shared by every caller.
        /// </summary>
        public static bool UseIconTextures { get; set; }

        /// <summary>Clears <paramref name="canvas"/> and draws the hand given by the keypoints on it.</summary>
        public static void DrawHand(Texture2D canvas, float[] keypointX, float[] keypointY)
        {
            if (canvas == null || keypointX == null || keypointY == null)
            {
                return;
            }
            int width = canvas.width;
            int height = canvas.height;
            Color32[] pixels = new Color32[width * height];
            int count = Math.Min(keypointX.Length, keypointY.Length);
            for (int i = 0; i + 1 < Bones.Length; i += 2)
            {
                int a = Bones[i];
                int b = Bones[i + 1];
                if (a < count && b < count)
                {
                    DrawLine(pixels, width, height, ToPixelX(keypointX[a], width), ToPixelY(keypointY[a], height),
                        ToPixelX(keypointX[b], width), ToPixelY(keypointY[b], height), 1, BoneColor);
                }
            }
            int radius = UseIconTextures ? 6 : 3;
            for (int i = 0; i < count; i++)
            {
                DrawDot(pixels, width, height, ToPixelX(keypointX[i], width), ToPixelY(keypointY[i], height), radius, JointColor);
            }
            canvas.SetPixels32(pixels);
            canvas.Apply();
        }

        /// <summary>Makes <paramref name="canvas"/> fully transparent.</summary>
        public static void Clear(Texture2D canvas)
        {
            if (canvas == null)
            {
                return;
            }
            canvas.SetPixels32(new Color32[canvas.width * canvas.height]);
            canvas.Apply();
        }

        private static int ToPixelX(float x, int width)
        {
            return (int)Math.Round(x * (width - 1));
        }

        /// <summary>Texture rows count from the bottom, keypoints from the top.</summary>
        private static int ToPixelY(float y, int height)
        {
            return (int)Math.Round((1f - y) * (height - 1));
        }

        private static void DrawLine(Color32[] pixels, int width, int height, int x0, int y0, int x1, int y1, int radius, Color32 color)
        {
            int dx = Math.Abs(x1 - x0);
            int dy = -Math.Abs(y1 - y0);
            int sx = x0 < x1 ? 1 : -1;
            int sy = y0 < y1 ? 1 : -1;
            int err = dx + dy;
            while (true)
            {
                DrawDot(pixels, width, height, x0, y0, radius, color);
                if (x0 == x1 && y0 == y1)
                {
                    break;
                }
                int e2 = 2 * err;
                if (e2 >= dy)
                {
                    err += dy;
                    x0 += sx;
                }
                if (e2 <= dx)
                {
                    err += dx;
                    y0 += sy;
                }
            }
        }

        private static void DrawDot(Color32[] pixels, int width, int height, int cx, int cy, int radius, Color32 color)
        {
            for (int y = cy - radius; y <= cy + radius; y++)
            {
                if (y < 0 || y >= height)
                {
                    continue;
                }
                for (int x = cx - radius; x <= cx + radius; x++)
                {
                    if (x < 0 || x >= width)
                    {
                        continue;
                    }
                    int ddx = x - cx;
                    int ddy = y - cy;
                    if (ddx * ddx + ddy * ddy <= radius * radius)
                    {
                        pixels[y * width + x] = color;
                    }
                }
            }
        }
    }
}
