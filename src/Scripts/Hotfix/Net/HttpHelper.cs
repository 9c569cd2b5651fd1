using System.Security.Cryptography;
using System.Text;

namespace Scripts.Hotfix
{
    /// <summary>HTTP helpers of the API client: the MD5 that the server checks an upload's content against.</summary>
    public static class HttpHelper
    {
        /// <summary>The MD5 of text's UTF-8 bytes as 32 lower-case hex digits; null gives "".</summary>
        public static string CalculateMD5Hash(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
