// Stand-in for AVPro Video's RenderHeads.Media.AVProVideo.ErrorCode (the plugin is not here): why a
// media player failed.
namespace RenderHeads.Media.AVProVideo
{
    /// <summary>Media player error codes.</summary>
    public enum ErrorCode
    {
        None = 0,
        LoadFailed = 100,
        DecodeFailed = 200
    }
}
