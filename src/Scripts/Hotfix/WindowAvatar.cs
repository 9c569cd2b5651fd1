namespace Scripts.Hotfix
{
    /// <summary>Names ("View.Package") of the windows and views the course proxy opens.</summary>
    public static class WindowAvatar
    {
        public const string PopupChallengeCompleteMorton = "PopupChallengeComplete.Morton";
        public const string PopupTakePhoto = "PopupTakePhoto.Morton";
        public const string PopupUnitFinish = "PopupUnitFinish.Morton";
        public const string PopupUnitFinishWithPractice = "PopupUnitFinishWithPractice.Morton";
        public const string PopupUnitFinishHighLight = "PopupUnitFinishHighLight.QuestionGold";

        /// <summary>The full-screen loading view shown while a course part is prepared.</summary>
        public const string View_UILoading = "Loading.Common";
    }
}
