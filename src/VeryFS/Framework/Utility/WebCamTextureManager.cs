using System;
using UnityEngine;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.Utility
{
    /// <summary>
    /// The app's one camera: starts a <see cref="WebCamTexture"/> on a device (the first, or the
    /// named one) and tells its listeners when it starts, pauses, resumes, stops or fails. With no
    /// camera device, starting fails with <see cref="WebCamError.NoWebCamFound"/>.
    /// </summary>
    public class WebCamTextureManager : IDisposable
    {
        private static WebCamTextureManager _instance;

        /// <summary>The one camera manager.</summary>
        public static WebCamTextureManager Instance
        {
            get { return _instance ?? (_instance = new WebCamTextureManager()); }
        }

        /// <summary>The camera devices there are.</summary>
        public static WebCamDevice[] GetAvailableDevices()
        {
            return WebCamTexture.devices;
        }

        public event Action OnWebCamStarted;
        public event Action OnWebCamPaused;
        public event Action OnWebCamResumed;
        public event Action OnWebCamStopped;
        public event Action<WebCamError, string> OnWebCamFailed;

        /// <summary>The camera's picture (null when no camera runs).</summary>
        public WebCamTexture Texture { get; private set; }

        /// <summary>Whether the camera is running (not paused).</summary>
        public bool IsRunning
        {
            get { return Texture != null && Texture.isPlaying; }
        }

        /// <summary>Whether the running camera faces the user.</summary>
        public bool IsFrontFacing { get; private set; }

        /// <summary>
        /// Starts the camera <paramref name="deviceName"/> (null: the first) at the asked size and
        /// frame rate; <paramref name="callback"/> gets the outcome (Success or the error).
        /// </summary>
        public void StartWebCam(string deviceName, int width, int height, int fps, Action<WebCamError, string> callback = null)
        {
            WebCamDevice[] devices = GetAvailableDevices();
            if (devices == null || devices.Length == 0)
            {
                Fail(WebCamError.NoWebCamFound, "no camera device", callback);
                return;
            }
            int index = 0;
            if (!string.IsNullOrEmpty(deviceName))
            {
                index = Array.FindIndex(devices, d => d.name == deviceName);
                if (index < 0)
                {
                    Fail(WebCamError.WebCamNameNoFind, "no camera named " + deviceName, callback);
                    return;
                }
            }
            StopWebCam();
            IsFrontFacing = devices[index].isFrontFacing;
            Texture = new WebCamTexture(devices[index].name, width, height, fps);
            Texture.Play();
            callback?.Invoke(WebCamError.Success, string.Empty);
            OnWebCamStarted?.Invoke();
        }

        /// <summary>
        /// Starts the camera as above, trying again up to <paramref name="retryCount"/> more times
        /// while the start fails; <paramref name="callback"/> gets the last outcome.
        /// </summary>
        public void StartWebCam(string deviceName, int width, int height, int fps, Action<WebCamError, string> callback,
            int retryCount)
        {
            for (int attempt = 0; ; attempt++)
            {
                WebCamError outcome = WebCamError.None;
                string outcomeMessage = string.Empty;
                StartWebCam(deviceName, width, height, fps, (error, message) =>
                {
                    outcome = error;
                    outcomeMessage = message;
                });
                if (outcome == WebCamError.Success || attempt >= retryCount)
                {
                    callback?.Invoke(outcome, outcomeMessage);
                    return;
                }
            }
        }

        /// <summary>Pauses the running camera.</summary>
        public void Pause()
        {
            if (IsRunning)
            {
                Texture.Pause();
                OnWebCamPaused?.Invoke();
            }
        }

        /// <summary>Resumes a paused camera.</summary>
        public void Resume()
        {
            if (Texture != null && !Texture.isPlaying)
            {
                Texture.Play();
                OnWebCamResumed?.Invoke();
            }
        }

        /// <summary>Stops the camera.</summary>
        public void StopWebCam()
        {
            if (Texture == null)
            {
                return;
            }
            Texture.Stop();
            Texture = null;
            OnWebCamStopped?.Invoke();
        }

        /// <summary>
        /// Takes one picture as JPEG bytes (the camera is started first if it is not running);
        /// <paramref name="callback"/> gets null if there is no camera.
        /// </summary>
        public async void CaptureJPGAsync(Action<byte[]> callback, int quality = 90, int width = 640, int height = 480, int fps = 30)
        {
            if (!IsRunning)
            {
                WebCamError outcome = WebCamError.None;
                StartWebCam(null, width, height, fps, (error, message) => outcome = error);
                if (outcome != WebCamError.Success)
                {
                    callback?.Invoke(null);
                    return;
                }
                await FSTask.NextFrame();
            }
            WebCamTexture camera = Texture;
            if (camera == null)
            {
                callback?.Invoke(null);
                return;
            }
            Texture2D frame = new Texture2D(camera.width, camera.height);
            frame.SetPixels32(camera.GetPixels32());
            frame.Apply();
            callback?.Invoke(frame.EncodeToJPG(quality));
        }

        /// <summary>As <see cref="CaptureJPGAsync"/>, the JPEG as Base64 text (null if there is no camera).</summary>
        public void CaptureJPGBase64Async(Action<string> callback, int quality = 90, int width = 640, int height = 480, int fps = 30)
        {
            CaptureJPGAsync(bytes => callback?.Invoke(bytes != null ? Convert.ToBase64String(bytes) : null), quality, width, height, fps);
        }

        public void Dispose()
        {
            StopWebCam();
        }

        private void Fail(WebCamError error, string message, Action<WebCamError, string> callback)
        {
            callback?.Invoke(error, message);
            OnWebCamFailed?.Invoke(error, message);
        }
    }
}
