namespace Scripts.Hotfix
{
    /// <summary>
    /// The result number of a U3D track event (the "res" of AppProxy.BuildTrackU3DData): 0 when
    /// the tracked step succeeded, -1 when it failed.
    /// </summary>
    public static class FlagTrackResultType
    {
        public const int SUCCEED = 0;
    }
}
