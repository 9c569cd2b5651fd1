// Part of the stand-in for Unity's image conversion (the engine is not here): reads and writes PNG
// files (8-bit grey, grey+alpha, RGB, RGBA and palette images, not interlaced; 16-bit channels are
// cut to 8 bits) with System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    /// <summary>PNG reading and writing for Texture2D.</summary>
    internal static class PngCodec
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static uint[] crcTable;

        public static bool IsPng(byte[] data)
        {
            if (data == null || data.Length < 8)
            {
                return false;
            }
            for (int i = 0; i < 8; i++)
            {
                if (data[i] != Signature[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Encodes pixels (row-major, bottom row first, as in a texture) to PNG.</summary>
        public static byte[] Encode(Color32[] pixels, int width, int height, bool alpha)
        {
            int channels = alpha ? 4 : 3;
            byte[] raw = new byte[(width * channels + 1) * height];
            int p = 0;
            for (int row = 0; row < height; row++)
            {
                raw[p++] = 0;
                int srcRow = height - 1 - row;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[srcRow * width + x];
                    raw[p++] = c.r;
                    raw[p++] = c.g;
                    raw[p++] = c.b;
                    if (alpha)
                    {
                        raw[p++] = c.a;
                    }
                }
            }
            byte[] compressed;
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZLibStream z = new ZLibStream(ms, CompressionLevel.Optimal, true))
                {
                    z.Write(raw, 0, raw.Length);
                }
                compressed = ms.ToArray();
            }
            using (MemoryStream png = new MemoryStream())
            {
                png.Write(Signature, 0, Signature.Length);
                byte[] ihdr = new byte[13];
                WriteBE(ihdr, 0, (uint)width);
                WriteBE(ihdr, 4, (uint)height);
                ihdr[8] = 8;
                ihdr[9] = (byte)(alpha ? 6 : 2);
                WriteChunk(png, "IHDR", ihdr);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        /// <summary>Decodes a PNG into pixels (row-major, bottom row first).</summary>
        public static bool TryDecode(byte[] data, out Color32[] pixels, out int width, out int height)
        {
            pixels = null;
            width = 0;
            height = 0;
            if (!IsPng(data))
            {
                return false;
            }
            int pos = 8;
            int bitDepth = 0;
            int colorType = 0;
            int interlace = 0;
            byte[] palette = null;
            byte[] paletteAlpha = null;
            MemoryStream idat = new MemoryStream();
            while (pos + 8 <= data.Length)
            {
                int length = (int)ReadBE(data, pos);
                string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                int body = pos + 8;
                if (body + length > data.Length)
                {
                    return false;
                }
                switch (type)
                {
                    case "IHDR":
                        width = (int)ReadBE(data, body);
                        height = (int)ReadBE(data, body + 4);
                        bitDepth = data[body + 8];
                        colorType = data[body + 9];
                        interlace = data[body + 12];
                        break;
                    case "PLTE":
                        palette = new byte[length];
                        Array.Copy(data, body, palette, 0, length);
                        break;
                    case "tRNS":
                        paletteAlpha = new byte[length];
                        Array.Copy(data, body, paletteAlpha, 0, length);
                        break;
                    case "IDAT":
                        idat.Write(data, body, length);
                        break;
                }
                pos = body + length + 4;
                if (type == "IEND")
                {
                    break;
                }
            }
            if (width <= 0 || height <= 0 || interlace != 0 || (bitDepth != 8 && bitDepth != 16 && !(colorType == 3 && bitDepth < 8)))
            {
                return false;
            }
            int channels;
            switch (colorType)
            {
                case 0: channels = 1; break;
                case 2: channels = 3; break;
                case 3: channels = 1; break;
                case 4: channels = 2; break;
                case 6: channels = 4; break;
                default: return false;
            }
            int bitsPerPixel = channels * bitDepth;
            int bpp = Math.Max(1, bitsPerPixel / 8);
            int stride = (width * bitsPerPixel + 7) / 8;
            byte[] raw;
            idat.Position = 0;
            using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
            using (MemoryStream outMs = new MemoryStream())
            {
                z.CopyTo(outMs);
                raw = outMs.ToArray();
            }
            if (raw.Length < (stride + 1) * height)
            {
                return false;
            }
            byte[] prev = new byte[stride];
            byte[] cur = new byte[stride];
            pixels = new Color32[width * height];
            for (int row = 0; row < height; row++)
            {
                int off = row * (stride + 1);
                int filter = raw[off];
                Array.Copy(raw, off + 1, cur, 0, stride);
                Unfilter(filter, cur, prev, bpp);
                int dstRow = height - 1 - row;
                for (int x = 0; x < width; x++)
                {
                    pixels[dstRow * width + x] = ReadPixel(cur, x, colorType, bitDepth, palette, paletteAlpha);
                }
                byte[] t = prev;
                prev = cur;
                cur = t;
            }
            return true;
        }

        private static Color32 ReadPixel(byte[] line, int x, int colorType, int bitDepth, byte[] palette, byte[] paletteAlpha)
        {
            int step = bitDepth / 8;
            switch (colorType)
            {
                case 0:
                {
                    byte g = line[x * step];
                    return new Color32(g, g, g, 255);
                }
                case 2:
                    return new Color32(line[x * 3 * step], line[(x * 3 + 1) * step], line[(x * 3 + 2) * step], 255);
                case 4:
                {
                    byte g = line[x * 2 * step];
                    return new Color32(g, g, g, line[(x * 2 + 1) * step]);
                }
                case 6:
                    return new Color32(line[x * 4 * step], line[(x * 4 + 1) * step], line[(x * 4 + 2) * step], line[(x * 4 + 3) * step]);
                default:
                {
                    int index;
                    if (bitDepth == 8)
                    {
                        index = line[x];
                    }
                    else
                    {
                        int perByte = 8 / bitDepth;
                        int shift = 8 - bitDepth * (x % perByte + 1);
                        index = (line[x / perByte] >> shift) & ((1 << bitDepth) - 1);
                    }
                    if (palette == null || index * 3 + 2 >= palette.Length)
                    {
                        return new Color32(0, 0, 0, 255);
                    }
                    byte a = paletteAlpha != null && index < paletteAlpha.Length ? paletteAlpha[index] : (byte)255;
                    return new Color32(palette[index * 3], palette[index * 3 + 1], palette[index * 3 + 2], a);
                }
            }
        }

        private static void Unfilter(int filter, byte[] cur, byte[] prev, int bpp)
        {
            for (int i = 0; i < cur.Length; i++)
            {
                int left = i >= bpp ? cur[i - bpp] : 0;
                int up = prev[i];
                int upLeft = i >= bpp ? prev[i - bpp] : 0;
                int add;
                switch (filter)
                {
                    case 1: add = left; break;
                    case 2: add = up; break;
                    case 3: add = (left + up) / 2; break;
                    case 4: add = Paeth(left, up, upLeft); break;
                    default: add = 0; break;
                }
                cur[i] = (byte)(cur[i] + add);
            }
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a);
            int pb = Math.Abs(p - b);
            int pc = Math.Abs(p - c);
            if (pa <= pb && pa <= pc)
            {
                return a;
            }
            return pb <= pc ? b : c;
        }

        private static void WriteChunk(Stream s, string type, byte[] body)
        {
            byte[] len = new byte[4];
            WriteBE(len, 0, (uint)body.Length);
            s.Write(len, 0, 4);
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(body, 0, body.Length);
            uint crc = Crc(typeBytes, 0xFFFFFFFFu);
            crc = Crc(body, crc) ^ 0xFFFFFFFFu;
            byte[] crcBytes = new byte[4];
            WriteBE(crcBytes, 0, crc);
            s.Write(crcBytes, 0, 4);
        }

        private static uint Crc(byte[] bytes, uint crc)
        {
            if (crcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                crcTable = table;
            }
            foreach (byte b in bytes)
            {
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        private static void WriteBE(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint ReadBE(byte[] buffer, int offset)
        {
            return ((uint)buffer[offset] << 24) | ((uint)buffer[offset + 1] << 16) | ((uint)buffer[offset + 2] << 8) | buffer[offset + 3];
        }
    }
}
