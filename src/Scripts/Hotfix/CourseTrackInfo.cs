namespace Scripts.Hotfix
{
    /// <summary>Whether the current class is being tracked (entered and not yet ended).</summary>
    public class CourseTrackInfo
    {
        public bool isTracking;

        /// <summary>
        /// Before ending a class track: <paramref name="isTrack"/> is true when the class is not tracked,
        /// so the caller enters it again.
        /// </summary>
        public void TryBeforeTrackClassEnd(out bool isTrack)
        {
            isTrack = !isTracking;
        }
    }
}
