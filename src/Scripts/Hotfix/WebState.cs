namespace Scripts.Hotfix
{
    /// <summary>
    /// How far the live room's class web page has come; 0 means no page. The states only go up,
    /// so "at least loaded" is a comparison with <see cref="evt_loaded"/>.
    /// </summary>
    public enum WebState
    {
        /// <summary>The page is being created and loaded.</summary>
        evt_load = 1,

        /// <summary>The page has loaded.</summary>
        evt_loaded = 2,

        /// <summary>The page was told to load the teacher's slides.</summary>
        evt_load_ppt = 3,

        /// <summary>The page reported that the slides have loaded ("OnPPTLoaded").</summary>
        evt_ppt_load = 4,
    }
}
