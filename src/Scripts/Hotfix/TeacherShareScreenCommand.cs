/*
 * Handles a teacher screen-share notification whose body is an object array holding an action
 * string, a uint user id and a channel id. "open" shows the share-screen popup with the id and
 * channel unless it is already showing. "close" hides a showing popup, first waiting when
 * screenshots are enabled. "frozen" shows an error box and hides the popup once it is confirmed.
 */
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class TeacherShareScreenCommand : VeryCommand
    {
        public override async void Execute(INotification notification)
        {
            object[] parms = notification.Body as object[];
            string func = parms[0] as string;
            // parms[1] must be a boxed uint; a boxed int or any other type makes this unboxing
            // cast throw.
            uint uid = (uint)parms[1];
            string channelId = parms[2] as string;

            // Any action other than open, close or frozen matches no branch and does nothing.
            if (func == "open") //开启师生同屏
            {
                var view = VeryFacade.Instance.RetrieveView("PopupShareScreen.Morton");
                if (view != null)
                {
                    var popup = view.Object as UIPopup;
                    var popupWindow = popup?.Component as PopupWindow;
                    // An already visible popup is left as it is, so the uid and channelId of this
                    // notification are not passed to it.
                    if (popupWindow != null && popupWindow.isShowing)
                    {
                        return;
                    }
                }
                VeryFacade.Instance.ShowWindowAsync("PopupShareScreen.Morton", new object[] { uid, channelId });
            }
            else if (func == "close") //关闭师生同屏
            {
                var view = VeryFacade.Instance.RetrieveView("PopupShareScreen.Morton");
                if (view != null)
                {
                    var popup = view.Object as UIPopup;
                    var popupWindow = popup?.Component as PopupWindow;
                    if (popupWindow != null && popupWindow.isShowing)
                    {
                        var _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                        if (_appProxy.GetLearningUnitDetailItem() != null && _appProxy.GetLearningUnitDetailItem().screenshotEnabled)
                        {
                            // The wait is 200 ms, or 1500 ms on mobile platforms, and happens only
                            // when the current unit detail has screenshotEnabled; otherwise the
                            // popup hides at once.
                            int delay = 200;
                            if (UnityEngine.Application.isMobilePlatform)
                            {
                                delay = 1500;
                            }
                            await System.Threading.Tasks.Task.Delay(delay);
                        }
                        popupWindow.HideImmediately();
                    }
                }
            }
            else if (func == "frozen") //学生被冻屏
            {
                var rest = await UIUtil.MsgBox("MsgBoxStyle7.Common", "网络错误", "网络连接失败", "确定", "", MsgBoxType.Normal);
                // Only a result of 1 hides the popup; any other result leaves it open.
                if (rest == 1) //点击确定，师生同屏页面关闭
                {
                    var view = VeryFacade.Instance.RetrieveView("PopupShareScreen.Morton");
                    if (view != null)
                    {
                        var popup = view.Object as UIPopup;
                        var popupWindow = popup?.Component as PopupWindow;
                        if (popupWindow != null && popupWindow.isShowing)
                        {
                            popupWindow.HideImmediately();
                        }
                    }
                }
            }
        }
    }
}
