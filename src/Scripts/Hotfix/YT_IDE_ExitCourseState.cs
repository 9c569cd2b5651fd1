namespace Scripts.Hotfix
{
    /// <summary>
    /// The body of EVT_IDE_EXITCOURSE_STATE as a number: the same numbers as
    /// <see cref="LitJson.PopUpMsgExitCourseState"/>, and <see cref="ERR"/> when leaving failed.
    /// </summary>
    public enum YT_IDE_ExitCourseState
    {
        SHOW = 0,
        CERTAIN = 1,
        CANCEL = 2,
        ERR = 3,
    }
}
