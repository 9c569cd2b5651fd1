namespace LitJson
{
    /// <summary>
    /// The states of the "leave the course?" message box of the block IDE, sent as the body of
    /// EVT_IDE_EXITCOURSE_STATE: shown, leaving confirmed, leaving cancelled.
    /// </summary>
    public enum PopUpMsgExitCourseState
    {
        State_Show = 0,
        State_Certain = 1,
        State_Cancel = 2,
    }
}
