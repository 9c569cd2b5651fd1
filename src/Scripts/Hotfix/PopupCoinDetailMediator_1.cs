/*
 * Shows a popup listing the user's coin transactions. On registration the mediator fetches coin
 * detail for the current user id and parses the JSON array into CoinRecord objects. It then sizes
 * a virtual list whose renderer formats each record's time, balance and change. A controller
 * switches between an empty state and the list, and the popup closes on its close button or on an
 * OnResponse notification.
 */
using FairyGUI;
using PureMVC.Interfaces;
using System.Collections.Generic;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One coin-history entry read from JSON; any missing field defaults to 0.
    /// </summary>
    public class CoinRecord
    {
        public int changeCount;
        public int currencyType;
        public int eventType;
        public int id;
        public long cTime;
        public int total;

        public CoinRecord(LitJson.JsonData data)
        {
            changeCount = data.ReadInt("changeCount", 0);
            currencyType = data.ReadInt("currencyType", 0);
            // The server time is divided by 1000 so FormatTime can treat it as Unix seconds; 5000
            // becomes 5.
            cTime = data.ReadLong("cTime", 0) / 1000;

            id = data.ReadInt("id", 0);
            total = data.ReadInt("total", 0);
        }
    }

    [View("PopupCoinDetailView.Universal")]
    public class PopupCoinDetailMediator_1 : VeryMediator
    {
        private GComponent _mainView;
        private GList recordList;
        private Controller _haveRecord;
        override public string MediatorName { get => "PopupCoinDetailMediator_1"; }
        private List<CoinRecord> datas = new List<CoinRecord>();

        /// <summary>
        /// Records are requested after registration and shown when the await resumes; RefreshUI
        /// relies on the list and controller looked up in OnCreate.
        /// </summary>
        override async public void OnRegister(object[] args)
        {
            base.OnRegister(args);
            HotLog.LogTrack(MediatorName, "OnRegister");

            AppProxy proxy = this.Facade.RetrieveProxy("AppProxy") as AppProxy;
            var data = await WebAPI.Instance.GetCoinDetail(proxy.UserId);
            Analysis(data);
            RefreshUI();
        }

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            ViewComponent.MakeFullScreen();
            _mainView = ViewComponent.GetChildAt(0).asCom;

            //设置关闭按钮
            GComponent btn_close = _mainView.GetChild("btn_close").asButton;
            btn_close.onClick.Set(() =>
            {
                Hide();
            });

            _haveRecord = _mainView.GetController("haveRecord");
            recordList = _mainView.GetChild("recordList").asList;
            recordList.selectedIndex = 0;
            // Items are drawn by ListItemRenderer, which indexes datas directly, so numItems has
            // to stay within datas.Count.
            recordList.itemRenderer = ListItemRenderer;
        }



        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
        }

        /// <summary>
        /// Closes the view by casting it to a popup window and hiding it.
        /// </summary>
        async FSTask Hide()
        {
            (ViewComponent as VeryFS.Framework.Runtime.PopupWindow).Hide();
        }

        private static readonly string[] notificationInterests = new string[] { "OnResponse" };

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// OnResponse closes the popup; any other name is only logged.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            base.HandleNotification(notification);
            HotLog.Trace("{0}.HandleNotification({1})", this.MediatorName, notification.Name);
            switch (notification.Name)
            {
                case "OnResponse":
                    Hide();
                    break;
                default:
                    HotLog.LogTrack("{0}:unhandle event {1}", MediatorName, notification.Name);
                    break;
            }
        }

        void Analysis(LitJson.JsonData jsData)
        {
            // Clearing first makes a repeat call replace rather than append; null or non-array
            // data leaves the list empty, which RefreshUI shows as the no-record state.
            datas.Clear();
            if (jsData == null)
            {
                return;
            }

            if (jsData.IsArray)
            {
                for (int i = 0; i < jsData.Count; i++)
                {
                    var data = jsData[i];
                    var record = new CoinRecord(data);
                    datas.Add(record);
                }
            }
        }

        void ListItemRenderer(int index, GObject item)
        {
            if (item == null) return;
            var data = datas[index];
            var itemcom = item.asCom;
            // The title is always blanked, and the change count is printed as a plain integer, so
            // negative changes keep their minus sign.
            itemcom.GetChild("title").asTextField.text = "";
            itemcom.GetChild("time").asTextField.text = FormatTime(data.cTime);
            itemcom.GetChild("coidNum").asTextField.text = $"余额:{data.total}";
            itemcom.GetChild("changeNum").asTextField.text = data.changeCount.ToString();
        }

        string FormatTime(long timestamp)
        {
            // UnixEpoch is UTC, so the text shows UTC time rather than the device's local time.
            System.DateTime dateTime = System.DateTime.UnixEpoch.AddSeconds(timestamp);
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        void RefreshUI()
        {
            // Page 1 shows the list when there is at least one record and page 0 the empty state;
            // setting numItems makes the list call the renderer for its items.
            _haveRecord.selectedIndex = datas.Count > 0 ? 1 : 0;
            recordList.numItems = datas.Count;
        }
    }
}
