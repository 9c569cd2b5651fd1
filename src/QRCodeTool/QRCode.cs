using System.Collections.Generic;
using UnityEngine;
using ZXing;
using ZXing.QrCode;

namespace QRCodeTool
{
    /// <summary>Draws QR codes (for share links) into textures.</summary>
    public static class QRCode
    {
        /// <summary>
        /// A size×size texture with the QR code of text: black modules on white, with the quiet
        /// margin the encoder adds, drawn upright (texture rows run bottom-up).
        /// </summary>
        public static Texture2D Encode(string text, int size)
        {
            var writer = new QRCodeWriter();
            var hints = new Dictionary<EncodeHintType, object>
            {
                { EncodeHintType.CHARACTER_SET, "UTF-8" },
                { EncodeHintType.MARGIN, 1 },
            };
            var matrix = writer.encode(text ?? string.Empty, BarcodeFormat.QR_CODE, size, size, hints);
            var black = new Color32(0, 0, 0, 255);
            var white = new Color32(255, 255, 255, 255);
            var pixels = new Color32[size * size];
            for (int y = 0; y < size; y++)
            {
                int row = (size - 1 - y) * size;
                for (int x = 0; x < size; x++)
                {
                    pixels[row + x] = matrix[x, y] ? black : white;
                }
            }
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            texture.SetPixels32(pixels);
            texture.Apply();
            return texture;
        }
    }
}
