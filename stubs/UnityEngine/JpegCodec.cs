// Part of the stand-in for Unity's image conversion (the engine is not here): writes baseline JPEG
// files (4:4:4, standard tables scaled by quality) and reads baseline JPEG files (Huffman, any
// sampling factors, 1 or 3 components; progressive files are not read).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>JPEG reading and writing for Texture2D.</summary>
    internal static class JpegCodec
    {
        private static readonly int[] ZigZag =
        {
            0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5, 12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
            35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51, 58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63
        };

        private static readonly int[] LumQuant =
        {
            16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
            18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92, 49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99
        };

        private static readonly int[] ChromQuant =
        {
            17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99, 24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99
        };

        private static readonly byte[] DcLumBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
        private static readonly byte[] DcLumVals = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        private static readonly byte[] DcChromBits = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };
        private static readonly byte[] DcChromVals = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        private static readonly byte[] AcLumBits = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };

        private static readonly byte[] AcLumVals =
        {
            0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07, 0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08,
            0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0, 0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28,
            0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59,
            0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89,
            0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6,
            0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2,
            0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa
        };

        private static readonly byte[] AcChromBits = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };

        private static readonly byte[] AcChromVals =
        {
            0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71, 0x13, 0x22, 0x32, 0x81, 0x08, 0x14, 0x42, 0x91,
            0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0, 0x15, 0x62, 0x72, 0xd1, 0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26,
            0x27, 0x28, 0x29, 0x2a, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58,
            0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87,
            0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4,
            0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda,
            0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa
        };

        private static float[,] cosTable;

        private static float[,] Cos
        {
            get
            {
                if (cosTable == null)
                {
                    float[,] t = new float[8, 8];
                    for (int x = 0; x < 8; x++)
                    {
                        for (int u = 0; u < 8; u++)
                        {
                            t[x, u] = (float)Math.Cos((2 * x + 1) * u * Math.PI / 16.0);
                        }
                    }
                    cosTable = t;
                }
                return cosTable;
            }
        }

        // ----- encoding -----

        /// <summary>Encodes pixels (row-major, bottom row first) as a baseline JPEG.</summary>
        public static byte[] Encode(Color32[] pixels, int width, int height, int quality)
        {
            quality = Mathf.Clamp(quality, 1, 100);
            int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
            int[] qLum = ScaleTable(LumQuant, scale);
            int[] qChrom = ScaleTable(ChromQuant, scale);
            ushort[] dcLumCodes;
            byte[] dcLumSizes;
            ushort[] acLumCodes;
            byte[] acLumSizes;
            ushort[] dcChromCodes;
            byte[] dcChromSizes;
            ushort[] acChromCodes;
            byte[] acChromSizes;
            BuildCodes(DcLumBits, DcLumVals, out dcLumCodes, out dcLumSizes);
            BuildCodes(AcLumBits, AcLumVals, out acLumCodes, out acLumSizes);
            BuildCodes(DcChromBits, DcChromVals, out dcChromCodes, out dcChromSizes);
            BuildCodes(AcChromBits, AcChromVals, out acChromCodes, out acChromSizes);

            MemoryStream ms = new MemoryStream();
            ms.WriteByte(0xFF);
            ms.WriteByte(0xD8);
            WriteSegment(ms, 0xE0, new byte[] { 0x4A, 0x46, 0x49, 0x46, 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 });
            byte[] dqt = new byte[130];
            dqt[0] = 0;
            dqt[65] = 1;
            for (int i = 0; i < 64; i++)
            {
                dqt[1 + i] = (byte)qLum[ZigZag[i]];
                dqt[66 + i] = (byte)qChrom[ZigZag[i]];
            }
            WriteSegment(ms, 0xDB, dqt);
            WriteSegment(ms, 0xC0, new byte[]
            {
                8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3,
                1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1
            });
            List<byte> dht = new List<byte>();
            AddTable(dht, 0x00, DcLumBits, DcLumVals);
            AddTable(dht, 0x10, AcLumBits, AcLumVals);
            AddTable(dht, 0x01, DcChromBits, DcChromVals);
            AddTable(dht, 0x11, AcChromBits, AcChromVals);
            WriteSegment(ms, 0xC4, dht.ToArray());
            WriteSegment(ms, 0xDA, new byte[] { 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0 });

            BitWriter bits = new BitWriter(ms);
            int prevY = 0;
            int prevCb = 0;
            int prevCr = 0;
            float[] y = new float[64];
            float[] cb = new float[64];
            float[] cr = new float[64];
            for (int by = 0; by < height; by += 8)
            {
                for (int bx = 0; bx < width; bx += 8)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        int py = Math.Min(by + j, height - 1);
                        int row = height - 1 - py;
                        for (int i = 0; i < 8; i++)
                        {
                            int px = Math.Min(bx + i, width - 1);
                            Color32 c = pixels[row * width + px];
                            int k = j * 8 + i;
                            y[k] = 0.299f * c.r + 0.587f * c.g + 0.114f * c.b - 128f;
                            cb[k] = -0.168736f * c.r - 0.331264f * c.g + 0.5f * c.b;
                            cr[k] = 0.5f * c.r - 0.418688f * c.g - 0.081312f * c.b;
                        }
                    }
                    prevY = EncodeBlock(bits, y, qLum, prevY, dcLumCodes, dcLumSizes, acLumCodes, acLumSizes);
                    prevCb = EncodeBlock(bits, cb, qChrom, prevCb, dcChromCodes, dcChromSizes, acChromCodes, acChromSizes);
                    prevCr = EncodeBlock(bits, cr, qChrom, prevCr, dcChromCodes, dcChromSizes, acChromCodes, acChromSizes);
                }
            }
            bits.Flush();
            ms.WriteByte(0xFF);
            ms.WriteByte(0xD9);
            return ms.ToArray();
        }

        private static int[] ScaleTable(int[] table, int scale)
        {
            int[] result = new int[64];
            for (int i = 0; i < 64; i++)
            {
                result[i] = Mathf.Clamp((table[i] * scale + 50) / 100, 1, 255);
            }
            return result;
        }

        private static void AddTable(List<byte> dht, byte id, byte[] counts, byte[] values)
        {
            dht.Add(id);
            dht.AddRange(counts);
            dht.AddRange(values);
        }

        private static void WriteSegment(Stream s, byte marker, byte[] body)
        {
            s.WriteByte(0xFF);
            s.WriteByte(marker);
            int len = body.Length + 2;
            s.WriteByte((byte)(len >> 8));
            s.WriteByte((byte)len);
            s.Write(body, 0, body.Length);
        }

        private static void BuildCodes(byte[] counts, byte[] values, out ushort[] codes, out byte[] sizes)
        {
            codes = new ushort[256];
            sizes = new byte[256];
            int code = 0;
            int k = 0;
            for (int len = 1; len <= 16; len++)
            {
                for (int i = 0; i < counts[len - 1]; i++)
                {
                    codes[values[k]] = (ushort)code;
                    sizes[values[k]] = (byte)len;
                    k++;
                    code++;
                }
                code <<= 1;
            }
        }

        private static int EncodeBlock(BitWriter bits, float[] block, int[] quant, int prevDc,
            ushort[] dcCodes, byte[] dcSizes, ushort[] acCodes, byte[] acSizes)
        {
            float[,] cos = Cos;
            int[] coeffs = new int[64];
            for (int v = 0; v < 8; v++)
            {
                for (int u = 0; u < 8; u++)
                {
                    float sum = 0f;
                    for (int yy = 0; yy < 8; yy++)
                    {
                        for (int xx = 0; xx < 8; xx++)
                        {
                            sum += block[yy * 8 + xx] * cos[xx, u] * cos[yy, v];
                        }
                    }
                    float cu = u == 0 ? 0.70710678f : 1f;
                    float cv = v == 0 ? 0.70710678f : 1f;
                    float value = 0.25f * cu * cv * sum;
                    coeffs[v * 8 + u] = (int)Math.Round(value / quant[v * 8 + u]);
                }
            }
            int dc = coeffs[0];
            int diff = dc - prevDc;
            int dcCat = Category(diff);
            bits.Write(dcCodes[dcCat], dcSizes[dcCat]);
            if (dcCat > 0)
            {
                bits.Write(Amplitude(diff, dcCat), dcCat);
            }
            int run = 0;
            for (int i = 1; i < 64; i++)
            {
                int ac = coeffs[ZigZag[i]];
                if (ac == 0)
                {
                    run++;
                    continue;
                }
                while (run > 15)
                {
                    bits.Write(acCodes[0xF0], acSizes[0xF0]);
                    run -= 16;
                }
                int cat = Category(ac);
                int symbol = (run << 4) | cat;
                bits.Write(acCodes[symbol], acSizes[symbol]);
                bits.Write(Amplitude(ac, cat), cat);
                run = 0;
            }
            if (run > 0)
            {
                bits.Write(acCodes[0x00], acSizes[0x00]);
            }
            return dc;
        }

        private static int Category(int value)
        {
            value = Math.Abs(value);
            int cat = 0;
            while (value > 0)
            {
                cat++;
                value >>= 1;
            }
            return cat;
        }

        private static int Amplitude(int value, int cat)
        {
            return value >= 0 ? value : value + (1 << cat) - 1;
        }

        private sealed class BitWriter
        {
            private readonly Stream stream;
            private int buffer;
            private int count;

            public BitWriter(Stream stream)
            {
                this.stream = stream;
            }

            public void Write(int value, int length)
            {
                for (int i = length - 1; i >= 0; i--)
                {
                    buffer = (buffer << 1) | ((value >> i) & 1);
                    count++;
                    if (count == 8)
                    {
                        Emit();
                    }
                }
            }

            private void Emit()
            {
                stream.WriteByte((byte)buffer);
                if (buffer == 0xFF)
                {
                    stream.WriteByte(0);
                }
                buffer = 0;
                count = 0;
            }

            public void Flush()
            {
                while (count != 0)
                {
                    buffer = (buffer << 1) | 1;
                    count++;
                    if (count == 8)
                    {
                        Emit();
                    }
                }
            }
        }

        // ----- decoding -----

        private sealed class Huffman
        {
            public readonly Dictionary<int, byte> Table = new Dictionary<int, byte>();

            public Huffman(byte[] counts, byte[] values)
            {
                int code = 0;
                int k = 0;
                for (int len = 1; len <= 16; len++)
                {
                    for (int i = 0; i < counts[len - 1]; i++)
                    {
                        Table[(len << 16) | code] = values[k++];
                        code++;
                    }
                    code <<= 1;
                }
            }
        }

        private sealed class Component
        {
            public int Id;
            public int H;
            public int V;
            public int Tq;
            public int Td;
            public int Ta;
            public int Pred;
            public int BlocksW;
            public int BlocksH;
            public byte[] Plane;
        }

        private sealed class BitReader
        {
            private readonly byte[] data;
            private int pos;
            private int buffer;
            private int count;

            public BitReader(byte[] data, int pos)
            {
                this.data = data;
                this.pos = pos;
            }

            public int Bit()
            {
                if (count == 0)
                {
                    if (pos >= data.Length)
                    {
                        return 0;
                    }
                    int b = data[pos++];
                    if (b == 0xFF)
                    {
                        int next = pos < data.Length ? data[pos] : 0;
                        if (next == 0)
                        {
                            pos++;
                        }
                        else
                        {
                            pos--;
                            return 0;
                        }
                    }
                    buffer = b;
                    count = 8;
                }
                count--;
                return (buffer >> count) & 1;
            }

            public int Bits(int n)
            {
                int v = 0;
                for (int i = 0; i < n; i++)
                {
                    v = (v << 1) | Bit();
                }
                return v;
            }

            public int Decode(Huffman h)
            {
                int code = 0;
                for (int len = 1; len <= 16; len++)
                {
                    code = (code << 1) | Bit();
                    byte value;
                    if (h.Table.TryGetValue((len << 16) | code, out value))
                    {
                        return value;
                    }
                }
                throw new InvalidDataException("bad Huffman code");
            }

            /// <summary>Skips to the byte after the next RSTn marker.</summary>
            public void Restart()
            {
                count = 0;
                while (pos + 1 < data.Length && !(data[pos] == 0xFF && data[pos + 1] >= 0xD0 && data[pos + 1] <= 0xD7))
                {
                    pos++;
                }
                pos += 2;
            }
        }

        private static int Extend(int v, int t)
        {
            return t == 0 ? 0 : v < (1 << (t - 1)) ? v - (1 << t) + 1 : v;
        }

        /// <summary>Decodes a baseline JPEG into pixels (row-major, bottom row first).</summary>
        public static bool TryDecode(byte[] data, out Color32[] pixels, out int width, out int height)
        {
            pixels = null;
            width = 0;
            height = 0;
            if (data == null || data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
            {
                return false;
            }
            try
            {
                return Decode(data, out pixels, out width, out height);
            }
            catch (Exception e)
            {
                Debug.LogWarning("JPEG decode failed: " + e.Message);
                pixels = null;
                return false;
            }
        }

        private static bool Decode(byte[] data, out Color32[] pixels, out int width, out int height)
        {
            pixels = null;
            width = 0;
            height = 0;
            int[][] qt = new int[4][];
            Huffman[] dcTables = new Huffman[4];
            Huffman[] acTables = new Huffman[4];
            List<Component> comps = new List<Component>();
            int restartInterval = 0;
            int pos = 2;
            bool sofSeen = false;
            while (pos + 4 <= data.Length)
            {
                if (data[pos] != 0xFF)
                {
                    pos++;
                    continue;
                }
                int marker = data[pos + 1];
                if (marker == 0xFF)
                {
                    pos++;
                    continue;
                }
                if (marker == 0xD8 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0x01)
                {
                    pos += 2;
                    continue;
                }
                if (marker == 0xD9)
                {
                    break;
                }
                int len = (data[pos + 2] << 8) | data[pos + 3];
                int body = pos + 4;
                int end = pos + 2 + len;
                switch (marker)
                {
                    case 0xDB:
                    {
                        int p = body;
                        while (p < end)
                        {
                            int pq = data[p] >> 4;
                            int tq = data[p] & 15;
                            p++;
                            int[] table = new int[64];
                            for (int i = 0; i < 64; i++)
                            {
                                table[ZigZag[i]] = pq == 0 ? data[p++] : (data[p++] << 8) | data[p++];
                            }
                            qt[tq] = table;
                        }
                        break;
                    }
                    case 0xC4:
                    {
                        int p = body;
                        while (p < end)
                        {
                            int tc = data[p] >> 4;
                            int th = data[p] & 15;
                            p++;
                            byte[] counts = new byte[16];
                            Array.Copy(data, p, counts, 0, 16);
                            p += 16;
                            int total = 0;
                            foreach (byte c in counts)
                            {
                                total += c;
                            }
                            byte[] values = new byte[total];
                            Array.Copy(data, p, values, 0, total);
                            p += total;
                            if (tc == 0)
                            {
                                dcTables[th] = new Huffman(counts, values);
                            }
                            else
                            {
                                acTables[th] = new Huffman(counts, values);
                            }
                        }
                        break;
                    }
                    case 0xDD:
                        restartInterval = (data[body] << 8) | data[body + 1];
                        break;
                    case 0xC0:
                    case 0xC1:
                    {
                        height = (data[body + 1] << 8) | data[body + 2];
                        width = (data[body + 3] << 8) | data[body + 4];
                        int n = data[body + 5];
                        for (int i = 0; i < n; i++)
                        {
                            int o = body + 6 + i * 3;
                            comps.Add(new Component { Id = data[o], H = data[o + 1] >> 4, V = data[o + 1] & 15, Tq = data[o + 2] });
                        }
                        sofSeen = true;
                        break;
                    }
                    case 0xC2:
                    case 0xC3:
                    case 0xC5:
                    case 0xC6:
                    case 0xC7:
                    case 0xC9:
                    case 0xCA:
                    case 0xCB:
                    case 0xCD:
                    case 0xCE:
                    case 0xCF:
                        return false;
                    case 0xDA:
                    {
                        if (!sofSeen)
                        {
                            return false;
                        }
                        int ns = data[body];
                        List<Component> scan = new List<Component>();
                        for (int i = 0; i < ns; i++)
                        {
                            int cid = data[body + 1 + i * 2];
                            int tables = data[body + 2 + i * 2];
                            Component c = comps.Find(x => x.Id == cid);
                            c.Td = tables >> 4;
                            c.Ta = tables & 15;
                            scan.Add(c);
                        }
                        DecodeScan(data, end, width, height, comps, scan, qt, dcTables, acTables, restartInterval);
                        pixels = ToPixels(comps, width, height);
                        return true;
                    }
                }
                pos = end;
            }
            return false;
        }

        private static void DecodeScan(byte[] data, int start, int width, int height, List<Component> comps, List<Component> scan,
            int[][] qt, Huffman[] dcTables, Huffman[] acTables, int restartInterval)
        {
            int hMax = 1;
            int vMax = 1;
            foreach (Component c in comps)
            {
                hMax = Math.Max(hMax, c.H);
                vMax = Math.Max(vMax, c.V);
            }
            int mcuW = 8 * hMax;
            int mcuH = 8 * vMax;
            int mcusX = (width + mcuW - 1) / mcuW;
            int mcusY = (height + mcuH - 1) / mcuH;
            foreach (Component c in comps)
            {
                c.BlocksW = mcusX * c.H;
                c.BlocksH = mcusY * c.V;
                c.Plane = new byte[c.BlocksW * 8 * c.BlocksH * 8];
                c.Pred = 0;
            }
            BitReader reader = new BitReader(data, start);
            int[] coeffs = new int[64];
            int mcuCount = 0;
            bool single = scan.Count == 1;
            if (single)
            {
                Component c = scan[0];
                int bw = (int)Math.Ceiling(Math.Ceiling(width * c.H / (double)hMax) / 8.0);
                int bh = (int)Math.Ceiling(Math.Ceiling(height * c.V / (double)vMax) / 8.0);
                for (int by = 0; by < bh; by++)
                {
                    for (int bx = 0; bx < bw; bx++)
                    {
                        if (restartInterval > 0 && mcuCount > 0 && mcuCount % restartInterval == 0)
                        {
                            reader.Restart();
                            c.Pred = 0;
                        }
                        DecodeBlock(reader, c, coeffs, qt, dcTables, acTables);
                        StoreBlock(c, coeffs, bx, by);
                        mcuCount++;
                    }
                }
                return;
            }
            for (int my = 0; my < mcusY; my++)
            {
                for (int mx = 0; mx < mcusX; mx++)
                {
                    if (restartInterval > 0 && mcuCount > 0 && mcuCount % restartInterval == 0)
                    {
                        reader.Restart();
                        foreach (Component c in scan)
                        {
                            c.Pred = 0;
                        }
                    }
                    foreach (Component c in scan)
                    {
                        for (int v = 0; v < c.V; v++)
                        {
                            for (int h = 0; h < c.H; h++)
                            {
                                DecodeBlock(reader, c, coeffs, qt, dcTables, acTables);
                                StoreBlock(c, coeffs, mx * c.H + h, my * c.V + v);
                            }
                        }
                    }
                    mcuCount++;
                }
            }
        }

        private static void DecodeBlock(BitReader reader, Component c, int[] coeffs, int[][] qt, Huffman[] dcTables, Huffman[] acTables)
        {
            Array.Clear(coeffs, 0, 64);
            int[] q = qt[c.Tq];
            int t = reader.Decode(dcTables[c.Td]);
            int diff = Extend(reader.Bits(t), t);
            c.Pred += diff;
            coeffs[0] = c.Pred * q[0];
            int k = 1;
            while (k < 64)
            {
                int rs = reader.Decode(acTables[c.Ta]);
                int r = rs >> 4;
                int s = rs & 15;
                if (s == 0)
                {
                    if (r == 15)
                    {
                        k += 16;
                        continue;
                    }
                    break;
                }
                k += r;
                if (k > 63)
                {
                    break;
                }
                int z = ZigZag[k];
                coeffs[z] = Extend(reader.Bits(s), s) * q[z];
                k++;
            }
        }

        private static void StoreBlock(Component c, int[] coeffs, int blockX, int blockY)
        {
            float[,] cos = Cos;
            int stride = c.BlocksW * 8;
            for (int y = 0; y < 8; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    float sum = 0f;
                    for (int v = 0; v < 8; v++)
                    {
                        for (int u = 0; u < 8; u++)
                        {
                            int coef = coeffs[v * 8 + u];
                            if (coef == 0)
                            {
                                continue;
                            }
                            float cu = u == 0 ? 0.70710678f : 1f;
                            float cv = v == 0 ? 0.70710678f : 1f;
                            sum += cu * cv * coef * cos[x, u] * cos[y, v];
                        }
                    }
                    int value = (int)Math.Round(sum / 4f + 128f);
                    int px = blockX * 8 + x;
                    int py = blockY * 8 + y;
                    if (px < stride && py < c.BlocksH * 8)
                    {
                        c.Plane[py * stride + px] = (byte)Mathf.Clamp(value, 0, 255);
                    }
                }
            }
        }

        private static Color32[] ToPixels(List<Component> comps, int width, int height)
        {
            int hMax = 1;
            int vMax = 1;
            foreach (Component c in comps)
            {
                hMax = Math.Max(hMax, c.H);
                vMax = Math.Max(vMax, c.V);
            }
            Color32[] result = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    float[] s = new float[comps.Count];
                    for (int i = 0; i < comps.Count; i++)
                    {
                        Component c = comps[i];
                        int cx = x * c.H / hMax;
                        int cy = y * c.V / vMax;
                        s[i] = c.Plane[cy * c.BlocksW * 8 + cx];
                    }
                    Color32 px;
                    if (comps.Count >= 3)
                    {
                        float yy = s[0];
                        float cb = s[1] - 128f;
                        float cr = s[2] - 128f;
                        px = new Color32(
                            (byte)Mathf.Clamp(Mathf.RoundToInt(yy + 1.402f * cr), 0, 255),
                            (byte)Mathf.Clamp(Mathf.RoundToInt(yy - 0.344136f * cb - 0.714136f * cr), 0, 255),
                            (byte)Mathf.Clamp(Mathf.RoundToInt(yy + 1.772f * cb), 0, 255),
                            255);
                    }
                    else
                    {
                        byte g = (byte)s[0];
                        px = new Color32(g, g, g, 255);
                    }
                    result[(height - 1 - y) * width + x] = px;
                }
            }
            return result;
        }
    }
}
