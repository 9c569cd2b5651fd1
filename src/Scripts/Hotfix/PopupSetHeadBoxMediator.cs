/*
 * Shows a popup for picking an avatar and writes the picked URL straight onto the head object
 * passed in by the opener. OnCreate gets the app proxy and the popup's content pane and wires the
 * close button. OnRegister fills the "headList" list with the passed URLs, with the user's current
 * avatar added at the front if it is absent. Clicking an item records a tracking event, sets the
 * opener's head icon and hides the popup.
 */
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
namespace Scripts.Hotfix
{
    [View("PopupSetHeadBox.Main")]
    public class PopupSetHeadBoxMediator : VeryMediator
    {
        private UserProfileMediator mainView;
        private GComponent popup;
        private GList btnList;
        private static readonly string[] notificationInterests = new string[] { };
        private AppProxy appProxy;
        public override string MediatorName => "PopupSetHeadBoxMediator";
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            popup = (ViewComponent as PopupWindow).contentPane;
            SetCloseBtn();
        }

        /// <summary>
        /// Uses "closeButton" on the content pane if it exists, and otherwise falls back to
        /// "btn_close" inside the "frame" component; either one just hides the popup window.
        /// </summary>
        private void SetCloseBtn()
        {
            if (popup.GetChild("closeButton") != null)
            {
                popup.GetChild("closeButton").asButton.onClick.Set(() =>
                {
                    (ViewComponent as PopupWindow).Hide();
                });
            }
            else if (popup.GetChild("frame").asCom.GetChild("btn_close") != null)
            {
                popup.GetChild("frame").asCom.GetChild("btn_close").asButton.onClick.Set(() =>
                        {
                            (ViewComponent as PopupWindow).Hide();
                        });
            }
        }

        /// <summary>
        /// args[0] is the opener's head GObject, whose icon is overwritten on click. args[1] is a
        /// List&lt;string&gt; of avatar URLs, copied so the insert below leaves the caller's list
        /// unchanged.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            GObject mainHead = args[0] as GObject;
            List<string> headList = new List<string>(args[1] as List<string>);
            var list = (ViewComponent as PopupWindow).contentPane.GetChild("headList");
            var listList = list.asList;
            string defaultIcon = appProxy.UserInfo.childAvatar;
            // Example: URLs ["a","b"] with childAvatar "c" become ["c","a","b"], giving three
            // items; if "a" were the avatar, no insert happens.
            bool isContain = headList.Contains(defaultIcon);
            if (!isContain)
            {
                headList.Insert(0, defaultIcon);
            }

            listList.numItems = headList.Count;
            listList.ResizeToFit();
            //列表项
            for (int i = 0; i < headList.Count; i++)
            {
                //列表项
                var listItem = listList.GetChildAt(i);
                //item点击
                listItem.asButton.onClick.Set(context =>
                {
                    // The URL is read from sender.data at click time, so the data assigned below
                    // is already present when a click arrives.
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    data["page_name"] = "头像设置窗口";
                    data["refer_name"] = "个人中心";
                    data["block_name"] = "设置头像";
                    data["element_name"] = context.sender.data.ToString();
                    (Facade.RetrieveProxy("AppProxy") as AppProxy).FillCommonTrackProperties(data);
                    SensorsAnalytics.SensorsDataAPI.Track("element_click", data);
                    mainHead.icon = context.sender.data.ToString();
                    (ViewComponent as PopupWindow).Hide();
                });
                listItem.data = headList[i];
                var item = listItem.asCom;
                var headIcon = item.GetChild("roundIcon").asLabel;
                headIcon.icon = headList[i];
                //item选择器赋值
                var itemSelectController = item.GetController("state");
                // State index 1 marks the item whose URL equals the head's current icon; every
                // other item gets 0.
                itemSelectController.selectedIndex = mainHead.icon == headList[i] ? 1 : 0;
            }
        }
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// 处理消息
        /// </summary>
        /// <param name="notification">消息体</param>
        public override void HandleNotification(INotification notification)
        {
            // Every notification reaches the default branch and is logged as an error.
            HotLog.Trace("{0}.HandleNotification({1})", MediatorName, notification.Name);
            switch (notification.Name)
            {
                default:
                    HotLog.Error("{0}:unhandle event {1}", MediatorName, notification.Name);
                    break;
            }
        }
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
        }

    }
}
