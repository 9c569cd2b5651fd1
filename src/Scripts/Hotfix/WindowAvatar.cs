namespace Scripts.Hotfix
{
    /// <summary>Names ("View.Package") of the windows and views the course proxy opens.</summary>
    public static class WindowAvatar
    {
        public const string PopupChallengeCompleteMorton = HotViewName.PopupChallengeComplete;
        public const string PopupTakePhoto = "PopupTakePhoto.Morton";
        public const string PopupUnitFinish = HotViewName.PopupUnitFinish;
        public const string PopupUnitFinishWithPractice = HotViewName.PopupUnitFinishPractice;
        public const string PopupUnitFinishHighLight = HotViewName.PopupUnitFinishHighLight;

        /// <summary>The full-screen loading view shown while a course part is prepared.</summary>
        public const string View_UILoading = "Loading.Common";
    }
}
