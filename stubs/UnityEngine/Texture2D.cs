// Stand-in for Unity's UnityEngine.Texture2D (the engine is not here): an image held as a real
// pixel buffer (Color32, bottom row first, as in the engine); pixels can be set, read, copied from
// the active RenderTexture, and converted to and from PNG/JPG by ImageConversion.
using System;

namespace UnityEngine
{
    /// <summary>A 2D image with a readable pixel buffer.</summary>
    public class Texture2D : Texture
    {
        private Color32[] pixels;
        private TextureFormat textureFormat;
        private bool mipChain;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = Math.Max(0, width);
            this.height = Math.Max(0, height);
            this.textureFormat = textureFormat;
            this.mipChain = mipChain;
            pixels = new Color32[this.width * this.height];
        }

        /// <summary>
        /// The linear flag is ignored here; in Unity it marks the texture as holding linear rather
        /// than sRGB colour data.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
            : this(width, height, textureFormat, mipChain)
        {
        }

        /// <summary>
        /// Any mipCount above 1 gives a full mip chain here, while Unity keeps the number of levels
        /// asked for; linear is ignored.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear)
            : this(width, height, textureFormat, mipCount > 1)
        {
        }

        public static Texture2D whiteTexture
        {
            // Builds a new 4x4 texture on every read, whereas Unity returns one shared built-in
            // texture.
            get { return Filled(new Color32(255, 255, 255, 255)); }
        }

        public static Texture2D blackTexture
        {
            get { return Filled(new Color32(0, 0, 0, 255)); }
        }

        public static Texture2D grayTexture
        {
            get { return Filled(new Color32(128, 128, 128, 255)); }
        }

        private static Texture2D Filled(Color32 c)
        {
            Texture2D t = new Texture2D(4, 4);
            for (int i = 0; i < t.pixels.Length; i++)
            {
                t.pixels[i] = c;
            }
            return t;
        }

        public TextureFormat format
        {
            get { return textureFormat; }
        }

        public override int mipmapCount
        {
            get
            {
                if (!mipChain)
                {
                    return 1;
                }
                int count = 1;
                int size = Math.Max(width, height);
                while (size > 1)
                {
                    size >>= 1;
                    count++;
                }
                return count;
            }
        }

        internal override Object CloneObject()
        {
            Texture2D copy = (Texture2D)base.CloneObject();
            copy.pixels = (Color32[])pixels.Clone();
            return copy;
        }

        /// <summary>The pixel buffer itself (row-major, bottom row first).</summary>
        internal Color32[] PixelBuffer
        {
            get { return pixels; }
        }

        /// <summary>Replaces size and pixels at once (used by image decoding).</summary>
        internal void SetBuffer(int w, int h, Color32[] data)
        {
            width = w;
            height = h;
            pixels = data;
        }

