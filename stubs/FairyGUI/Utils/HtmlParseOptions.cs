// Stand-in for FairyGUI's HtmlParseOptions (the UI library is not here): how a rich text reads its HTML.
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI.Utils
{
    /// <summary>Options of HTML parsing.</summary>
    public class HtmlParseOptions
    {
        public static bool DefaultLinkUnderline = true;
        public static Color DefaultLinkColor = new Color32(0x3A, 0x67, 0xCC, 0xFF);
        public static bool DefaultIgnoreWhiteSpace;

        public bool linkUnderline;
        public Color linkColor;
        public bool ignoreWhiteSpace;

        /// <summary>Keep the text as written (no white-space folding).</summary>
        public bool parseRawText;

        /// <summary>Lower-case the tag names.</summary>
        public bool lowerCaseName = true;

        /// <summary>When set, only these tags are read as tags; any other stays text.</summary>
        public List<string> careTags;

        public HtmlParseOptions()
        {
            linkUnderline = DefaultLinkUnderline;
            linkColor = DefaultLinkColor;
            ignoreWhiteSpace = DefaultIgnoreWhiteSpace;
        }
    }
}
