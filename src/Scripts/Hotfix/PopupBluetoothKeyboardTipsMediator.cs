/*
 * Shows a popup asking whether a Bluetooth keyboard is connected, and records the answer for the
 * app and for the next launch. Each answer button sets the proxy's checked flag, writes a tick to
 * PlayerPrefs, stores a keyboard preference, broadcasts EVT_UPDATE_KEYBOARD_TYPE, hides the window
 * and sends an analytics event. The static CheckNeedPopup and CheckTimeOut read that flag and tick
 * to decide whether the popup is due. OnCreate wires the buttons once. OnRegister resets the
 * "noMoreTips" toggle to 0 every time the popup is shown, so UpdateCheckTick reads the choice made
 * during the current showing.
 */
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Application;
using System;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupBluetoothKeyboardTips.PythonIDE")]//ui的包的名字.组件的名字
    public class PopupBluetoothKeyboardTipsMediator : VeryMediator
    {
        /// <summary>Names of the view's children.</summary>
        private static class UIName
        {
            public const string btnConnect = "btnConnect";
            public const string btnUnConnect = "btnUnConnect";
            public const string btnCheckTime = "btnCheckTime";
        }

        /// <summary>
        /// Only EVENT_SHOW_SKIP is handled, and it just hides the popup.
        /// </summary>
        static readonly string[] notificationInterests = new string[]
        {
            NotificationConst.EVENT_SHOW_SKIP,
        };

        /// <summary>
        /// 是否有弹窗显示
        /// </summary>
        public static bool IsVisible = false;

        private AppProxy _appProxy;

        private GComponent _mainView;
        /// <summary>
        /// 权限
        /// </summary>
        private string _permission;
        /// <summary>
        /// 不再提示
        /// </summary>
        Controller noMpreTips;

        public override string MediatorName => "PopupBluetoothKeyboardTipsMediator";
        
        public override void OnCreate()
        {
            var view = ViewComponent as PopupWindow;
            view.onShowAnimation = pop =>
            {

            };

            ViewComponent.MakeFullScreen();

            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            _mainView = view.contentPane;

            // Index 0 is the default set in OnRegister, and index 1 is the state after one tap on
            // btnCheckTime; UpdateCheckTick turns this into the stored tick.
            noMpreTips = _mainView.GetController("noMoreTips");
            _mainView.GetChild(UIName.btnConnect).asButton.onClick.Add(() =>
            {
                // Once this flag is true, CheckNeedPopup returns false without looking at the
                // stored tick, for as long as the proxy keeps the flag.
                _appProxy.HasCheckBluetoothKeyboard = true;
                UpdateCheckTick();

                //直接关闭
                _appProxy.SetKeyboardPlayerPref(0);
                // The false payload goes with keyboard preference 0.
                SendNotification(NotificationConst.EVT_UPDATE_KEYBOARD_TYPE, false);
                (ViewComponent as PopupWindow).Hide();
                SendSensorData("learning_class_bluetoothkeyboard_click", "connection_status", "Connected");
            });
            _mainView.GetChild(UIName.btnUnConnect).asButton.onClick.Add(() =>
            {
                _appProxy.HasCheckBluetoothKeyboard = true;
                UpdateCheckTick();

                //直接关闭
                var curSession = _appProxy.GetLearningUnitDetailItem();
                // A null session takes the else branch, so it is handled like a session without
                // enableDravilixKeyboard.
                if (curSession != null && curSession.enableDravilixKeyboard)
                {
                    _appProxy.SetKeyboardPlayerPref(1);
                    SendNotification(NotificationConst.EVT_UPDATE_KEYBOARD_TYPE, true);
                }
                else
                {
                    _appProxy.SetKeyboardPlayerPref(0);
                    SendNotification(NotificationConst.EVT_UPDATE_KEYBOARD_TYPE, false);
                }
                (ViewComponent as PopupWindow).Hide();
                SendSensorData("learning_class_bluetoothkeyboard_click", "connection_status", "Unconnected");
            });
            // 1 - index flips between the two pages: 0 becomes 1, and 1 becomes 0. The sensor
            // event reports the page reached after the flip.
            _mainView.GetChild(UIName.btnCheckTime).asGraph.onClick.Add(async () =>
            {
                noMpreTips.selectedIndex = 1 - noMpreTips.selectedIndex;
                if (noMpreTips.selectedIndex == 0)//选中
                {
                    SendSensorData("learning_class_bluetoothkeyboard_reappear", "context_state", "close");
                }
                else
                {
                    SendSensorData("learning_class_bluetoothkeyboard_reappear", "context_state", "open");
                }

            });
        }


        /// <summary>
        /// Starts from the proxy's common track properties and adds one extra property only when
        /// key is non-empty. The value may be null.
        /// </summary>
        public void SendSensorData(string eventName, string key = "", object value = null)
        {
            var appProxy = (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy);
            var data = appProxy.BuildCommonTrackProperties(true);
            if (key != "")
            {
                data[key] = value;
            }
            SensorsAnalytics.SensorsDataAPI.Track(eventName, data);
        }
        /// <summary>
        /// At index 0 it stores "1", which CheckTimeOut treats as a tick far in the past, so the
        /// popup is due again. At index 1 it stores the current Unix seconds, which delays the
        /// popup for 30 days.
        /// </summary>
        void UpdateCheckTick()
        {
            if (noMpreTips.selectedIndex == 0)//选中
            {
                PlayerPrefs.SetString("BluetoothCheckTick", "1");
            }
            else
            {
                var tick = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                PlayerPrefs.SetString("BluetoothCheckTick", tick.ToString());
            }
        }
        /// <summary>
        /// True only when this run has not answered yet and CheckTimeOut reports that the stored
        /// tick has expired.
        /// </summary>
        public static bool CheckNeedPopup()
        {
            var appProxy = (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy);
            if (appProxy.HasCheckBluetoothKeyboard == false)
            {

                return CheckTimeOut();
            }
            return false;
        }
        /// <summary>
        /// "0" is the default when no key has been stored, so the first run always returns true.
        /// Otherwise the stored seconds are parsed and compared with now. For example, a tick
        /// stored 31 days ago gives 2,678,400 seconds, which is more than 2,592,000, so the result
        /// is true.
        /// </summary>
        public static bool CheckTimeOut()
        {
            var value = PlayerPrefs.GetString("BluetoothCheckTick", "0");
            if (value == "0")
            {
                return true;
            }
            else
            {
                long startTick = long.Parse(value);
                long nowTick = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // 30 days in seconds: 30 * 24 * 3600 = 2,592,000.
                if (nowTick - startTick > 30 * 24 * 3600)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hides any open UIMsgBox window and marks the popup visible. It also resets the toggle so
        /// each showing starts at index 0.
        /// </summary>
        public override async void OnRegister(object[] args)
        {
            base.OnRegister(args);
            UIMsgBox.WindowInstance?.Hide();
            IsVisible = true;
            noMpreTips.selectedIndex = 0;
            Stage.inst.focus = _mainView.GetChild(UIName.btnCheckTime).asGraph.displayObject;
        }

        public override void OnRemove()
        {
            base.OnRemove();
            IsVisible = false;
        }
        
        /// <summary>
        /// Opens the system Bluetooth settings, then hides this popup when an FSTimer created with
        /// 1000 fires.
        /// </summary>
        private void _permissionCallbackOk(string _s)
        {
            BluetoothLEHardwareInterface.OpenBluetoothSetting();
            FSTimer.Create(1000, _ =>
            {
                (ViewComponent as PopupWindow).Hide();
            });
        }
        /// <summary>
        /// Stores 1 under "HasDeniedBluetooth" in PlayerPrefs before hiding.
        /// </summary>
        private void _permissionCallbackCancel(string _s)
        {
            PlayerPrefs.SetInt("HasDeniedBluetooth", 1);
            (ViewComponent as PopupWindow).Hide();
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case NotificationConst.EVENT_SHOW_SKIP:
                    (ViewComponent as PopupWindow).Hide();
                    break;
            }
        }
    }
}
