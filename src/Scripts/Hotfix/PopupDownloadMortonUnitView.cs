namespace Scripts.Hotfix
{
    /// <summary>The unit download popup ("PopupDownloadMortonUnitView.Universal"): what its window gives back.</summary>
    public static class PopupDownloadMortonUnitView
    {
        /// <summary>The popup's results.</summary>
        public enum E_ResultCode
        {
            /// <summary>The download finished and the chapters were asked for (PopupDownloadMortonUnitMediator closes with 1).</summary>
            PopupComplete = 1,
        }
    }
}
