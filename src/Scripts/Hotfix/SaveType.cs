namespace Scripts.Hotfix
{
    /// <summary>
    /// Save kinds of an answer (AnswerBuildParam.SaveType). AUTOSAVE is 1, the kind an auto-save
    /// forces in AnswerBuildParam.Builder.SetCommitEventType.
    /// </summary>
    public static class SaveType
    {
        public const int AUTOSAVE = 1;
    }
}
