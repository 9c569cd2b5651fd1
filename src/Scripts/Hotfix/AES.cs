using System;
using System.Security.Cryptography;
using System.Text;

namespace Scripts.Hotfix
{
    /// <summary>
    /// AES in ECB mode for the fields of learning events. A key text is taken as UTF-8 bytes,
    /// zero-filled (or cut) to 16 bytes; an empty key means <see cref="DefaultKey"/>. "No padding"
    /// fills the last block with zero bytes. Results are base64 texts.
    /// </summary>
    public static class AES
    {
        /// <summary>The key used when a call gives none (set by the app; empty: all zero bytes).</summary>
        public static string DefaultKey = string.Empty;

        /// <summary>The decimal text of <paramref name="value"/>, encrypted (zero-filled block).</summary>
        public static string uEcbNoPaddingEncryptData(int value, string key)
        {
            return Convert.ToBase64String(EncryptNoPadding(Encoding.UTF8.GetBytes(value.ToString()), key));
        }

        /// <summary>The four little-endian bytes of <paramref name="value"/>, encrypted (zero-filled block).</summary>
        public static string uEcbNoPaddingEncryptInt(int value, string key)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return Convert.ToBase64String(EncryptNoPadding(bytes, key));
        }

        /// <summary>
        /// Decrypts a base64 text of the older form (ECB, default key, zero-filled) into its UTF-8
        /// text, the trailing zero bytes cut off.
        /// </summary>
        public static string PZKEcbOldDecryptString(string base64)
        {
            byte[] data = Convert.FromBase64String(base64 ?? string.Empty);
            using (Aes aes = Create(DefaultKey))
            {
                byte[] plain = aes.DecryptEcb(data, PaddingMode.None);
                int length = plain.Length;
                while (length > 0 && plain[length - 1] == 0)
                {
                    length--;
                }
                return Encoding.UTF8.GetString(plain, 0, length);
            }
        }

        /// <summary>Encrypts with PKCS7 padding (ECB); the base64 text of the result.</summary>
        public static string EcbEncryptString(string text, string key)
        {
            using (Aes aes = Create(key))
            {
                return Convert.ToBase64String(aes.EncryptEcb(Encoding.UTF8.GetBytes(text ?? string.Empty), PaddingMode.PKCS7));
            }
        }

        private static byte[] EncryptNoPadding(byte[] data, string key)
        {
            int blocks = Math.Max(1, (data.Length + 15) / 16);
            byte[] filled = new byte[blocks * 16];
            Array.Copy(data, filled, data.Length);
            using (Aes aes = Create(key))
            {
                return aes.EncryptEcb(filled, PaddingMode.None);
            }
        }

        private static Aes Create(string key)
        {
            byte[] keyBytes = new byte[16];
            byte[] given = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(key) ? (DefaultKey ?? string.Empty) : key);
            Array.Copy(given, keyBytes, Math.Min(given.Length, keyBytes.Length));
            Aes aes = Aes.Create();
            aes.Key = keyBytes;
            return aes;
        }
    }
}
