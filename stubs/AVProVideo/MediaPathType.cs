// Stand-in for AVPro Video's RenderHeads.Media.AVProVideo.MediaPathType (the plugin is not here):
// what a media path is relative to.
namespace RenderHeads.Media.AVProVideo
{
    /// <summary>How a media path is to be read.</summary>
    public enum MediaPathType
    {
        AbsolutePathOrURL,
        RelativeToProjectFolder,
        RelativeToStreamingAssetsFolder,
        RelativeToDataFolder,
        RelativeToPersistentDataFolder
    }
}
