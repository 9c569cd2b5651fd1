using System;
using SkiaSharp;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The brand (cover) of the student's present work: its description as the work page gave it
    /// and its picture, and thumbnails made from that picture.
    /// </summary>
    public static class CreationUtilities
    {
        /// <summary>Edge length, in pixels, of the middle-size thumbnail.</summary>
        public const int BrandThumbnailSizeMid = 256;

        private static string _worksBrand = string.Empty;
        private static byte[] _brandImage;

        /// <summary>The brand of the present work, or an empty string when it has none.</summary>
        public static string GetWorksBrand()
        {
            return _worksBrand;
        }

        /// <summary>
        /// The brand picture scaled so that its longer edge is <paramref name="size"/> pixels, as
        /// PNG; null when there is no picture.
        /// </summary>
        public static FSTask<byte[]> GetBrandPngThumbnail(int size)
        {
            return FSTask.FromResult(MakeThumbnail(_brandImage, size));
        }

        private static byte[] MakeThumbnail(byte[] image, int size)
        {
            if (image == null || image.Length == 0 || size <= 0)
                return null;
            using (SKBitmap source = SKBitmap.Decode(image))
            {
                if (source == null)
                    return null;
                float scale = Math.Min(1f, (float)size / Math.Max(source.Width, source.Height));
                int width = Math.Max(1, (int)(source.Width * scale));
                int height = Math.Max(1, (int)(source.Height * scale));
                using (SKBitmap scaled = source.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear)))
                using (SKImage picture = SKImage.FromBitmap(scaled ?? source))
                using (SKData data = picture.Encode(SKEncodedImageFormat.Png, 100))
                {
                    return data.ToArray();
                }
            }
        }
    }
}
