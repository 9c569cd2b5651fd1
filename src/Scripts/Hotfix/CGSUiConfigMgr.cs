namespace Scripts.Hotfix
{
    /// <summary>
    /// The challenge (CGS) screens' look settings. Their maps come from
    /// <see cref="Scripts.Application.Models.MapConfigData"/>, which the tables fill, so nothing is
    /// left to set up here.
    /// </summary>
    public static class CGSUiConfigMgr
    {
        /// <summary>Readies the challenge screens' settings before the course data loads.</summary>
        public static void Init()
        {
        }
    }
}
