/*
 * Plays face-following animations through two delegates supplied by the owner: playGif(assetKey,
 * playOnce) and isGifCompleted. A negative position means no face and shows a looping no-face
 * clip. The first face after none always starts at the centre segment. A later change plays a
 * one-shot transition clip from the old segment to the new one. The owner must call Tick
 * repeatedly; once the one-shot reports completion, Tick switches to the looping clip of the new
 * segment. Asset names are one-based, so segment 0 maps to E1.
 */
using System;
using System.Collections.Generic;

namespace HardwarePlugin.Boards.PriviLio
{
    public sealed class PriviLioFaceFollowController
    {
        private const string AssetRoot = "video/privilio/face_follow/";
        private const string AssetExtension = ".bytes";
        private const int NoFace = -1;
        private const int CenterSegment = 2;
        private const int SegmentMin = 0;
        private const int SegmentMax = 4;

        private readonly Action<string, bool> _playGif;
        private readonly Func<bool> _isGifCompleted;
        private bool _enabled;
        private bool _transitionStarted;
        /// <summary>
        /// Holds NoFace until a face is seen; otherwise it is a segment index from 0 to 4.
        /// </summary>
        private int _lastPos = NoFace;

        public PriviLioFaceFollowController(Action<string, bool> playGif, Func<bool> isGifCompleted)
        {
            _playGif = playGif ?? throw new ArgumentNullException(nameof(playGif));
            _isGifCompleted = isGifCompleted ?? throw new ArgumentNullException(nameof(isGifCompleted));
        }

        public bool IsEnabled => _enabled;

        public void Enable()
        {
            _enabled = true;
            // Enable starts from the no-face loop, so the next face position snaps to the centre.
            _lastPos = NoFace;
            _transitionStarted = false;
            PlayLoop(NoFaceAsset());
        }

        public void Disable()
        {
            _enabled = false;
            _lastPos = NoFace;
            _transitionStarted = false;
        }

        public void OnFacePositionUpdate(int pos)
        {
            if (!_enabled) return;
            if (pos < 0)
            {
                // Only the first loss of a face switches clips; repeated negative positions do not
                // restart the no-face loop.
                if (_lastPos != NoFace)
                {
                    _lastPos = NoFace;
                    _transitionStarted = false;
                    PlayLoop(NoFaceAsset());
                }
                return;
            }

            // Out-of-range positions are clamped: 7 becomes 4 and is treated as the right edge.
            pos = Clamp(pos, SegmentMin, SegmentMax);
            // The reported position is ignored on first sight: pos 4 after no face still plays
            // E3.bytes, and a later update to 4 plays the M3-5 transition.
            if (_lastPos == NoFace)
            {
                _lastPos = CenterSegment;
                _transitionStarted = true;
                PlayLoop(SegmentAsset(CenterSegment));
                return;
            }

            // Segments may be skipped. For example, lastPos 1 and pos 3 play M2-4.bytes once, and
            // Tick then loops E4.bytes. Updates arriving mid-transition start a new transition
            // from the new _lastPos.
            if (pos != _lastPos)
            {
                PlayOnce(TransitionAsset(_lastPos, pos));
                _lastPos = pos;
                _transitionStarted = true;
            }
        }

        /// <summary>
        /// Does nothing unless a clip was started by a position update and has not yet been
        /// followed by its loop.
        /// </summary>
        public void Tick()
        {
            if (!_enabled || !_transitionStarted) return;
            if (_isGifCompleted())
            {
                PlayLoop(SegmentAsset(_lastPos));
                _transitionStarted = false;
            }
        }

        public Dictionary<string, object> Snapshot()
        {
            return new Dictionary<string, object>
            {
                { "enabled", _enabled },
                { "lastPos", _lastPos },
                { "transitionStarted", _transitionStarted }
            };
        }

        private void PlayLoop(string assetKey)
        {
            _playGif(assetKey, false);
        }

        private void PlayOnce(string assetKey)
        {
            _playGif(assetKey, true);
        }

        private static string NoFaceAsset()
        {
            return AssetRoot + "noface" + AssetExtension;
        }

        private static string SegmentAsset(int pos)
        {
            return AssetRoot + "E" + (pos + 1) + AssetExtension;
        }

        private static string TransitionAsset(int from, int to)
        {
            return AssetRoot + "M" + (from + 1) + "-" + (to + 1) + AssetExtension;
        }

        private static int Clamp(int value, int min, int max)
        {
            if (value < min) return min;
            return value > max ? max : value;
        }
    }
}
