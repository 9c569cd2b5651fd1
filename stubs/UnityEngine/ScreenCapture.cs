// Stand-in for Unity's UnityEngine.ScreenCapture (the engine is not here): nothing is drawn, so a
// screenshot is a black screen-sized image (written as PNG by CaptureScreenshot).
using System.IO;

namespace UnityEngine
{
    /// <summary>Takes screenshots.</summary>
    public static class ScreenCapture
    {
        public static Texture2D CaptureScreenshotAsTexture()
        {
            return CaptureScreenshotAsTexture(1);
        }

        public static Texture2D CaptureScreenshotAsTexture(int superSize)
        {
            int s = superSize < 1 ? 1 : superSize;
            Texture2D tex = new Texture2D(Screen.width * s, Screen.height * s, TextureFormat.RGB24, false);
            Color32[] black = new Color32[tex.width * tex.height];
            for (int i = 0; i < black.Length; i++)
            {
                black[i] = new Color32(0, 0, 0, 255);
            }
            tex.SetPixels32(black);
            return tex;
        }

        /// <summary>Writes the screenshot to a PNG file (relative paths go under persistentDataPath).</summary>
        public static void CaptureScreenshot(string filename)
        {
            CaptureScreenshot(filename, 1);
        }

        public static void CaptureScreenshot(string filename, int superSize)
        {
            string path = Path.IsPathRooted(filename) ? filename : Path.Combine(Application.persistentDataPath, filename);
            File.WriteAllBytes(path, CaptureScreenshotAsTexture(superSize).EncodeToPNG());
        }
    }
}
