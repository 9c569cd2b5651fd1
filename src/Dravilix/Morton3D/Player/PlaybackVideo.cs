/*
 * Reads the replay video's url, type, name and cover image from config. Each one defaults to an
 * empty string, so none of them is null.
 */
using Dravilix.Morton3D.Player.Config;

namespace Dravilix.Morton3D.Player
{
    public class PlaybackVideo
    {
        public readonly string url;
        public readonly string type;
        public readonly string name;
        public readonly string coverImageUrl;

        public PlaybackVideo(IConfig config)
        {
            url = config.ReadString("url", string.Empty);
            type = config.ReadString("type", string.Empty);
            name = config.ReadString("name", string.Empty);
            coverImageUrl = config.ReadString("coverImageUrl", string.Empty);
        }
    }
}
