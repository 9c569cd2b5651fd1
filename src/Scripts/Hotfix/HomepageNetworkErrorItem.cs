/*
 * Network-error panel whose retry button calls ViewTaskQueue.Instance.Retry; HomepageTabContent
 * passes every status on to it.
 */
using FairyGUI;

namespace Scripts.Hotfix
{
    internal class HomepageNetworkErrorItem: StatusItem
    {
        public HomepageNetworkErrorItem(GComponent root) : base (root)
        {
            root.GetChild("btnRetry").RegisterClick(() =>
            {
                ViewTaskQueue.Instance.Retry();
            });
        }
    }
}
