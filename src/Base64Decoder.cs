using System;
using System.Text;

/// <summary>
/// Base64 helpers for text handed to the web IDEs: Base64Encode/Decode turn UTF-8 text into
/// base64 and back, and Decoder.GetDecoded gives the raw bytes of base64 text.
/// </summary>
public static class Base64Decoder
{
    /// <summary>The base64 of text's UTF-8 bytes; null or empty text gives "".</summary>
    public static string Base64Encode(this string text)
    {
        return string.IsNullOrEmpty(text) ? string.Empty : Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    /// <summary>The UTF-8 text that base64 holds; null or empty gives "".</summary>
    public static string Decode(string base64)
    {
        return string.IsNullOrEmpty(base64) ? string.Empty : Encoding.UTF8.GetString(Decoder.GetDecoded(base64));
    }

    /// <summary>The decoder of base64 text into bytes.</summary>
    public static class Decoder
    {
        /// <summary>
        /// The bytes that base64 holds. White space is ignored and missing "=" padding is
        /// added; text that is not base64 throws FormatException.
        /// </summary>
        public static byte[] GetDecoded(string base64)
        {
            var sb = new StringBuilder(base64.Length + 3);
            foreach (char c in base64)
            {
                if (!char.IsWhiteSpace(c))
                {
                    sb.Append(c);
                }
            }
            while (sb.Length % 4 != 0)
            {
                sb.Append('=');
            }
            return Convert.FromBase64String(sb.ToString());
        }
    }
}
