// Stand-in for Unity's UnityEngine.GUI (the engine is not here): the immediate-mode GUI's skin and colours.
namespace UnityEngine
{
    /// <summary>Immediate-mode GUI state.</summary>
    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
    }
}
