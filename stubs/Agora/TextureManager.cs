// Stand-in for the Agora RTC SDK's Agora.Rtc.TextureManager (the SDK is not here): the component that
// holds the texture a video stream is drawn into; no video arrives, so it holds none.
using UnityEngine;

namespace Agora.Rtc
{
    /// <summary>Holds a video stream's texture (none here).</summary>
    public class TextureManager : MonoBehaviour
    {
        /// <summary>The stream's texture (null: no video arrives).</summary>
        public Texture2D Texture
        {
            get { return null; }
        }
    }
}
