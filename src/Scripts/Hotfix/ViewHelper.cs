using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>Helpers about the views shown.</summary>
    public static class ViewHelper
    {
        /// <summary>
        /// Whether the view is the top one: the top window shown on the stage is the view's own
        /// (windows are named after their views), or no window is shown.
        /// </summary>
        public static bool IsTopView(string viewName)
        {
            for (int i = GRoot.inst.numChildren - 1; i >= 0; i--)
            {
                if (GRoot.inst.GetChildAt(i) is Window window)
                {
                    return window.name == viewName;
                }
            }
            return true;
        }
    }
}
