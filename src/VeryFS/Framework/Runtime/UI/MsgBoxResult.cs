namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// The numbers <see cref="UIModule.MsgBox(string, string, MsgBoxType, string, string, string)"/>
    /// gives back for the confirm button (the same as <see cref="MsgBoxRes.OK"/>):
    /// OK, or Yes in a yes/no box.
    /// </summary>
    public static class MsgBoxResult
    {
        public const int OK = (int)MsgBoxRes.OK;
        public const int YES = (int)MsgBoxRes.OK;
        public const int Yes = (int)MsgBoxRes.OK;
    }
}
