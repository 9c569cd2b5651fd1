using System.Collections.Generic;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Video;

namespace VeryFS.Framework.Utility
{
    /// <summary>
    /// Keeps the app's video players: each player is a component on its own game object under the
    /// manager's object (which survives scene loads); a released player is stopped, set inactive
    /// and handed out again by the next Get.
    /// </summary>
    public class VideoPlayerManager : MonoBehaviour
    {
        private static VideoPlayerManager _instance;

        private readonly Stack<MediaPlayer> _idleAVProPlayers = new Stack<MediaPlayer>();
        private readonly Stack<VideoPlayer> _idleVideoPlayers = new Stack<VideoPlayer>();

        /// <summary>The manager, made on first use.</summary>
        public static VideoPlayerManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject("VideoPlayerManager");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<VideoPlayerManager>();
                }
                return _instance;
            }
        }

        /// <summary>An AVPro player, idle or new.</summary>
        public static MediaPlayer GetAVProPlayer()
        {
            VideoPlayerManager manager = Instance;
            while (manager._idleAVProPlayers.Count > 0)
            {
                MediaPlayer idle = manager._idleAVProPlayers.Pop();
                if (idle != null)
                {
                    idle.gameObject.SetActive(true);
                    return idle;
                }
            }
            GameObject go = new GameObject("AVProPlayer");
            go.transform.SetParent(manager.transform);
            return go.AddComponent<MediaPlayer>();
        }

        /// <summary>Stops <paramref name="player"/> and keeps it for the next <see cref="GetAVProPlayer"/>.</summary>
        public static void ReleaseAVProPlayer(MediaPlayer player)
        {
            if (player == null)
            {
                return;
            }
            player.Stop();
            player.gameObject.SetActive(false);
            Instance._idleAVProPlayers.Push(player);
        }

        /// <summary>
        /// An engine video player, idle or new, that plays from a URL into a
        /// <paramref name="width"/> x <paramref name="height"/> target texture.
        /// </summary>
        public static VideoPlayer GetVideoPlayer(int width, int height)
        {
            VideoPlayerManager manager = Instance;
            VideoPlayer player = null;
            while (player == null && manager._idleVideoPlayers.Count > 0)
            {
                player = manager._idleVideoPlayers.Pop();
            }
            if (player == null)
            {
                GameObject go = new GameObject("VideoPlayer");
                go.transform.SetParent(manager.transform);
                player = go.AddComponent<VideoPlayer>();
                player.source = VideoSource.Url;
                player.playOnAwake = false;
            }
            player.gameObject.SetActive(true);
            RenderTexture target = player.targetTexture;
            if (target == null || target.width != width || target.height != height)
            {
                player.targetTexture = new RenderTexture(width, height, 0);
            }
            return player;
        }

        /// <summary>Stops <paramref name="player"/> and keeps it for the next <see cref="GetVideoPlayer"/>.</summary>
        public static void ReleaseVideoPlayer(VideoPlayer player)
        {
            if (player == null)
            {
                return;
            }
            player.Stop();
            player.gameObject.SetActive(false);
            Instance._idleVideoPlayers.Push(player);
        }
    }
}
