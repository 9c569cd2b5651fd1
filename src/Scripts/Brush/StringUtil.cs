using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Scripts.Brush
{
    /// <summary>Text helpers: colours as HTML strings, unique ids, unescaping.</summary>
    public static class StringUtil
    {
        /// <summary>"#RRGGBB" or "#RRGGBBAA" (or a colour name) as a colour; anything else gives white.</summary>
        public static Color HtmlStrToColor(string html)
        {
            return ColorUtility.TryParseHtmlString(html, out Color color) ? color : Color.white;
        }

        /// <summary>A colour as "#RRGGBB", or "#RRGGBBAA" when it is not opaque.</summary>
        public static string Color2Str(Color color)
        {
            Color32 c = color;
            string rgb = "#" + c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
            return c.a == 255 ? rgb : rgb + c.a.ToString("X2");
        }

        /// <summary>A new unique id: 32 lower-case hex digits.</summary>
        public static string GenUUID()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Turns a JSON string value that came from a web page into plain text for the app: drops
        /// the enclosing quotes (escapes stay, for <see cref="Unescape"/>).
        /// </summary>
        public static string ConvertToMono(string json, VeryFS.Framework.Runtime.EmbeddedBrowser browser)
        {
            if (json != null && json.Length >= 2 && json[0] == '"' && json[json.Length - 1] == '"')
            {
                return json.Substring(1, json.Length - 2);
            }
            return json;
        }

        /// <summary>Turns escapes such as \n, \" and \u4e2d back into their characters.</summary>
        public static string Unescape(string text)
        {
            return string.IsNullOrEmpty(text) ? text : Regex.Unescape(text);
        }
    }
}
