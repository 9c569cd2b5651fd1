using FairyGUI;

namespace VeryFS.Framework.Runtime
{
    /// <summary>The window of a message box.</summary>
    public class MsgBoxWindow : PopupWindow
    {
        /// <summary>The text field of the box's prompt (its content child "prompt").</summary>
        public GTextField promptTextField
        {
            get { return contentPane != null ? contentPane.GetChild("prompt") as GTextField : null; }
        }
    }
}
