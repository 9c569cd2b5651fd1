// Stand-in for Unity's UnityEngine.Graphics (the engine is not here): Blit copies pixels between
// textures and render textures for real (nearest-pixel scaling; materials are not applied).
namespace UnityEngine
{
    /// <summary>Drawing helpers.</summary>
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            Blit(source, dest, Vector2.one, Vector2.zero);
        }

        /// <summary>
        /// Takes the nearest source pixel and applies no material, unlike Unity, which draws on the
        /// GPU and samples with the texture's filter mode.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            RenderTexture target = dest ?? RenderTexture.active;
            if (target == null || source == null)
            {
                return;
            }
            Color32[] src = PixelsOf(source);
            if (src == null || source.width == 0 || source.height == 0)
            {
                return;
            }
            for (int y = 0; y < target.height; y++)
            {
                float v = (y + 0.5f) / target.height * scale.y + offset.y;
                int sy = Mathf.Clamp((int)(v * source.height), 0, source.height - 1);
                for (int x = 0; x < target.width; x++)
                {
                    float u = (x + 0.5f) / target.width * scale.x + offset.x;
                    int sx = Mathf.Clamp((int)(u * source.width), 0, source.width - 1);
                    target.Pixels[y * target.width + x] = src[sy * source.width + sx];
                }
            }
        }

        private static Color32[] PixelsOf(Texture t)
        {
            Texture2D t2 = t as Texture2D;
            if (t2 != null)
            {
                return t2.PixelBuffer;
            }
            RenderTexture rt = t as RenderTexture;
            if (rt != null)
            {
                return rt.Pixels;
            }
            WebCamTexture cam = t as WebCamTexture;
            return cam != null ? cam.GetPixels32() : null;
        }
    }
}
