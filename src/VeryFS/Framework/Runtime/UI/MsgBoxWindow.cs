namespace VeryFS.Framework.Runtime
{
    /// <summary>The window of the shared message box ("MsgBox.Common").</summary>
    public class MsgBoxWindow : PopupWindow
    {
    }
}
