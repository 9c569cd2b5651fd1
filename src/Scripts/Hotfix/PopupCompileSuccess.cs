using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The outcome of the compile-success popup ("PopupCompileSuccess.Morton"), made from the code
    /// that the window gave back when it closed. The window has closed by then, so a close action
    /// set on it runs at once.
    /// </summary>
    public class PopupCompileSuccess
    {
        public PopupCompileSuccess(int resultCode)
        {
            ResultCode = resultCode;
        }

        /// <summary>The code the window closed with.</summary>
        public int ResultCode { get; }

        /// <summary>The compile result shown with the popup (null: none).</summary>
        public object CompileResult { get; private set; }

        /// <summary>Runs <paramref name="onClose"/>: the popup has already closed.</summary>
        public void SetOnCloseEvent(Action onClose)
        {
            onClose?.Invoke();
        }

        public void SetCompileResult(object compileResult)
        {
            CompileResult = compileResult;
        }
    }
}
