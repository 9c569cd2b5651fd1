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

        public string[] fontNames { get; set; } = new string[0];

        public int fontSize { get; set; } = 16;

        public bool dynamic
        {
            get { return true; }
        }

        public Material material { get; set; }

        public static Font CreateDynamicFontFromOSFont(string fontname, int size)
        {
            Font f = new Font(fontname);
            f.fontNames = new[] { fontname };
            f.fontSize = size;
            return f;
        }

        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
        {
            Font f = new Font(fontnames.Length > 0 ? fontnames[0] : string.Empty);
            f.fontNames = fontnames;
            f.fontSize = size;
            return f;
        }

        public static string[] GetOSInstalledFontNames()
        {
            return new string[0];
        }

        public void RequestCharactersInTexture(string characters, int size, FontStyle style)
        {
        }

        public bool HasCharacter(char c)
        {
            return true;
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
