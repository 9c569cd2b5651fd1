// Stand-in for the MediaPipe Unity plugin's texture read-back request (the plugin and a GPU are not
// here): a read ends at once; it fails only when there was no texture to read.
namespace Mediapipe.Unity.Experimental
{
    /// <summary>The state of reading a texture into a frame.</summary>
    public class TextureFrameReadRequest
    {
        internal TextureFrameReadRequest(bool hasError)
        {
            this.hasError = hasError;
        }

        /// <summary>Whether the read has ended (always: it ends at once).</summary>
        public bool done
        {
            get { return true; }
        }

        /// <summary>Whether the read failed.</summary>
        public bool hasError { get; }
    }
}
