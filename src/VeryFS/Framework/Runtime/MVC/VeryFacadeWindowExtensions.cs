using VeryFS.Utilities.Async;

namespace VeryFS.Framework.Runtime.MVC
{
    /// <summary>Window calls that name a view together with its package.</summary>
    public static class VeryFacadeWindowExtensions
    {
        /// <summary>Whether the view <paramref name="viewName"/> (of package <paramref name="bundleName"/>) is showing.</summary>
        public static bool IsOpenWindow(this VeryFacade facade, string bundleName, string viewName)
        {
            return facade.IsViewShowing(viewName);
        }

        /// <summary>Hides the view <paramref name="viewName"/> and removes its mediators, if it is showing.</summary>
        public static FSTask HideWindowAsync(this VeryFacade facade, string bundleName, string viewName)
        {
            ViewComponent view = facade.GetView(viewName);
            if (view != null && view.Object.IsShowing)
            {
                view.RemoveMediators();
                view.Object.Hide();
            }
            return FSTask.Empty;
        }
    }
}
