namespace Scripts.Hotfix
{
    /// <summary>The save kind of a committed answer (AnswerBuildParam.Builder.SetSaveType).</summary>
    public static class AnswerSaveType
    {
        /// <summary>Saved automatically (the kind an auto-save event forces).</summary>
        public const int AutoSaved = 1;

        /// <summary>Saved by the pupil.</summary>
        public const int UserSaved = 2;
    }
}
