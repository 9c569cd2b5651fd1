using System;
using System.Text;

namespace Scripts.Hotfix
{
    /// <summary>Base64 of UTF-8 text, optionally in the URL-safe alphabet without padding.</summary>
    public class Base64Util
    {
        public string Encode(string text, bool urlSafe = false)
        {
            string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
            if (urlSafe)
            {
                encoded = encoded.TrimEnd('=').Replace('+', '-').Replace('/', '_');
            }
            return encoded;
        }
    }
}
