// Stand-in for Unity's UnityEngine.IMECompositionMode (the engine is not here): input-method modes.
namespace UnityEngine
{
    /// <summary>Whether the input method editor composes text.</summary>
    public enum IMECompositionMode
    {
        Auto = 0,
        On = 1,
        Off = 2
    }
}
