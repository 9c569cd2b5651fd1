// Stand-in for Unity's UnityEngine.WebCamDevice (the engine is not here): a camera device description.
namespace UnityEngine
{
    /// <summary>A camera device.</summary>
    public struct WebCamDevice
    {
        public string name { get; internal set; }

        public bool isFrontFacing { get; internal set; }

        public WebCamKind kind { get; internal set; }
    }

    /// <summary>Kinds of camera.</summary>
    public enum WebCamKind
    {
        WideAngle = 1,
        Telephoto = 2,
        ColorAndDepth = 3,
        UltraWideAngle = 4
    }
}
