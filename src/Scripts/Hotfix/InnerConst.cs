namespace Scripts.Hotfix
{
    /// <summary>Names of the hot-update assembly's own views and their package.</summary>
    public static class InnerConst
    {
        /// <summary>The package (asset bundle) that holds the hot-update views.</summary>
        public const string _assetBundleName = "hotfix";

        /// <summary>The homework window where a third party corrects the pupil's answer.</summary>
        public const string NEW_HOMEWORK_THIRD_PART_ANSWER_QUESTION_VIWE = "NewHomeworkThirdPartAnswerQuestionView";
    }
}
