using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Short messages to the user that go away by themselves ("toasts"), shown as the framework's
    /// hint over everything.
    /// </summary>
    public static class ToastUtil
    {
        /// <summary>Shows an informational toast.</summary>
        public static void Info(string text)
        {
            UIModule.ShowHint(text);
        }
    }
}
