// Stand-in for Unity's UnityEngine.WebCamTexture (the engine is not here): the machine has one
// camera device, "Camera", which sees the picture that the image file HOTFIX_CAMERA_PICTURE names
// (PNG or JPEG); without it (or when the file cannot be read) it sees a blank black picture of the
// requested size (640x480 when none is asked). Until Play the texture has the engine's 16x16
// placeholder size; while it plays, every frame brings a new camera frame of that picture.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>A texture fed by the camera.</summary>
    public sealed class WebCamTexture : Texture
    {
        private Color32[] pixels = new Color32[16 * 16];
        private bool playing;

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

        /// <summary>The camera devices: the one camera.</summary>
        public static WebCamDevice[] devices
        {
            get { return new[] { new WebCamDevice { name = "Camera", kind = WebCamKind.WideAngle } }; }
        }

        public string deviceName { get; set; }

        public int requestedWidth { get; set; }

        public int requestedHeight { get; set; }

        public float requestedFPS { get; set; }

        public bool isPlaying
        {
            get { return playing; }
        }

        /// <summary>Whether a new camera frame came this frame (every frame while playing).</summary>
        public bool didUpdateThisFrame
        {
            get { return playing; }
        }

        public int videoRotationAngle
        {
            get { return 0; }
        }

        public bool videoVerticallyMirrored
        {
            get { return false; }
        }

        /// <summary>Starts the camera: the texture takes the picture's size and pixels.</summary>
        public void Play()
        {
            string file = Environment.GetEnvironmentVariable("HOTFIX_CAMERA_PICTURE");
            Texture2D picture = new Texture2D(2, 2);
            if (!string.IsNullOrEmpty(file) && File.Exists(file) && picture.LoadImage(File.ReadAllBytes(file)))
            {
                width = picture.width;
                height = picture.height;
                pixels = picture.GetPixels32();
            }
            else
            {
                width = requestedWidth > 0 ? requestedWidth : 640;
                height = requestedHeight > 0 ? requestedHeight : 480;
                pixels = new Color32[width * height];
                Array.Fill(pixels, new Color32(0, 0, 0, 255));
            }
            playing = true;
        }

        public void Pause()
        {
            playing = false;
        }

        public void Stop()
        {
            playing = false;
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
    }
}
