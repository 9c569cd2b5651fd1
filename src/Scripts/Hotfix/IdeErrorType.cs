namespace Scripts.Hotfix
{
    /// <summary>The error code of an IDE run that AppProxy.IdeErrorCode holds until it is reported.</summary>
    public enum IdeErrorType
    {
        /// <summary>No error was recorded for the run.</summary>
        IdeErrorDefault = 0,
    }
}
