using System;
using System.Text;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Compares code held in memory with the bytes of a file on disk.
    /// </summary>
    public static class ByteVerifyHelper
    {
        /// <summary>
        /// Whether <paramref name="text"/>, as UTF-8, equals <paramref name="data"/>; a UTF-8 byte
        /// order mark in front of the file bytes is not counted.
        /// </summary>
        public static bool CompareBytesWithoutLength(string text, byte[] data)
        {
            return CompareBytesWithoutLength(text == null ? null : Encoding.UTF8.GetBytes(text), data);
        }

        /// <summary>Byte-for-byte equality, ignoring a leading UTF-8 byte order mark on either side.</summary>
        public static bool CompareBytesWithoutLength(byte[] a, byte[] b)
        {
            if (a == null || b == null) return a == b;
            var sa = BomLength(a);
            var sb = BomLength(b);
            if (a.Length - sa != b.Length - sb) return false;
            return a.AsSpan(sa).SequenceEqual(b.AsSpan(sb));
        }

        private static int BomLength(byte[] d)
        {
            return d.Length >= 3 && d[0] == 0xEF && d[1] == 0xBB && d[2] == 0xBF ? 3 : 0;
        }
    }
}
