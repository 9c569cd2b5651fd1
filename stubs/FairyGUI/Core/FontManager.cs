// Stand-in for FairyGUI's FontManager (the UI library is not here): the fonts by name.
using System.Collections.Generic;

namespace FairyGUI
{
    /// <summary>Keeps the fonts that text fields use, by name.</summary>
    public static class FontManager
    {
        /// <summary>The registered fonts by name.</summary>
        public static Dictionary<string, BaseFont> sFontFactory = new Dictionary<string, BaseFont>();

        /// <summary>The font of this name (registered on first use).</summary>
        public static BaseFont GetFont(string name)
        {
            BaseFont font;
            if (!sFontFactory.TryGetValue(name, out font))
            {
                font = new BaseFont();
                font.name = name;
                sFontFactory[name] = font;
            }

            return font;
        }

        public static void Clear()
        {
            sFontFactory.Clear();
        }
    }
}
