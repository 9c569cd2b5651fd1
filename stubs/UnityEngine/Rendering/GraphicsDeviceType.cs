// Stand-in for Unity's UnityEngine.Rendering.GraphicsDeviceType (the engine is not here): graphics APIs.
namespace UnityEngine.Rendering
{
    /// <summary>The graphics API in use.</summary>
    public enum GraphicsDeviceType
    {
        Direct3D11 = 2,
        Null = 4,
        OpenGLES2 = 8,
        OpenGLES3 = 11,
        Metal = 16,
        OpenGLCore = 17,
        Direct3D12 = 18,
        Vulkan = 21
    }
}