        public Color GetPixel(int x, int y)
        {
            if (width == 0 || height == 0)
            {
                return Color.clear;
            }
            // Always clamps out-of-range coordinates, whereas Unity clamps or repeats them
            // according to the texture's wrapMode.
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public Color GetPixelBilinear(float u, float v)
        {
            // Samples the single nearest pixel with no blending, unlike Unity, which interpolates
            // between four neighbouring pixels.
            return GetPixel(Mathf.FloorToInt(u * width), Mathf.FloorToInt(v * height));
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        public Color[] GetPixels()
        {
            return GetPixels(0, 0, width, height);
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    // There is no bounds check here: a block past the right edge reads into the
                    // next row, and only the buffer's end throws, whereas Unity rejects any block
                    // outside the texture.
                    result[j * blockWidth + i] = pixels[(y + j) * width + x + i];
                }
            }
            return result;
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            SetPixels(0, 0, width, height, colors);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    // This is unchecked as in GetPixels: columns past the right edge land in the
                    // next row, where Unity would reject the block.
                    pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
                }
            }
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < pixels.Length)
            {
                throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than the size of data.");
            }
            Array.Copy(colors, pixels, pixels.Length);
        }

        /// <summary>Nothing to upload: the pixels already are the texture.</summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        /// <summary>
        /// Does nothing here; Unity would compress the pixels and change the texture's format.
        /// </summary>
        public void Compress(bool highQuality)
        {
        }

        public bool Reinitialize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
            return true;
        }

        public Rect[] PackTextures(Texture2D[] textures, int padding)
        {
            return PackTextures(textures, padding, 2048, false);
        }

        /// <summary>
        /// Packs the textures into this one (rows, in the given order), resizing it to a power-of-two
        /// atlas; returns each texture's place in UV units. Textures that do not fit are left out
        /// (their rect is empty).
        /// </summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize, bool makeNoLongerReadable)
        {
            long area = 0;
            int widest = 1;
            foreach (Texture2D t in textures)
            {
                if (t != null)
                {
                    area += (long)(t.width + padding) * (t.height + padding);
                    widest = Math.Max(widest, t.width + padding);
                }
            }
            int atlasW = Math.Min(maximumAtlasSize, Mathf.NextPowerOfTwo(Math.Max(widest, (int)Math.Ceiling(Math.Sqrt(area)))));
            int[] xs = new int[textures.Length];
            int[] ys = new int[textures.Length];
            bool[] placed = new bool[textures.Length];
            int x = 0;
            int y = 0;
            int rowHeight = 0;
            for (int i = 0; i < textures.Length; i++)
            {
                Texture2D t = textures[i];
                if (t == null || t.width > atlasW)
                {
                    continue;
                }
                if (x + t.width > atlasW)
                {
                    x = 0;
                    y += rowHeight;
                    rowHeight = 0;
                }
                // A texture that does not fit is dropped with an empty rect, while Unity scales
                // all the textures down until they fit; makeNoLongerReadable is ignored.
                if (y + t.height > maximumAtlasSize)
                {
                    continue;
                }
                xs[i] = x;
                ys[i] = y;
                placed[i] = true;
                x += t.width + padding;
                rowHeight = Math.Max(rowHeight, t.height + padding);
            }
            int atlasH = Math.Min(maximumAtlasSize, Mathf.NextPowerOfTwo(Math.Max(1, y + rowHeight)));
            Reinitialize(atlasW, atlasH);
            Rect[] rects = new Rect[textures.Length];
            for (int i = 0; i < textures.Length; i++)
            {
                if (!placed[i])
                {
                    continue;
                }
                Texture2D t = textures[i];
                for (int row = 0; row < t.height && ys[i] + row < atlasH; row++)
                {
                    Array.Copy(t.pixels, row * t.width, pixels, (ys[i] + row) * atlasW + xs[i], t.width);
                }
                rects[i] = new Rect((float)xs[i] / atlasW, (float)ys[i] / atlasH, (float)t.width / atlasW, (float)t.height / atlasH);
            }
            return rects;
        }

        /// <summary>Copies pixels from the active RenderTexture (the screen reads as black).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            ReadPixels(source, destX, destY, true);
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture rt = RenderTexture.active;
            int sx = (int)source.x;
            int sy = (int)source.y;
            int w = (int)source.width;
            int h = (int)source.height;
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    int dx = destX + i;
                    int dy = destY + j;
                    if (dx < 0 || dy < 0 || dx >= width || dy >= height)
                    {
                        continue;
                    }
                    Color32 c = new Color32(0, 0, 0, 255);
                    if (rt != null)
                    {
                        int rx = sx + i;
                        int ry = sy + j;
                        if (rx >= 0 && ry >= 0 && rx < rt.width && ry < rt.height)
                        {
                            c = rt.Pixels[ry * rt.width + rx];
                        }
                    }
                    pixels[dy * width + dx] = c;
                }
            }
        }

        /// <summary>The pixels as bytes in the texture's format (RGB24, RGBA32, ARGB32, BGRA32, Alpha8/R8).</summary>
        public byte[] GetRawTextureData()
        {
            int bpp = BytesPerPixel(textureFormat);
            byte[] data = new byte[pixels.Length * bpp];
            for (int i = 0; i < pixels.Length; i++)
            {
                Color32 c = pixels[i];
                int o = i * bpp;
                switch (textureFormat)
                {
                    case TextureFormat.RGB24:
                        data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b;
                        break;
                    case TextureFormat.ARGB32:
                        data[o] = c.a; data[o + 1] = c.r; data[o + 2] = c.g; data[o + 3] = c.b;
                        break;
                    case TextureFormat.BGRA32:
                        data[o] = c.b; data[o + 1] = c.g; data[o + 2] = c.r; data[o + 3] = c.a;
                        break;
                    case TextureFormat.Alpha8:
                        data[o] = c.a;
                        break;
                    case TextureFormat.R8:
                        data[o] = c.r;
                        break;
                    default:
                        data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a;
                        break;
                }
            }
            return data;
        }

        public void LoadRawTextureData(byte[] data)
        {
            int bpp = BytesPerPixel(textureFormat);
            if (data == null || data.Length < pixels.Length * bpp)
            {
                throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            }
            for (int i = 0; i < pixels.Length; i++)
            {
                int o = i * bpp;
                switch (textureFormat)
                {
                    case TextureFormat.RGB24:
                        pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255);
                        break;
                    case TextureFormat.ARGB32:
                        pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]);
                        break;
                    case TextureFormat.BGRA32:
                        pixels[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]);
                        break;
                    case TextureFormat.Alpha8:
                        pixels[i] = new Color32(255, 255, 255, data[o]);
                        break;
                    case TextureFormat.R8:
                        pixels[i] = new Color32(data[o], 0, 0, 255);
                        break;
                    default:
                        pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
                        break;
                }
            }
        }

        private static int BytesPerPixel(TextureFormat f)
        {
            switch (f)
            {
                case TextureFormat.RGB24:
                    return 3;
                case TextureFormat.Alpha8:
                case TextureFormat.R8:
                    return 1;
                default:
                    // Any other format, such as RGB565 or RGBAFloat, is treated as 4 bytes in RGBA
                    // order here, while Unity uses that format's own layout and size.
                    return 4;
            }
        }
    }
}
