// Stand-in for Unity's UnityEngine.Experimental.Rendering.GraphicsFormat (the engine is not here): pixel formats.
namespace UnityEngine.Experimental.Rendering
{
    /// <summary>Graphics pixel formats.</summary>
    public enum GraphicsFormat
    {
        None = 0,
        R8_SRGB = 1,
        R8G8B8A8_SRGB = 8,
        R8_UNorm = 5,
        R8G8B8A8_UNorm = 12,
        B8G8R8A8_UNorm = 88,
        B8G8R8A8_SRGB = 87
    }
}
