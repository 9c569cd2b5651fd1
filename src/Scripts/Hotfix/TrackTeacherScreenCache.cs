using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>What the teacher's screen shows of a student. Values follow the natural order.</summary>
    public enum TrackTeacherScreenType
    {
        TurtleTake,
    }

    /// <summary>An event for the teacher's screen.</summary>
    public class TrackTeacherScreenInfo
    {
        public TrackTeacherScreenType EventType;
        public List<string> Datas;
        public DateTime Time;
    }

    /// <summary>The events for the teacher's screen not yet sent.</summary>
    public class TrackTeacherScreenCache
    {
        public static readonly TrackTeacherScreenCache Instance = new TrackTeacherScreenCache();

        public List<TrackTeacherScreenInfo> Items { get; } = new List<TrackTeacherScreenInfo>();

        public void Add(TrackTeacherScreenInfo info)
        {
            Items.Add(info);
        }
    }
}
