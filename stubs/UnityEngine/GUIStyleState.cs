// Stand-in for Unity's UnityEngine.GUIStyleState (the engine is not here): a GUI style's look in one state.
namespace UnityEngine
{
    /// <summary>Colours and background of a style in one state.</summary>
    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }
}
