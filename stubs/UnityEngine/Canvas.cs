// Stand-in for Unity's UnityEngine.Canvas (the engine is not here): the root of a UI tree, with its
// render mode, sorting and scale factor; nothing is drawn.
namespace UnityEngine
{
    /// <summary>The root of a UI hierarchy.</summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

        public float scaleFactor { get; set; } = 1f;

        public int sortingOrder { get; set; }
    }

    /// <summary>How a canvas is placed.</summary>
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }
}
