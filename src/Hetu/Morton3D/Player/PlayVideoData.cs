using System;
using UnityEngine;

namespace Hetu.Morton3D.Player
{
    /// <summary>
    /// What a video popup is opened with: the video, whether it loops, whether the popup closes
    /// when the video stops, and what is called when the popup is closed.
    /// </summary>
    public class PlayVideoData
    {
        /// <summary>The video's address (a web address or a local path).</summary>
        public string url;

        /// <summary>The kind of video: 1 a normal video with its control bar; anything else a cutscene.</summary>
        public int type;

        /// <summary>Whether the video starts again when it ends.</summary>
        public bool loop;

        /// <summary>Whether the popup closes when the video stops.</summary>
        public bool closeWhenStop;

        /// <summary>Called when the popup is closed.</summary>
        public Action callback;

        /// <summary>Whether a windowed popup opens maximized.</summary>
        public bool maximizeWindow;

        /// <summary>
        /// Where a windowed popup sits: "top left", "top", "top right", "left", "right",
        /// "bottom left", "bottom", "bottom right"; anything else centres it.
        /// </summary>
        public string anchor;

        /// <summary>Added to the anchored position of a windowed popup.</summary>
        public Vector2 offset;
    }
}
