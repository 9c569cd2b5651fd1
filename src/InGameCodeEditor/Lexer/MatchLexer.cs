using UnityEngine;

namespace InGameCodeEditor.Lexer
{
    /// <summary>
    /// One kind of token the syntax highlighter colours (keywords, comments, numbers, ...). The
    /// lexer offers it each position of the text; it reads on from there through the lexer and
    /// says whether a token of its kind starts there. The opening colour tag depends on the
    /// markup the text is shown with: FairyGUI HTML, UBB, or Unity rich text.
    /// </summary>
    [System.Serializable]
    public abstract class MatchLexer
    {
        /// <summary>Colour tags are written as FairyGUI HTML (&lt;font color=#RRGGBB&gt;).</summary>
        public static bool FGUIHtmlColor;

        /// <summary>Colour tags are written as UBB ([color=#RRGGBB]) when FGUIHtmlColor is off.</summary>
        public static bool UBBColor;

        /// <summary>The tag that closes a colour in the current markup.</summary>
        public static string ColorEndStr => FGUIHtmlColor ? "</font>" : UBBColor ? "[/color]" : "</color>";

        /// <summary>
        /// The opening colour tag for a colour: FairyGUI HTML when fguiHtml is set, otherwise
        /// UBB or Unity rich text as <see cref="UBBColor"/> says.
        /// </summary>
        public static string BuildHtmlColor(Color32 color, bool fguiHtml)
        {
            string hex = "#" + ColorUtility.ToHtmlStringRGB(color);
            if (fguiHtml)
            {
                return "<font color=" + hex + ">";
            }
            return UBBColor ? "[color=" + hex + "]" : "<" + hex + ">";
        }

        /// <summary>The opening colour tag of this kind of token.</summary>
        public abstract string HTMLColor { get; }

        /// <summary>The text of the token this matcher matched last.</summary>
        public string MatchedContext { get; set; }

        /// <summary>
        /// Reads on from the lexer's position and returns true when a token of this kind starts
        /// there; the lexer's read position is then the token's end.
        /// </summary>
        public abstract bool IsImplicitMatch(ILexer lexer);

        /// <summary>The opening colour tag for one matched token (the group colour unless a matcher says otherwise).</summary>
        public virtual string GetMatchColor(string matched)
        {
            return HTMLColor;
        }

        /// <summary>Drops the cached colour tags, e.g. after the markup kind changed.</summary>
        public virtual void Invalidate()
        {
        }

        /// <summary>The tag for a colour in the current markup.</summary>
        protected static string ColorTag(Color color)
        {
            return BuildHtmlColor(color, FGUIHtmlColor);
        }

        /// <summary>True for letters, digits and '_' (characters inside a word).</summary>
        protected static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }
    }
}
