// Stand-in for the MediaPipe Unity plugin's texture read-back request (the plugin and a GPU are not here):
// every read ends at once with an error, as there is no GPU read-back.
namespace Mediapipe.Unity.Experimental
{
    /// <summary>The state of reading a texture into a frame.</summary>
    public class TextureFrameReadRequest
    {
        /// <summary>Whether the read has ended.</summary>
        public bool done
        {
            get { return true; }
        }

        /// <summary>Whether the read failed (always: no GPU read-back here).</summary>
        public bool hasError
        {
            get { return true; }
        }
    }
}
