// Stand-in for Unity's UnityEngine.Font (the engine is not here): a font known by name; no glyphs are rendered.
namespace UnityEngine
{
    /// <summary>A font.</summary>
    public class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }
    }

    /// <summary>Font styles.</summary>
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }
}
