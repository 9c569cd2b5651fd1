// Stand-in for the block IDE's ScratchIDE.Common.ProjectCaptureUtil (the block IDE and its
// renderer are not here): thumbnails of the IDE screen. Nothing is drawn, so no capture exists.
using System.Threading.Tasks;
using Storage;

namespace ScratchIDE.Common
{
    /// <summary>Captures the IDE screen as a thumbnail asset.</summary>
    public static class ProjectCaptureUtil
    {
        /// <summary>
        /// A thumbnail of the screen scaled to <paramref name="width"/> x <paramref name="height"/>;
        /// null, since nothing is rendered here to capture.
        /// </summary>
        public static Task<TextureAsset> TryCreateThumb(int width, int height)
        {
            return Task.FromResult<TextureAsset>(null);
        }
    }
}
