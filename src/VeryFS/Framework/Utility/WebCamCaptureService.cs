using System;
using UnityEngine;

namespace VeryFS.Framework.Utility
{
    /// <summary>
    /// Camera capture for pages that stream the user's picture: starts the app's camera (see
    /// <see cref="WebCamTextureManager"/>) on the side asked for and takes single frames as JPEG.
    /// Its start callback reports <see cref="WebCamError.None"/> when the camera runs.
    /// </summary>
    public class WebCamCaptureService
    {
        /// <summary>Which camera to use.</summary>
        public enum CameraRotateType
        {
            /// <summary>The camera that faces the user.</summary>
            FrontCamera,
        }

        private static WebCamCaptureService _instance;

        /// <summary>The one capture service.</summary>
        public static WebCamCaptureService Instance
        {
            get { return _instance ?? (_instance = new WebCamCaptureService()); }
        }

        /// <summary>Whether the camera is running.</summary>
        public bool IsRunning
        {
            get { return WebCamTextureManager.Instance.IsRunning; }
        }

        /// <summary>
        /// Starts the camera <paramref name="deviceName"/> (null: the first one on the asked side)
        /// at the asked size and frame rate; <paramref name="callback"/> gets None once it runs,
        /// or the error.
        /// </summary>
        public void StartWebCam(string deviceName, int width, int height, int fps, Action<WebCamError, string> callback,
            CameraRotateType rotateType)
        {
            if (deviceName == null && rotateType == CameraRotateType.FrontCamera)
            {
                foreach (WebCamDevice device in WebCamTextureManager.GetAvailableDevices())
                {
                    if (device.isFrontFacing)
                    {
                        deviceName = device.name;
                        break;
                    }
                }
            }
            WebCamTextureManager.Instance.StartWebCam(deviceName, width, height, fps, (error, message) =>
            {
                callback?.Invoke(error == WebCamError.Success ? WebCamError.None : error, message);
            });
        }

        /// <summary>Stops the camera.</summary>
        public void StopWebCam()
        {
            WebCamTextureManager.Instance.StopWebCam();
        }

        /// <summary>
        /// The camera's current frame as JPEG bytes at <paramref name="quality"/> (null when no
        /// camera runs). A width or height of 0 keeps the camera's; the frame can be mirrored
        /// left to right and turned upside down.
        /// </summary>
        public byte[] CaptureJPGImage(int quality, int width, int height, bool flipHorizontal, bool flipVertical)
        {
            WebCamTexture camera = WebCamTextureManager.Instance.Texture;
            if (camera == null || !camera.isPlaying || camera.width <= 0 || camera.height <= 0)
            {
                return null;
            }
            int sourceWidth = camera.width;
            int sourceHeight = camera.height;
            int targetWidth = width > 0 ? width : sourceWidth;
            int targetHeight = height > 0 ? height : sourceHeight;
            Color32[] source = camera.GetPixels32();
            Color32[] target = new Color32[targetWidth * targetHeight];
            for (int y = 0; y < targetHeight; y++)
            {
                int sy = y * sourceHeight / targetHeight;
                if (flipVertical)
                {
                    sy = sourceHeight - 1 - sy;
                }
                for (int x = 0; x < targetWidth; x++)
                {
                    int sx = x * sourceWidth / targetWidth;
                    if (flipHorizontal)
                    {
                        sx = sourceWidth - 1 - sx;
                    }
                    target[y * targetWidth + x] = source[sy * sourceWidth + sx];
                }
            }
            Texture2D frame = new Texture2D(targetWidth, targetHeight);
            frame.SetPixels32(target);
            frame.Apply();
            return frame.EncodeToJPG(quality);
        }
    }
}
