/*
 * Applies the course lock state to the UI after a 100 ms delay. CheckNodeLock shows, refreshes or
 * hides the node lock popup depending on whether the current node is locked. CheckScreenLock does
 * the same for the full-screen lock popup, driven by lockScreenData.LockFullScreen. Both checks
 * are started without being awaited, so exceptions after their first await do not reach the catch
 * in ExecuteAsync.
 */
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using static VeryFS.Framework.Runtime.UIModule;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    public class LockScreenCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        private async void ExecuteAsync(INotification notification)
        {
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;

            var lsd = courseProxy.lockScreenData;

            // When the screen is locked and the course is not in Morton, nothing is updated.
            if (lsd.LockScreen && !courseProxy.IsInMorton) return;

            try
            {
                // The lock state is read by the checks after this delay, not at notification time.
                await FSTask.Delay(100);
                CheckNodeLock();
                CheckScreenLock();
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("LockScreenCommand ExecuteAsync {0}", e.Message);
            }
        }


        private async void CheckNodeLock()
        {
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;

            var lsd = courseProxy.lockScreenData;

            var lockNodeViewMediator = Facade.RetrieveMediator(PopupLockNodeMediator.NAME) as PopupLockNodeMediator;
            // The popup is opened or refreshed when the current node is locked and either no
            // mediator is registered or a mobile browser is open. Example: locked node, popup
            // already shown, no mobile browser leads to the else-if branch, which refreshes masks
            // only if LockScreen is set.
            if (courseProxy.LearningProxy.IsCurNodeLockedScreen() && (lockNodeViewMediator == null || UIUtil.MobileBrowsers.Count>0))
            {
                lockNodeViewMediator = Facade.RetrieveMediator(PopupLockNodeMediator.NAME) as PopupLockNodeMediator;

                if (lockNodeViewMediator == null)
                {
                   await Facade.ShowWindowAsync(ViewNames.PopupLockNode_Main, null, false);
                }
                else lockNodeViewMediator.UpdateMasks();
            }
           
            else if (lsd.LockScreen && lockNodeViewMediator!=null)
            {
                lockNodeViewMediator.UpdateMasks();
            }

            // Whatever branch ran above, an unlocked node hides an existing popup; with no
            // mediator there is nothing to hide.
            if(!courseProxy.LearningProxy.IsCurNodeLockedScreen())
            {
                var window = lockNodeViewMediator?.ViewComponent as PopupWindow;
                if(window != null)
                {
                    window.Hide();
                }
            }
        }

        private async void CheckScreenLock()
        {
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;

            var lsd = courseProxy.lockScreenData;

            var lockScreenViewMediator = Facade.RetrieveMediator(PopupLockScreenMediator.NAME);
            // Same opening rule as the node lock, but an existing full-screen popup is not
            // refreshed.
            if (lsd.LockFullScreen && (lockScreenViewMediator == null || UIUtil.MobileBrowsers.Count > 0))
            {
                lockScreenViewMediator = Facade.RetrieveMediator(PopupLockScreenMediator.NAME);

                if (lockScreenViewMediator == null)
                {
                    await Facade.ShowWindowAsync(ViewNames.PopupLockScreen_Main, null);
                }
            }
            // Hidden only when the full-screen lock is off.
            if (!lsd.LockFullScreen)
            {
                var window = lockScreenViewMediator?.ViewComponent as PopupWindow;
                if(window != null) window.Hide();
            }
        }
    }
}
