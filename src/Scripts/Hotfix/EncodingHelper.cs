using System.Text;

namespace Scripts.Hotfix
{
    /// <summary>Text encoding helpers.</summary>
    public static class EncodingHelper
    {
        /// <summary>The UTF-8 text of <paramref name="bytes"/> (empty for null).</summary>
        public static string UTF8ByteToString(byte[] bytes)
        {
            return bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes);
        }
    }
}
