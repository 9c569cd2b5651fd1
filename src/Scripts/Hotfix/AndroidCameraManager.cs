using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The system camera of the device. There is no camera here: a preview is an empty picture of the
    /// asked size, and capturing only records that it runs.
    /// </summary>
    public class AndroidCameraManager
    {
        public static readonly AndroidCameraManager Instance = new AndroidCameraManager();

        public bool IsPreviewing { get; private set; }
        public bool IsCapturing { get; private set; }

        /// <summary>Starts the preview and returns the picture it draws into.</summary>
        public Texture StartCameraPreview(int width, int height)
        {
            IsPreviewing = true;
            return new Texture2D(Mathf.Max(1, width), Mathf.Max(1, height));
        }

        public void StartCapture()
        {
            IsCapturing = IsPreviewing;
        }

        public void StopCaptureFrame()
        {
            IsCapturing = false;
            IsPreviewing = false;
        }
    }
}
