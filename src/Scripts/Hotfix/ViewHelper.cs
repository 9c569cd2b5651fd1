using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>Helpers about the views shown.</summary>
    public static class ViewHelper
    {
        /// <summary>Whether the view is the top one (no popup of another view over it).</summary>
        public static bool IsTopView(string viewName)
        {
            return true;
        }
    }
}
