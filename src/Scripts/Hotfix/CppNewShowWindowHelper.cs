/*
 * Static pass-through that opens a window by view name through the shared VeryFacade instance.
 */
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class CppNewShowWindowHelper
    {
        public static void ShowWindowAsync(string viewName, object[] args = null, bool modal = true)
        {
            VeryFacade.Instance.ShowWindowAsync(viewName, args, modal);
        }
    }
}
