namespace Scripts.Hotfix
{
    /// <summary>
    /// Results of the course-node events sent with <see cref="AppProxy.BuildTrackU3DData(string, LitJson.JsonData, int)"/>:
    /// a normal event is result 0.
    /// </summary>
    public enum TrackNodeEvent
    {
        TRACK_EVENT_NORMAL = 0,
    }
}
