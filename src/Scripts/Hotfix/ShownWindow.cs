using System;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A popup opened without waiting for it to close (VeryFacade.ShowOnlyWindowAsync): the
    /// caller keeps this handle and hides the popup itself.
    /// </summary>
    public class ShownWindow
    {
        /// <summary>The view name the popup was opened under.</summary>
        public string ViewName { get; private set; }

        /// <summary>Completes with the popup's result when it hides.</summary>
        public VeryFS.Utilities.Async.FSTask<int> Closed { get; internal set; }

        public ShownWindow(string viewName)
        {
            ViewName = viewName;
        }

        /// <summary>Hides the popup if it is still showing.</summary>
        public void HideWindow()
        {
            ViewComponent view = VeryFacade.Instance.GetView(ViewName);
            if (view != null && view.Object != null && view.Object.IsShowing)
            {
                view.Object.Hide();
            }
        }
    }
}
