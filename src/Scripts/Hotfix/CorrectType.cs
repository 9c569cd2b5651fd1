namespace Scripts.Hotfix
{
    public enum CorrectType
    {
        NONE = 0,
        AUTO = 1,
        MANUAL = 2,
        AUTO_COMMIT = 3
    }

    public enum CorrectedStatus
    {
        WaitCorrected = 0,
        Corrected = 1,
        /// <summary>Marked, with a low score: the pupil is asked to correct the work.</summary>
        Correct = 2
    }
}
