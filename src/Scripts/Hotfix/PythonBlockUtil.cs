using System;
using System.Security.Cryptography;
using System.Text;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Helpers for the block data of the Python IDE.</summary>
    public static class PythonBlockUtil
    {
        /// <summary>
        /// Asks <paramref name="getBlocks"/> for the IDE's block data and gives its MD5 hash (hex,
        /// lower case); empty when there is no bridge.
        /// </summary>
        public static async FSTask<string> GetBlocksMd5Hash(Func<FSTask<string>> getBlocks)
        {
            if (getBlocks == null)
            {
                return string.Empty;
            }
            string blocks = await getBlocks();
            return Md5Hex(blocks);
        }

        /// <summary>The MD5 hash of <paramref name="text"/>'s UTF-8 bytes (hex, lower case).</summary>
        public static string Md5Hex(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
