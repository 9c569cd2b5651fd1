// Stand-in for Unity's UnityEngine.UI.MaskableGraphic (the engine is not here): a Graphic that masks can clip.
namespace UnityEngine.UI
{
    /// <summary>A graphic that can be masked.</summary>
    public abstract class MaskableGraphic : Graphic
    {
    }
}
