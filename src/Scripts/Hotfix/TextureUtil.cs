/*
 * Static image helpers built on Texture2D. They decode encoded bytes and shrink them into
 * thumbnails on the CPU, resize through a temporary render texture on the GPU, grab the screen
 * into one shared texture, write small GIF data to disk, and encode webcam frames as JPG. Returned
 * textures, other than the shared Tex, belong to the caller.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class TextureUtil
    {
        public static Texture2D Tex;
        public static bool CreateThumbnail(byte[] bytes, int width, int height, string path)
        {
            try
            {
                Texture2D tex = new Texture2D(1, 1);
                // LoadImage replaces the 1x1 placeholder with the decoded image at its own size.
                tex.LoadImage(bytes);
                Texture2D result = ScaleTexture(tex, width, height);
                UnityEngine.Object.DestroyImmediate(tex);

                byte[] yasuo = result.EncodeToJPG();
                var file = new FileStream(path, FileMode.Create);
                file.Write(yasuo, 0, yasuo.Length);
                file.Flush();
                file.Close();

                UnityEngine.Object.DestroyImmediate(result);
                return true;
            }
            catch (System.Exception e)
            {
                // Any exception thrown, for instance by the file write, is logged and reported as
                // false.
                Debug.LogError(e.ToString());
                return false;
            }
        }

        public static Texture2D CreateThumbnail(byte[] bytes, int width, int height)
        {
            try
            {
                Texture2D tex = new Texture2D(1, 1);
                tex.LoadImage(bytes);
                Texture2D result = ScaleTexture(tex, width, height);
                UnityEngine.Object.DestroyImmediate(tex);
                return result;
            }
            catch (System.Exception)
            {
                // The exception is swallowed and null is returned. On success, the caller must
                // destroy the returned texture.
                return null;
            }
        }
        public static Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
        {
            // The result keeps the source format without mipmaps, and the source must be readable
            // for GetPixelBilinear.
            Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, false);
            float incX = (1.0f / targetWidth);
            float incY = (1.0f / targetHeight);
            for (int i = 0; i < result.height; ++i)
            {
                for (int j = 0; j < result.width; ++j)
                {
                    // Target pixel j samples the source at u = j / width, so scaling to width 4
                    // samples u at 0, 0.25, 0.5 and 0.75.
                    Color newColor = source.GetPixelBilinear((float)j / (float)result.width, (float)i / (float)result.height);
                    result.SetPixel(j, i, newColor);
                }
            }
            result.Apply();
            return result;
        }

        public static Texture2D Resize(Texture2D source, int newWidth, int newHeight)
        {
            // Point filtering gives nearest-pixel resizing, and the source keeps the Point filter
            // mode after the call.
            source.filterMode = FilterMode.Point;
            RenderTexture rt = RenderTexture.GetTemporary(newWidth, newHeight);
            rt.filterMode = FilterMode.Point;
            RenderTexture.active = rt;
            Graphics.Blit(source, rt);
            Texture2D nTex = new Texture2D(newWidth, newHeight);
            // ReadPixels copies from the active render target, which is rt at this point.
            nTex.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
            nTex.Apply();
            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(rt);
            return nTex;
        }

        /// <summary>
        /// Returns the one shared Tex, so a later call overwrites the pixels of an earlier result.
        /// Tex keeps the size of the first capture, even if the screen size changes later, unless an
        /// earlier capture was compressed, in which case a new Tex of the current size is made.
        /// </summary>
        public static Texture2D ScreenCapture(bool _compress = true)
        {
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
            int width = Screen.width;
            int height = Screen.height;
            if (Tex == null || Tex.format != TextureFormat.RGB24)
                Tex = new Texture2D(width, height, TextureFormat.RGB24, false);

            // ReadPixels reads whatever render target is active at call time, so the result
            // depends on when in the frame this runs.
            Tex.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
            if (_compress)
                Tex.Compress(true);
            Tex.Apply();

            return Tex;
        }

        public static void SetGifSizeAndSaveToDisk(byte[] gifDatas, string filename)
        {
            // Data of 102400 bytes or more is not written at all, and this method does no
            // resizing.
            if (gifDatas.Length < 102400)
            {
                //不足100KB，直接写入文件
                File.WriteAllBytes(filename, gifDatas);
            }
        }

        public static byte[] GetJPGBytesFromWebCamTexture(WebCamTexture webCamTex, int quality = 75)
        {
            if (webCamTex == null)
                return null;
            // The texture matches the webcam's current size, so GetPixels must return width times
            // height colours.
            Texture2D c = new Texture2D(webCamTex.width, webCamTex.height, TextureFormat.RGB24, false);

            c.SetPixels(webCamTex.GetPixels());
            c.Apply();
            byte[] bytes = c.EncodeToJPG(quality);
            UnityEngine.Object.Destroy(c);
            return bytes;
        }
    }

}
