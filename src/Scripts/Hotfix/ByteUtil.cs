using System;

namespace Scripts.Hotfix
{
    /// <summary>Byte array helpers.</summary>
    public static class ByteUtil
    {
        /// <summary>
        /// Makes room at the front: moves the <paramref name="count"/> bytes after the first one
        /// place further, as far as the buffer reaches; the first byte stays.
        /// </summary>
        public static void PushFront(byte[] buffer, int count)
        {
            int n = Math.Min(count, buffer.Length - 2);
            if (n > 0) Array.Copy(buffer, 1, buffer, 2, n);
        }
    }
}
