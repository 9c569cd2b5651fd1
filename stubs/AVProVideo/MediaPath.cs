// Stand-in for AVPro Video's RenderHeads.Media.AVProVideo.MediaPath (the plugin is not here): a
// media file's path and what it is relative to.
namespace RenderHeads.Media.AVProVideo
{
    /// <summary>Where a media file is.</summary>
    public class MediaPath
    {
        public MediaPath()
        {
            Path = "";
        }

        public MediaPath(string path, MediaPathType pathType)
        {
            Path = path;
            PathType = pathType;
        }

        public string Path { get; set; }

        public MediaPathType PathType { get; set; }
    }
}
