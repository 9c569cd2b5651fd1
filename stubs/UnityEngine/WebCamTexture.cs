// Stand-in for Unity's UnityEngine.WebCamTexture (the engine is not here): this machine offers no
// camera to the stand-in, so the device list is empty and Play never starts a picture (the texture
// stays at the engine's 16x16 placeholder size).
namespace UnityEngine
{
    /// <summary>A texture fed by a camera (no camera here).</summary>
    public sealed class WebCamTexture : Texture
    {
        private readonly Color32[] pixels = new Color32[16 * 16];

        public WebCamTexture()
        {
            width = 16;
            height = 16;
        }

        public WebCamTexture(string deviceName) : this()
        {
            this.deviceName = deviceName;
        }

        public WebCamTexture(int requestedWidth, int requestedHeight) : this()
        {
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
        }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) : this(deviceName)
        {
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
        }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
            : this(deviceName, requestedWidth, requestedHeight)
        {
            this.requestedFPS = requestedFPS;
        }

        public static WebCamDevice[] devices
        {
            get { return new WebCamDevice[0]; }
        }

        public string deviceName { get; set; }

        public int requestedWidth { get; set; }

        public int requestedHeight { get; set; }

        public float requestedFPS { get; set; }

        public bool isPlaying
        {
            get { return false; }
        }

        public bool didUpdateThisFrame
        {
            get { return false; }
        }

        public int videoRotationAngle
        {
            get { return 0; }
        }

        public bool videoVerticallyMirrored
        {
            get { return false; }
        }

        public Vector2? autoFocusPoint { get; set; }

        /// <summary>No camera: logs that nothing can be started.</summary>
        public void Play()
        {
            Debug.LogError("WebCamTexture.Play: no camera device is available");
        }

        public void Pause()
        {
        }

        public void Stop()
        {
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }

        public Color32[] GetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
            {
                return GetPixels32();
            }
            pixels.CopyTo(colors, 0);
            return colors;
        }

        public Color[] GetPixels()
        {
            Color[] result = new Color[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
            {
                result[i] = pixels[i];
            }
            return result;
        }

        public Color GetPixel(int x, int y)
        {
            return pixels[Mathf.Clamp(y, 0, 15) * 16 + Mathf.Clamp(x, 0, 15)];
        }
    }
}
