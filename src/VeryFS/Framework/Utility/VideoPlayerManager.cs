using System.Collections.Generic;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Video;
using VeryFS.Framework.Runtime;

namespace VeryFS.Framework.Utility
{
    /// <summary>
    /// Lends out video players and takes them back: engine video players that draw into a render
    /// texture of the size asked for, and AVPro media players. Each player lives on its own game
    /// object under the manager's; a player given back is stopped and kept for the next caller.
    /// </summary>
    public class VideoPlayerManager : MonoSingleton<VideoPlayerManager>
    {
        private static readonly Stack<VideoPlayer> FreeVideoPlayers = new Stack<VideoPlayer>();
        private static readonly Stack<MediaPlayer> FreeAVProPlayers = new Stack<MediaPlayer>();

        /// <summary>
        /// An engine video player for a URL, not playing, that draws into a render texture of
        /// <paramref name="width"/> × <paramref name="height"/>.
        /// </summary>
        public static VideoPlayer GetVideoPlayer(int width, int height)
        {
            VideoPlayer player = null;
            while (player == null && FreeVideoPlayers.Count > 0)
            {
                player = FreeVideoPlayers.Pop();
            }
            if (player == null)
            {
                GameObject holder = new GameObject("VideoPlayer");
                holder.transform.SetParent(Instance.transform);
                player = holder.AddComponent<VideoPlayer>();
            }
            player.gameObject.SetActive(true);
            player.source = VideoSource.Url;
            player.playOnAwake = false;
            player.isLooping = false;
            player.playbackSpeed = 1f;
            player.renderMode = VideoRenderMode.RenderTexture;
            RenderTexture texture = player.targetTexture;
            if (texture == null || texture.width != width || texture.height != height)
            {
                if (texture != null)
                {
                    texture.Release();
                }
                player.targetTexture = new RenderTexture(width, height, 0);
            }
            return player;
        }

        /// <summary>Takes back a player of <see cref="GetVideoPlayer"/>: it is stopped and kept.</summary>
        public static void ReleaseVideoPlayer(VideoPlayer player)
        {
            if (player == null)
            {
                return;
            }
            player.Stop();
            player.url = null;
            player.gameObject.SetActive(false);
            FreeVideoPlayers.Push(player);
        }

        /// <summary>An AVPro media player, not playing.</summary>
        public static MediaPlayer GetAVProPlayer()
        {
            MediaPlayer player = null;
            while (player == null && FreeAVProPlayers.Count > 0)
            {
                player = FreeAVProPlayers.Pop();
            }
            if (player == null)
            {
                GameObject holder = new GameObject("AVProPlayer");
                holder.transform.SetParent(Instance.transform);
                player = holder.AddComponent<MediaPlayer>();
            }
            player.gameObject.SetActive(true);
            return player;
        }

        /// <summary>Takes back a player of <see cref="GetAVProPlayer"/>: it is stopped and kept.</summary>
        public static void ReleaseAVProPlayer(MediaPlayer player)
        {
            if (player == null)
            {
                return;
            }
            player.Stop();
            player.gameObject.SetActive(false);
            FreeAVProPlayers.Push(player);
        }
    }
}
