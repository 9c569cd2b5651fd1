namespace Scripts.Hotfix
{
    /// <summary>Names used by the sport lessons' network tracking.</summary>
    public static class MortonLess4SportNetwork
    {
        /// <summary>The scene a tracked IoT/code event comes from (server numbers unknown: natural order).</summary>
        public enum TrackIOTSceneType
        {
            Code,
            Hardware,
        }
    }
}
