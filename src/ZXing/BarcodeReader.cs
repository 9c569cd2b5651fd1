// Stand-in for the Unity flavour of ZXing.Net's ZXing.BarcodeReader (the served ZXing.Net package is
// the plain .NET one, which has no reader of Unity's Color32 pixels). It lives in src/, not stubs/,
// because it builds on the served ZXing.Net package, which only the hot-update assembly references.
using UnityEngine;

namespace ZXing
{
    /// <summary>A barcode reader of Unity pixel buffers (Color32, as a texture hands them out).</summary>
    public class BarcodeReader : BarcodeReaderGeneric
    {
        /// <summary>Decodes the <paramref name="width"/> × <paramref name="height"/> pixels; null if no barcode is found.</summary>
        public Result Decode(Color32[] rawColor32, int width, int height)
        {
            if (rawColor32 == null || width <= 0 || height <= 0)
            {
                return null;
            }
            int count = width * height;
            byte[] rgba = new byte[count * 4];
            for (int i = 0; i < count && i < rawColor32.Length; i++)
            {
                Color32 c = rawColor32[i];
                rgba[i * 4] = c.r;
                rgba[i * 4 + 1] = c.g;
                rgba[i * 4 + 2] = c.b;
                rgba[i * 4 + 3] = c.a;
            }
            return Decode(rgba, width, height, RGBLuminanceSource.BitmapFormat.RGBA32);
        }
    }
}
