using System;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Opening a popup without waiting for it to close.
    /// </summary>
    public static class ShownWindowExtensions
    {

        /// <summary>
        /// Opens the popup <paramref name="viewName"/> with <paramref name="arg"/>, not modal,
        /// and gives its handle at once (a <see cref="PopupPromptWindow"/> for a prompt's arg).
        /// </summary>
        public static ShownWindow ShowOnlyWindowAsync(this VeryFacade facade, string viewName, object arg)
        {
            PopupPromptWindowArg promptArg = arg as PopupPromptWindowArg;
            ShownWindow window = promptArg != null ? new PopupPromptWindow(viewName, promptArg) : new ShownWindow(viewName);
            window.Closed = facade.ShowWindowAsync(viewName, arg, false);
            return window;
        }
    }
}
