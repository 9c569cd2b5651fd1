// Stand-in for the XXHashDotNet library's XXHashDotNet.XXHash (the library is not here): the xxHash32
// and xxHash64 non-cryptographic hashes, computed for real.
using System;

namespace XXHashDotNet
{
    /// <summary>xxHash32 and xxHash64 of byte arrays.</summary>
    public static class XXHash
    {
        private const uint P32_1 = 2654435761U;
        private const uint P32_2 = 2246822519U;
        private const uint P32_3 = 3266489917U;
        private const uint P32_4 = 668265263U;
        private const uint P32_5 = 374761393U;
        private const ulong P64_1 = 11400714785074694791UL;
        private const ulong P64_2 = 14029467366897019727UL;
        private const ulong P64_3 = 1609587929392839161UL;
        private const ulong P64_4 = 9650029242287828579UL;
        private const ulong P64_5 = 2870177450012600261UL;

        /// <summary>The xxHash32 of <paramref name="data"/>.</summary>
        public static uint XXH32(byte[] data, uint seed = 0)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            int len = data.Length;
            int i = 0;
            uint h;
            if (len >= 16)
            {
                uint v1 = seed + P32_1 + P32_2;
                uint v2 = seed + P32_2;
                uint v3 = seed;
                uint v4 = seed - P32_1;
                while (i <= len - 16)
                {
                    v1 = Round32(v1, BitConverter.ToUInt32(data, i));
                    v2 = Round32(v2, BitConverter.ToUInt32(data, i + 4));
                    v3 = Round32(v3, BitConverter.ToUInt32(data, i + 8));
                    v4 = Round32(v4, BitConverter.ToUInt32(data, i + 12));
                    i += 16;
                }
                h = Rotl32(v1, 1) + Rotl32(v2, 7) + Rotl32(v3, 12) + Rotl32(v4, 18);
            }
            else
            {
                h = seed + P32_5;
            }
            h += (uint)len;
            while (i <= len - 4)
            {
                h += BitConverter.ToUInt32(data, i) * P32_3;
                h = Rotl32(h, 17) * P32_4;
                i += 4;
            }
            while (i < len)
            {
                h += data[i] * P32_5;
                h = Rotl32(h, 11) * P32_1;
                i++;
            }
            h ^= h >> 15;
            h *= P32_2;
            h ^= h >> 13;
            h *= P32_3;
            h ^= h >> 16;
            return h;
        }

        /// <summary>The xxHash64 of <paramref name="data"/>.</summary>
        public static ulong XXH64(byte[] data, ulong seed = 0)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            int len = data.Length;
            int i = 0;
            ulong h;
            if (len >= 32)
            {
                ulong v1 = seed + P64_1 + P64_2;
                ulong v2 = seed + P64_2;
                ulong v3 = seed;
                ulong v4 = seed - P64_1;
                while (i <= len - 32)
                {
                    v1 = Round64(v1, BitConverter.ToUInt64(data, i));
                    v2 = Round64(v2, BitConverter.ToUInt64(data, i + 8));
                    v3 = Round64(v3, BitConverter.ToUInt64(data, i + 16));
                    v4 = Round64(v4, BitConverter.ToUInt64(data, i + 24));
                    i += 32;
                }
                h = Rotl64(v1, 1) + Rotl64(v2, 7) + Rotl64(v3, 12) + Rotl64(v4, 18);
                h = Merge64(h, v1);
                h = Merge64(h, v2);
                h = Merge64(h, v3);
                h = Merge64(h, v4);
            }
            else
            {
                h = seed + P64_5;
            }
            h += (ulong)len;
            while (i <= len - 8)
            {
                h ^= Round64(0, BitConverter.ToUInt64(data, i));
                h = Rotl64(h, 27) * P64_1 + P64_4;
                i += 8;
            }
            if (i <= len - 4)
            {
                h ^= BitConverter.ToUInt32(data, i) * P64_1;
                h = Rotl64(h, 23) * P64_2 + P64_3;
                i += 4;
            }
            while (i < len)
            {
                h ^= data[i] * P64_5;
                h = Rotl64(h, 11) * P64_1;
                i++;
            }
            h ^= h >> 33;
            h *= P64_2;
            h ^= h >> 29;
            h *= P64_3;
            h ^= h >> 32;
            return h;
        }

        private static uint Round32(uint acc, uint input)
        {
            acc += input * P32_2;
            return Rotl32(acc, 13) * P32_1;
        }

        private static ulong Round64(ulong acc, ulong input)
        {
            acc += input * P64_2;
            return Rotl64(acc, 31) * P64_1;
        }

        private static ulong Merge64(ulong acc, ulong val)
        {
            acc ^= Round64(0, val);
            return acc * P64_1 + P64_4;
        }

        private static uint Rotl32(uint x, int r)
        {
            return (x << r) | (x >> (32 - r));
        }

        private static ulong Rotl64(ulong x, int r)
        {
            return (x << r) | (x >> (64 - r));
        }
    }
}
