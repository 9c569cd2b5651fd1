/*
 * Draws an on-screen debug overlay for video caching and playback. Create makes a persistent
 * GameObject whose OnGUIObject component forwards Unity's OnGUI calls to this instance, and
 * Dispose destroys that object. The setters only store state. OnGUI reads that state on every GUI
 * pass and prints one line per caching trigger, then, when enabled, the playing trigger and the
 * last seek interval.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// 视频播放 sdk 调试信息显示工具
    /// </summary>
    internal class VideoPlayerStreamingDebug
    {
        private List<VideoCacheTrigger>     triggers;
        private VideoCacheTrigger           playingVideo;
        private float                       seekTime;
        private bool                        showPlaying;
        private GUIStyle                    style;
        private GameObject                  go;

        public static VideoPlayerStreamingDebug Create()
        {
            GameObject root = new GameObject("VideoPlayerStreamingDebug");
            OnGUIObject onGUIObject = root.AddComponent<OnGUIObject>();
            VideoPlayerStreamingDebug debug = new VideoPlayerStreamingDebug();
            // Hooking this delegate is what makes OnGUI run at all.
            onGUIObject.OnGUIAction = debug.OnGUI;
            debug.go = onGUIObject.gameObject;

            // Keeps the overlay alive across scene loads until Dispose is called.
            Object.DontDestroyOnLoad(root.gameObject);
            return debug;
        }

        public void Dispose()
        {
            Object.Destroy(go);
        }

        /// <summary>
        /// Stores the caller's list by reference, so triggers added to it later appear without
        /// calling this again.
        /// </summary>
        public void SetCachingVideo(List<VideoCacheTrigger> triggers)
        {
            this.triggers = triggers;
        }

        /// <summary>
        /// Passing show as true with a null video prints the line saying playback uses the normal
        /// path with no cached video.
        /// </summary>
        public void SetShowPlayingInfo(bool show, VideoCacheTrigger video = null)
        {
            playingVideo = video;
            showPlaying = show;
        }

        public void SetLastSeekTime(float seekTime)
        {
            this.seekTime = seekTime;
        }

        private void OnGUI()
        {
            // The style is created lazily inside OnGUI, where GUI.skin can be read, and is reused
            // on later passes.
            if (style == null)
            {
                style = new GUIStyle(GUI.skin.label);
                style.fontSize = 24;
                style.normal.textColor = Color.red;
                style.hover.textColor = Color.red;
            }

            {
                GUILayout.BeginVertical();
                // triggers is read here without a null check, so SetCachingVideo must have
                // supplied a list before the first GUI pass.
                if(triggers.Count > 0)
                {
                    for (int i = 0; i < triggers.Count; i++)
                    {
                        var video = triggers[i];
                        // A progress of 100 or more is shown as fully cached, matching
                        // VideoCacheTrigger's percentage scale.
                        if(video.progress >= 100)
                            GUILayout.Label($"【提前缓冲信息】已缓冲视频,名字={video.video?.uniqueName}-{video.fileName}, 进度 ={video.progress}", style);
                        else
                            GUILayout.Label($"【提前缓冲信息】正在缓冲视频,名字={video.video?.uniqueName}-{video.fileName}, 进度 ={video.progress}", style);
                    }
                }
                else
                {
                    GUILayout.Label($"【提前缓冲信息】没有缓冲视频", style);
                }

                if(showPlaying)
                {
                    GUILayout.Label("");
                    if (playingVideo != null)
                    {
                        GUILayout.Label($"【播放信息】上一次缓冲正常，已缓冲进度{playingVideo.progress}, 名字={playingVideo.video?.uniqueName}-{playingVideo.fileName}", style);
                    }
                    else
                    {
                        GUILayout.Label($"【播放信息】没有缓冲视频，普通流程播放视频中", style);
                    }

                    // A seek time of 0 or less is hidden.
                    if (seekTime > 0)
                    {
                        GUILayout.Label($"【上一次Seek信息】时间间隔：{seekTime}", style);
                    }
                }

                GUILayout.EndVertical();
            }
        }
    }
}
