// Stand-in for Unity's UnityEngine.GL (the engine is not here): low-level drawing; Clear fills the
// active render texture, the rest has nothing to draw on.
namespace UnityEngine
{
    /// <summary>Low-level graphics calls.</summary>
    public static class GL
    {
        /// <summary>Fills the active render texture with the colour (when clearColor is set).</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            Clear(clearDepth, clearColor, backgroundColor, 1f);
        }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            RenderTexture rt = RenderTexture.active;
            if (clearColor && rt != null)
            {
                Color32 c = backgroundColor;
                for (int i = 0; i < rt.Pixels.Length; i++)
                {
                    rt.Pixels[i] = c;
                }
            }
        }

        public static void Flush()
        {
        }
    }
}
