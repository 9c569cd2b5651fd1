// Stand-in for FairyGUI's XMLUtils (the UI library is not here): encodes and decodes XML entities.
using System;
using System.Text;

namespace FairyGUI.Utils
{
    /// <summary>XML entity encoding and decoding.</summary>
    public static class XMLUtils
    {
        /// <summary>Replaces &amp;lt; &amp;gt; &amp;amp; &amp;quot; &amp;apos; &amp;nbsp; and numeric entities by their characters.</summary>
        public static string DecodeString(string aSource)
        {
            if (string.IsNullOrEmpty(aSource) || aSource.IndexOf('&') == -1)
            {
                return aSource;
            }

            StringBuilder sb = new StringBuilder();
            int pos1 = 0;
            int pos2 = 0;
            while (true)
            {
                pos2 = aSource.IndexOf('&', pos1);
                if (pos2 == -1)
                {
                    sb.Append(aSource, pos1, aSource.Length - pos1);
                    break;
                }

                sb.Append(aSource, pos1, pos2 - pos1);
                pos1 = pos2 + 1;
                int end = aSource.IndexOf(';', pos1);
                if (end == -1 || end - pos1 > 10)
                {
                    sb.Append('&');
                    continue;
                }

                string entity = aSource.Substring(pos1, end - pos1);
                string decoded = null;
                if (entity.Length > 1 && entity[0] == '#')
                {
                    try
                    {
                        int code = entity[1] == 'x' || entity[1] == 'X'
                            ? Convert.ToInt32(entity.Substring(2), 16)
                            : Convert.ToInt32(entity.Substring(1));
                        decoded = char.ConvertFromUtf32(code);
                    }
                    catch (Exception)
                    {
                        decoded = null;
                    }
                }
                else
                {
                    switch (entity)
                    {
                        case "amp": decoded = "&"; break;
                        case "quot": decoded = "\""; break;
                        case "apos": decoded = "'"; break;
                        case "lt": decoded = "<"; break;
                        case "gt": decoded = ">"; break;
                        case "nbsp": decoded = " "; break;
                    }
                }

                if (decoded == null)
                {
                    sb.Append('&');
                    continue;
                }

                sb.Append(decoded);
                pos1 = end + 1;
            }

            return sb.ToString();
        }

        public static string EncodeString(string str)
        {
            return EncodeString(str, false);
        }

        public static string EncodeString(string str, bool isAttribute)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            StringBuilder sb = new StringBuilder(str.Length);
            foreach (char c in str)
            {
                switch (c)
                {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '\'':
                        if (isAttribute)
                        {
                            sb.Append("&apos;");
                        }
                        else
                        {
                            sb.Append(c);
                        }

                        break;
                    case '"':
                        if (isAttribute)
                        {
                            sb.Append("&quot;");
                        }
                        else
                        {
                            sb.Append(c);
                        }

                        break;
                    default: sb.Append(c); break;
                }
            }

            return sb.ToString();
        }
    }
}
