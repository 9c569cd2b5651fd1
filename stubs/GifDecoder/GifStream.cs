// Stand-in for the GifDecoder library's GifDecoder.GifStream (the library is not here): reads a GIF
// (87a/89a) block by block: header, graphics control (delay, transparency, disposal), comments and
// LZW-compressed images, which it draws onto the full canvas.
using System;
using System.Text;
using UnityEngine;

namespace GifDecoder
{
    /// <summary>A GIF file read block by block.</summary>
    public class GifStream : IDisposable
    {
        /// <summary>The kind of block that comes next.</summary>
        public enum Token
        {
            Header,
            Palette,
            GraphicsControl,
            ImageDescriptor,
            Image,
            Comment,
            PlainText,
            NetscapeExtension,
            ApplicationExtension,
            EndOfFile
        }

        /// <summary>The logical screen of the GIF.</summary>
        public class GifHeader
        {
            public int width;
            public int height;
            public int backgroundIndex;
            public bool hasGlobalColorTable;
        }

        private readonly byte[] data;
        private Color32[] globalPalette;
        private int firstBlock;
        private int pos;
        private Color32[] canvas;
        private Color32[] previous;
        private int delayCs;
        private int transparentIndex = -1;
        private int disposal;
        private int lastDisposal;
        private int lastX;
        private int lastY;
        private int lastW;
        private int lastH;

        public GifStream(byte[] data)
        {
            this.data = data ?? new byte[0];
            Header = new GifHeader();
            ParseHeader();
        }

        /// <summary>The logical screen size and colours.</summary>
        public GifHeader Header { get; private set; }

        /// <summary>The block that comes next.</summary>
        public Token CurrentToken
        {
            get
            {
                if (pos >= data.Length)
                {
                    return Token.EndOfFile;
                }
                switch (data[pos])
                {
                    case 0x2C:
                        return Token.Image;
                    case 0x21:
                        if (pos + 1 >= data.Length)
                        {
                            return Token.EndOfFile;
                        }
                        switch (data[pos + 1])
                        {
                            case 0xF9:
                                return Token.GraphicsControl;
                            case 0xFE:
                                return Token.Comment;
                            case 0x01:
                                return Token.PlainText;
                            default:
                                return Token.ApplicationExtension;
                        }
                    default:
                        return Token.EndOfFile;
                }
            }
        }

        /// <summary>True until the end of the file.</summary>
        public bool HasMoreData
        {
            get { return CurrentToken != Token.EndOfFile; }
        }

        /// <summary>Reads the header (already read when the stream was made) and returns it.</summary>
        public GifHeader ReadHeader()
        {
            return Header;
        }

        /// <summary>Drops the decoded canvas.</summary>
        public void Dispose()
        {
            canvas = null;
            previous = null;
        }

        /// <summary>Goes back to the first frame and clears the canvas.</summary>
        public void Reset(bool skipHeader = false, bool resetCanvas = true)
        {
            pos = firstBlock;
            if (resetCanvas)
            {
                canvas = null;
                previous = null;
            }
            transparentIndex = -1;
            delayCs = 0;
            disposal = 0;
            lastDisposal = 0;
        }

        /// <summary>Passes over the next block (a graphics control block still takes effect).</summary>
        public void SkipToken()
        {
            switch (CurrentToken)
            {
                case Token.GraphicsControl:
                    ReadGraphicsControl();
                    break;
                case Token.Image:
                    ReadImage();
                    break;
                case Token.EndOfFile:
                    break;
                default:
                    pos += 2;
                    SkipSubBlocks();
                    break;
            }
        }

        /// <summary>Reads a comment block.</summary>
        public string ReadComment()
        {
            if (CurrentToken != Token.Comment)
            {
                SkipToken();
                return "";
            }
            pos += 2;
            return Encoding.ASCII.GetString(ReadSubBlocks());
        }

        /// <summary>Decodes the next image and returns the whole canvas with it drawn.</summary>
        public GifImage ReadImage()
        {
            if (CurrentToken != Token.Image)
            {
                throw new InvalidOperationException("the next GIF block is not an image");
            }
            int w = Header.width;
            int h = Header.height;
            if (canvas == null)
            {
                canvas = new Color32[w * h];
            }
            ApplyDisposal();

            pos++;
            int x = U16(pos);
            int y = U16(pos + 2);
            int iw = U16(pos + 4);
            int ih = U16(pos + 6);
            byte flags = data[pos + 8];
            pos += 9;
            Color32[] palette = globalPalette;
            if ((flags & 0x80) != 0)
            {
                palette = ReadPalette(2 << (flags & 7));
            }
            bool interlaced = (flags & 0x40) != 0;
            int minCodeSize = data[pos++];
            byte[] lzw = ReadSubBlocks();
            byte[] indices = Lzw(lzw, minCodeSize, iw * ih);

            if (disposal == 3)
            {
                previous = (Color32[])canvas.Clone();
            }
            int[] rows = RowOrder(ih, interlaced);
            for (int r = 0; r < ih; r++)
            {
                int cy = y + rows[r];
                if (cy < 0 || cy >= h)
                {
                    continue;
                }
                for (int c = 0; c < iw; c++)
                {
                    int cx = x + c;
                    if (cx < 0 || cx >= w)
                    {
                        continue;
                    }
                    int idx = indices[r * iw + c];
                    if (idx == transparentIndex || palette == null || idx >= palette.Length)
                    {
                        continue;
                    }
                    canvas[(h - 1 - cy) * w + cx] = palette[idx];
                }
            }
            lastDisposal = disposal;
            lastX = x;
            lastY = y;
            lastW = iw;
            lastH = ih;

            GifImage image = new GifImage
            {
                colors = (Color32[])canvas.Clone(),
                DelaySeconds = delayCs / 100f
            };
            transparentIndex = -1;
            disposal = 0;
            delayCs = 0;
            return image;
        }

