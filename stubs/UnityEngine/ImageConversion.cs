// Stand-in for Unity's UnityEngine.ImageConversion (the engine is not here): Texture2D to and from
// PNG and JPG bytes, done for real by the stand-in's own PNG and JPEG code.
namespace UnityEngine
{
    /// <summary>Encodes and decodes image files for Texture2D.</summary>
    public static class ImageConversion
    {
        /// <summary>Loads PNG or JPG bytes into the texture, resizing it; false if the bytes are not an image it reads.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            return LoadImage(tex, data, false);
        }

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            Color32[] pixels;
            int w;
            int h;
            if (PngCodec.TryDecode(data, out pixels, out w, out h) || JpegCodec.TryDecode(data, out pixels, out w, out h))
            {
                tex.SetBuffer(w, h, pixels);
                return true;
            }
            return false;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool alpha = tex.format != TextureFormat.RGB24 && tex.format != TextureFormat.RGB565;
            return PngCodec.Encode(tex.PixelBuffer, tex.width, tex.height, alpha);
        }

        public static byte[] EncodeToJPG(this Texture2D tex)
        {
            return EncodeToJPG(tex, 75);
        }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            return JpegCodec.Encode(tex.PixelBuffer, tex.width, tex.height, quality);
        }
    }
}
