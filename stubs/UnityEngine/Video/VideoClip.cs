// Stand-in for Unity's UnityEngine.Video.VideoClip (the engine is not here): an imported video asset
// (its size and length as recorded; there is no decoder).
namespace UnityEngine.Video
{
    /// <summary>A video asset.</summary>
    public sealed class VideoClip : Object
    {

        public double length { get; set; }

        public double frameRate { get; set; }

        public uint width { get; set; }

        public uint height { get; set; }
    }
}
