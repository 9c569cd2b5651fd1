using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>The message box pop-up: the results its buttons give (the numbers of <see cref="MsgBoxRes"/>).</summary>
    public static class PopupMsgBox
    {
        public enum DialogResult
        {
            Close = MsgBoxRes.CLOSE,
            Ok = MsgBoxRes.OK,
        }
    }
}
