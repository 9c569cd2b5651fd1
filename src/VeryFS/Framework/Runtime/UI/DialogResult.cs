namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// The result a dialog's button gives (see <see cref="PopupWindow.LinkButtonResult(string, int)"/>);
    /// the same numbers as <see cref="MsgBoxRes"/>.
    /// </summary>
    public enum DialogResult
    {
        Close = MsgBoxRes.CLOSE,
        OK = MsgBoxRes.OK,
    }
}
