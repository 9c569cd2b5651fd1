namespace Scripts.Hotfix
{
    /// <summary>
    /// Error codes sent with MortonLearningProxy.TrackError; the numbers are the ones the other
    /// IDEs' save paths send for the same failures.
    /// </summary>
    public enum EErrorType
    {
        /// <summary>An upload of the code came back without a URL ("提交失败").</summary>
        EET_UploadError = 2003,
        /// <summary>A save threw.</summary>
        EET_UploadException = 2007,
    }
}
