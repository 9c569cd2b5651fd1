namespace Scripts.Hotfix
{
    /// <summary>
    /// Key learning events for the analytics log.
    /// </summary>
    public static class TeaCatKeyEventCollect
    {
        /// <summary>Logs a code submission (homework or class work) with its code length.</summary>
        public static void TrackSubmitCommitEvent(bool isHomework, string code)
        {
            IL2Log.LogOnline($"submit_commit homework={isHomework} code_length={(code == null ? 0 : code.Length)}", "TeaCatKeyEventCollect");
        }
    }
}
