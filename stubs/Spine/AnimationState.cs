// Stand-in for the Spine runtime's Spine.AnimationState (the library is not here): tracks of
// animations whose time moves on with Update; Start, Complete and End fire as in Spine. An
// animation that the skeleton data lacks is added to it as an empty animation of length 0.
using System;
using System.Collections.Generic;

namespace Spine
{
    /// <summary>Plays animations on numbered tracks.</summary>
    public class AnimationState
    {
        private readonly SkeletonData data;
        private readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public AnimationState(SkeletonData data)
        {
            this.data = data ?? new SkeletonData();
        }

        /// <summary>Fired when any entry starts.</summary>
        public event TrackEntryDelegate Start;

        /// <summary>Fired each time any entry reaches the end of its animation.</summary>
        public event TrackEntryDelegate Complete;

        /// <summary>Fired when any entry is replaced or cleared.</summary>
        public event TrackEntryDelegate End;

        /// <summary>Speed factor of every track.</summary>
        public float TimeScale { get; set; } = 1f;

        /// <summary>Plays the animation named <paramref name="animationName"/> on a track, replacing what was there.</summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            Animation animation = data.FindAnimation(animationName);
            if (animation == null)
            {
                animation = new Animation(animationName, 0f);
                data.Animations.Add(animation);
            }
            return SetAnimation(trackIndex, animation, loop);
        }

        /// <summary>Plays <paramref name="animation"/> on a track, replacing what was there.</summary>
        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null)
            {
                throw new ArgumentNullException("animation");
            }
            ClearTrack(trackIndex);
            while (tracks.Count <= trackIndex)
            {
                tracks.Add(null);
            }
            TrackEntry entry = new TrackEntry(trackIndex, animation, loop);
            tracks[trackIndex] = entry;
            return entry;
        }

        /// <summary>Plays the empty animation on a track, mixing out over <paramref name="mixDuration"/> seconds.</summary>
        public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
        {
            return SetAnimation(trackIndex, new Animation("<empty>", 0f), false);
        }

        /// <summary>The entry playing on a track, or null.</summary>
        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex >= 0 && trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        /// <summary>Stops the animation of a track (its End event fires).</summary>
        public void ClearTrack(int trackIndex)
        {
            TrackEntry old = GetCurrent(trackIndex);
            if (old == null)
            {
                return;
            }
            tracks[trackIndex] = null;
            old.FireEnd();
            Raise(End, old);
        }

        /// <summary>Stops every track.</summary>
        public void ClearTracks()
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                ClearTrack(i);
            }
        }

        /// <summary>Moves every track on by <paramref name="delta"/> seconds and fires the events that fall due.</summary>
        public void Update(float delta)
        {
            float d = delta * TimeScale;
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry e = tracks[i];
                if (e == null)
                {
                    continue;
                }
                if (!e.startFired)
                {
                    e.startFired = true;
                    e.FireStart();
                    Raise(Start, e);
                    if (tracks[i] != e)
                    {
                        continue;
                    }
                }
                e.TrackTime += d * e.TimeScale;
                float duration = e.Animation.Duration;
                int done;
                if (duration <= 0f)
                {
                    done = e.Loop ? e.completions + 1 : 1;
                }
                else
                {
                    done = (int)Math.Floor(e.TrackTime / duration);
                    if (!e.Loop)
                    {
                        done = Math.Min(done, 1);
                    }
                }
                while (e.completions < done && tracks[i] == e)
                {
                    e.completions++;
                    e.FireComplete();
                    Raise(Complete, e);
                }
            }
        }

        private static void Raise(TrackEntryDelegate handler, TrackEntry e)
        {
            if (handler != null)
            {
                handler(e);
            }
        }
    }
}
