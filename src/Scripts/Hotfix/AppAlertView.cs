using System;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The app's alert box for errors: the shared message box with one button.
    /// </summary>
    public static class AppAlertView
    {
        /// <summary>
        /// Shows <paramref name="msg"/> under <paramref name="title"/> (none when null) and calls
        /// <paramref name="onClose"/> once the box is closed, whichever way.
        /// </summary>
        public static async void OpenError(string msg, string title, Action onClose)
        {
            await UIModule.MsgBox(title ?? string.Empty, msg, MsgBoxType.OK);
            onClose?.Invoke();
        }
    }
}
