// Stand-in for FairyGUI's NewlineContext (the UI library is not here): where an inline HTML object starts.
using UnityEngine;

namespace FairyGUI.Utils
{
    /// <summary>The position an inline object is laid out at, and the width of the text.</summary>
    public class NewlineContext
    {
        public Vector2 offset;
        public float rectWidth;
    }
}
