// Stand-in for FairyGUI's NewlineOutput (the UI library is not here): where the text goes on after an inline object.
namespace FairyGUI.Utils
{
    /// <summary>The offset where the text following an inline object continues.</summary>
    public class NewlineOutput
    {
        public float newOffsetX;
        public float newOffsetY;
    }
}
