// Stand-in for the block IDE's Hetu.IDE.UI.ViewName (the block IDE is not here): the names of the
// app views the IDE opens, set by the app.
namespace Hetu.IDE.UI
{
    /// <summary>The names of the app views the IDE opens ("Resource.Package"); the app sets them.</summary>
    public static class ViewName
    {
        public static string PopupFullscreenVideoPlayer = string.Empty;
        public static string PopupWindowedVideoPlayer = string.Empty;
    }
}
