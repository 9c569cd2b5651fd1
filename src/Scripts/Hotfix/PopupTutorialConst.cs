namespace Scripts.Hotfix
{
    /// <summary>Keys of the popup tutorial tips.</summary>
    public static class PopupTutorialConst
    {
        /// <summary>The tip shown over the code IDE once its first tutorial ends.</summary>
        public const string IDE_SHOW_TIP = "IDE_SHOW_TIP";
    }
}
