// Stand-in for the Spine runtime's Spine.TrackEntry (the library is not here): one animation
// playing on a track of an AnimationState, with its time and its Start/Complete/End events.
namespace Spine
{
    /// <summary>Handler of a track entry event.</summary>
    public delegate void TrackEntryDelegate(TrackEntry trackEntry);

    /// <summary>An animation set on a track.</summary>
    public class TrackEntry
    {
        internal bool startFired;
        internal int completions;

        internal TrackEntry(int trackIndex, Animation animation, bool loop)
        {
            TrackIndex = trackIndex;
            Animation = animation;
            Loop = loop;
        }

        /// <summary>Fired when the entry starts playing.</summary>
        public event TrackEntryDelegate Start;

        /// <summary>Fired each time the animation reaches its end (every loop for looping entries).</summary>
        public event TrackEntryDelegate Complete;

        /// <summary>Fired when the entry is replaced or its track is cleared.</summary>
        public event TrackEntryDelegate End;

        /// <summary>The track the entry plays on.</summary>
        public int TrackIndex { get; private set; }

        /// <summary>The animation played.</summary>
        public Animation Animation { get; private set; }

        /// <summary>Whether the animation repeats.</summary>
        public bool Loop { get; set; }

        /// <summary>Seconds the entry has played (scaled).</summary>
        public float TrackTime { get; set; }

        /// <summary>Speed factor of this entry.</summary>
        public float TimeScale { get; set; } = 1f;

        /// <summary>True once the animation has played to its end at least once.</summary>
        public bool IsComplete
        {
            get { return TrackTime >= Animation.Duration; }
        }

        internal void FireStart()
        {
            TrackEntryDelegate h = Start;
            if (h != null)
            {
                h(this);
            }
        }

        internal void FireComplete()
        {
            TrackEntryDelegate h = Complete;
            if (h != null)
            {
                h(this);
            }
        }

        internal void FireEnd()
        {
            TrackEntryDelegate h = End;
            if (h != null)
            {
                h(this);
            }
        }

        public override string ToString()
        {
            return Animation == null ? "<none>" : Animation.Name;
        }
    }
}
