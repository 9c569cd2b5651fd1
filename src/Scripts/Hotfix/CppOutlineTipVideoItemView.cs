using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>The outline tip's video item: what it shows (a video, the camera) and its size.</summary>
    public class CppOutlineTipVideoItemView
    {
        public enum VideoType
        {
            None,
            Video,
            Camera,
            CameraView
        }

        public VideoType videoType = VideoType.None;
        public float Width;
        public float Height;

        /// <summary>The picture the item shows (the camera's, for <see cref="VideoType.CameraView"/>).</summary>
        public Texture texture;
    }
}
