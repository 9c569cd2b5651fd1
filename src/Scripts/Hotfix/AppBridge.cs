using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The app's common UI services for screens that are not views themselves.
    /// </summary>
    public class AppBridge
    {
        public static AppBridge Instance { get; } = new AppBridge();

        /// <summary>Shows a short tip (a hint that goes away by itself).</summary>
        public void ShowTip(string text)
        {
            UIModule.ShowHint(text);
        }
    }
}