        private void ParseHeader()
        {
            if (data.Length < 13 || data[0] != 'G' || data[1] != 'I' || data[2] != 'F')
            {
                throw new FormatException("not a GIF file");
            }
            Header.width = U16(6);
            Header.height = U16(8);
            byte flags = data[10];
            Header.backgroundIndex = data[11];
            pos = 13;
            Header.hasGlobalColorTable = (flags & 0x80) != 0;
            if (Header.hasGlobalColorTable)
            {
                globalPalette = ReadPalette(2 << (flags & 7));
            }
            firstBlock = pos;
        }

        private void ReadGraphicsControl()
        {
            pos += 2;
            int size = data[pos];
            if (size >= 4 && pos + 4 < data.Length)
            {
                byte flags = data[pos + 1];
                delayCs = U16(pos + 2);
                transparentIndex = (flags & 1) != 0 ? data[pos + 4] : -1;
                disposal = (flags >> 2) & 7;
            }
            SkipSubBlocks();
        }

        private void ApplyDisposal()
        {
            if (lastDisposal == 2)
            {
                int w = Header.width;
                int h = Header.height;
                for (int r = lastY; r < lastY + lastH && r < h; r++)
                {
                    for (int c = lastX; c < lastX + lastW && c < w; c++)
                    {
                        canvas[(h - 1 - r) * w + c] = new Color32(0, 0, 0, 0);
                    }
                }
            }
            else if (lastDisposal == 3 && previous != null)
            {
                canvas = previous;
                previous = null;
            }
            lastDisposal = 0;
        }

        private Color32[] ReadPalette(int count)
        {
            Color32[] p = new Color32[count];
            for (int i = 0; i < count && pos + 2 < data.Length; i++)
            {
                p[i] = new Color32(data[pos], data[pos + 1], data[pos + 2], 255);
                pos += 3;
            }
            return p;
        }

        private byte[] ReadSubBlocks()
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            while (pos < data.Length)
            {
                int n = data[pos++];
                if (n == 0)
                {
                    break;
                }
                int take = Math.Min(n, data.Length - pos);
                ms.Write(data, pos, take);
                pos += n;
            }
            return ms.ToArray();
        }

        private void SkipSubBlocks()
        {
            while (pos < data.Length)
            {
                int n = data[pos++];
                if (n == 0)
                {
                    break;
                }
                pos += n;
            }
        }

        private int U16(int at)
        {
            return at + 1 < data.Length ? data[at] | (data[at + 1] << 8) : 0;
        }

        private static int[] RowOrder(int height, bool interlaced)
        {
            int[] rows = new int[height];
            if (!interlaced)
            {
                for (int i = 0; i < height; i++)
                {
                    rows[i] = i;
                }
                return rows;
            }
            int n = 0;
            int[] starts = { 0, 4, 2, 1 };
            int[] steps = { 8, 8, 4, 2 };
            for (int pass = 0; pass < 4; pass++)
            {
                for (int r = starts[pass]; r < height; r += steps[pass])
                {
                    rows[n++] = r;
                }
            }
            return rows;
        }

        private static byte[] Lzw(byte[] input, int minCodeSize, int pixelCount)
        {
            byte[] output = new byte[pixelCount];
            int clear = 1 << minCodeSize;
            int end = clear + 1;
            int codeSize = minCodeSize + 1;
            int next = clear + 2;
            short[] prefix = new short[4096];
            byte[] suffix = new byte[4096];
            byte[] stack = new byte[4097];
            for (int i = 0; i < clear; i++)
            {
                prefix[i] = -1;
                suffix[i] = (byte)i;
            }
            int old = -1;
            byte first = 0;
            int outPos = 0;
            int bits = 0;
            int acc = 0;
            int inPos = 0;
            while (outPos < pixelCount)
            {
                while (bits < codeSize)
                {
                    if (inPos >= input.Length)
                    {
                        return output;
                    }
                    acc |= input[inPos++] << bits;
                    bits += 8;
                }
                int code = acc & ((1 << codeSize) - 1);
                acc >>= codeSize;
                bits -= codeSize;
                if (code == clear)
                {
                    codeSize = minCodeSize + 1;
                    next = clear + 2;
                    old = -1;
                    continue;
                }
                if (code == end)
                {
                    break;
                }
                if (old == -1)
                {
                    if (code >= clear)
                    {
                        break;
                    }
                    output[outPos++] = suffix[code];
                    old = code;
                    first = suffix[code];
                    continue;
                }
                int inCode = code;
                int sp = 0;
                if (code >= next)
                {
                    stack[sp++] = first;
                    code = old;
                }
                while (code >= clear && sp < 4096)
                {
                    stack[sp++] = suffix[code];
                    code = prefix[code];
                }
                first = suffix[code];
                stack[sp++] = first;
                if (next < 4096)
                {
                    prefix[next] = (short)old;
                    suffix[next] = first;
                    next++;
                    if (next == (1 << codeSize) && codeSize < 12)
                    {
                        codeSize++;
                    }
                }
                old = inCode;
                while (sp > 0 && outPos < pixelCount)
                {
                    output[outPos++] = stack[--sp];
                }
            }
            return output;
        }
    }
}
