// Stand-in for FairyGUI's UBBParser (the UI library is not here): turns UBB markup ([b], [color=#f00],
// [size=20], [url=...], [img]...) into the HTML that rich text reads.
using System.Text;

namespace FairyGUI.Utils
{
    /// <summary>Converts UBB markup to HTML.</summary>
    public class UBBParser
    {
        public static UBBParser inst = new UBBParser();
        public int smallFontSize = 12;
        public int normalFontSize = 14;
        public int largeFontSize = 16;

        /// <summary>The HTML of a UBB text; unknown tags stay as they are.</summary>
        public string Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            StringBuilder sb = new StringBuilder();
            int pos = 0;
            while (pos < text.Length)
            {
                int open = text.IndexOf('[', pos);
                if (open == -1)
                {
                    sb.Append(text, pos, text.Length - pos);
                    break;
                }

                if (open > 0 && text[open - 1] == '\\')
                {
                    sb.Append(text, pos, open - pos - 1);
                    sb.Append('[');
                    pos = open + 1;
                    continue;
                }

                int close = text.IndexOf(']', open);
                if (close == -1)
                {
                    sb.Append(text, pos, text.Length - pos);
                    break;
                }

                sb.Append(text, pos, open - pos);
                string tag = text.Substring(open + 1, close - open - 1);
                bool end = tag.StartsWith("/");
                string name = end ? tag.Substring(1) : tag;
                string attr = null;
                int eq = name.IndexOf('=');
                if (eq != -1)
                {
                    attr = name.Substring(eq + 1);
                    name = name.Substring(0, eq);
                }

                pos = close + 1;
                switch (name.ToLowerInvariant())
                {
                    case "b":
                    case "i":
                    case "u":
                    case "sub":
                    case "sup":
                        sb.Append(end ? "</" + name + ">" : "<" + name + ">");
                        break;
                    case "color":
                        sb.Append(end ? "</font>" : "<font color=\"" + attr + "\">");
                        break;
                    case "size":
                        sb.Append(end ? "</font>" : "<font size=\"" + SizeOf(attr) + "\">");
                        break;
                    case "font":
                        sb.Append(end ? "</font>" : "<font face=\"" + attr + "\">");
                        break;
                    case "url":
                        if (end)
                        {
                            sb.Append("</a>");
                        }
                        else
                        {
                            string href = attr;
                            if (href == null)
                            {
                                int stop = text.IndexOf("[/url]", pos, System.StringComparison.OrdinalIgnoreCase);
                                href = stop == -1 ? string.Empty : text.Substring(pos, stop - pos);
                            }

                            sb.Append("<a href=\"" + href + "\" target=\"_blank\">");
                        }

                        break;
                    case "img":
                        if (!end)
                        {
                            int stop = text.IndexOf("[/img]", pos, System.StringComparison.OrdinalIgnoreCase);
                            string src = stop == -1 ? string.Empty : text.Substring(pos, stop - pos);
                            sb.Append("<img src=\"" + src + "\"/>");
                            pos = stop == -1 ? text.Length : stop + 6;
                        }

                        break;
                    default:
                        // An [align=...] tag lands here and stays as text; the real FairyGUI
                        // UBBParser turns it into a p tag with that align.
                        sb.Append('[').Append(tag).Append(']');
                        break;
                }
            }

            return sb.ToString();
        }

        private string SizeOf(string attr)
        {
            switch (attr)
            {
                case "normal": return normalFontSize.ToString();
                case "small": return smallFontSize.ToString();
                case "large": return largeFontSize.ToString();
                default:
                    if (attr != null && attr.Length > 0 && (attr[0] == '+' || attr[0] == '-'))
                    {
                        int d;
                        return int.TryParse(attr, out d) ? (normalFontSize + d).ToString() : attr;
                    }

                    return attr;
            }
        }
    }
}
