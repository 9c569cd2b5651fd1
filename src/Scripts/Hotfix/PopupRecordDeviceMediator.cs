/*
 * Places a device picker popup under the component that opened it and lets the user choose a
 * camera or microphone through the LivePlayerAgoraRecord passed in. OnRegister reads the device
 * list, picks a default when none is stored, sizes the container for up to four rows and places
 * it; _updateDeviceName then fills the four buttons and wires their clicks. A click stores the
 * device id and name in the record's CurSelectDevice and CurSelectDeviceName arrays, applies the
 * device and hides the popup. OnRemove copies the stored name back onto the opener's label.
 * Background clicks and device-change notifications also hide the popup.
 */
using System;
using System.Collections.Generic;
using Agora.Rtc;
using FairyGUI;
using FairyGUI.Utils;
using Newtonsoft.Json;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using FSTask = VeryFS.Utilities.Async.FSTask;

namespace Scripts.Hotfix
{
    [View("PopupRecordDevice.Morton",ViewType.Popup)]
    public class PopupRecordDeviceMediator : VeryMediator
    {
        public override string MediatorName => "PopupRecordDeviceMediator";

        AppProxy _appProxy;
        GComponent _mainView;
        GComponent _container;
        /// <summary>
        /// Index into the record's CurSelectDevice and CurSelectDeviceName arrays and the selected
        /// index of the container's state controller; it is compared with the PopupRecordDeviceType
        /// values Camera and Mic.
        /// </summary>
        int m_state;
        private GComponent m_com_from;
        private LivePlayerAgoraRecord m_agora;
        public override void OnCreate()
        {
            
            var pop = ViewComponent as PopupWindow;
            // The show animation is empty, so the popup appears without one.
            pop.onShowAnimation = delegate(PopupWindow popupWindow)
            {
            };
            
            ViewComponent.MakeFullScreen();
            _appProxy= Facade.RetrieveProxy("AppProxy") as AppProxy;
            
            _mainView = pop.contentPane;
            _mainView.GetChild("bgClick").onClick.Add(() =>
            {
                (ViewComponent as PopupWindow).Hide();
            });
            _container=_mainView.GetChild("container").asCom;
            
        }

        public override void OnRegister(object[] args)
        {
            // Expects args[0] to be the int state, args[1] the opener GComponent and args[2] the
            // LivePlayerAgoraRecord; the casts and later calls assume all three are present.
            m_state = (int) args[0];
            _container.GetController("state").selectedIndex = m_state;
            var agora = args[2] as LivePlayerAgoraRecord;
            m_agora = agora;
            string selectName = string.Empty;
            // Cleared on each registration so that lists from an earlier opening do not remain.
            // The two lists stay aligned, with a device's name and id at the same index.
            _devices.Clear();
            _deviceIds.Clear();
            if (m_state == (int)PopupRecordDeviceType.Camera)
            {
                var device = agora.GetVideoDevice();
                selectName = "系统内置摄像头";
                // With no devices, both lists stay empty, the stored selection is left as it is,
                // and every button ends up hidden.
                if (device.Length == 0)
                {
                }
                else
                {
                    for (int i = 0; i < device.Length; i++)
                    {
                        _devices.Add(device[i].deviceName);
                        _deviceIds.Add(device[i].deviceId);
                    }
                    var select = agora.CurSelectDevice[(int) PopupRecordDeviceType.Camera];

                    // For the camera, when no selection is stored, the first listed device becomes
                    // the default; only its id is stored, not its name.
                    if (string.IsNullOrEmpty(@select))
                        agora.CurSelectDevice[(int) PopupRecordDeviceType.Camera] = _deviceIds[0];
                }
            }else if (m_state == (int)PopupRecordDeviceType.Mic)
            {
                var device = agora.GetMicDevice();
                selectName = "系统内置麦克风";
                if (device.Length == 0)
                {
                }
                else
                {
                    for (int i = 0; i < device.Length; i++)
                    {
                        _devices.Add(device[i].deviceName);
                        
                        _deviceIds.Add(device[i].deviceId);
                    }
                    // For the microphone, the default comes from GetDefaultMicDevice rather than
                    // from the list, and the returned name is not stored.
                    if (string.IsNullOrEmpty(agora.CurSelectDevice[(int) PopupRecordDeviceType.Mic]))
                    {
                        var defaultMicDeviceId = string.Empty;
                        string deviceName = string.Empty;
                        agora.GetDefaultMicDevice(ref defaultMicDeviceId,ref deviceName);
                        agora.CurSelectDevice[(int) PopupRecordDeviceType.Mic] = defaultMicDeviceId;
                    }
                    
                }
            }
            
            _updateDeviceName();
            
            // At most four rows are shown because only btn0 to btn3 are used. Height is 116 plus
            // 48 per row: 3 devices give 260, and 6 devices are capped at 4 rows and give 308.
            var maxShow = Mathf.Min(_devices.Count, 4);
            var containerHeight = 76+40 + maxShow * 48;
            _container.height = containerHeight;
            
             m_com_from = args[1] as GComponent;
            m_com_from.GetController("up").selectedIndex = 1;
            var comPos=m_com_from.LocalToGlobal(Vector2.zero);
            // Divides by scaleFactor to turn the opener's global position into content units: 12
            // screen pixels to the left and 39 units below it. For example, scale 2 with the
            // opener at (100, 200) gives (44, 139).
            var pos = new Vector2((comPos.x - 12) / UIContentScaler.scaleFactor, (comPos.y + (39*UIContentScaler.scaleFactor)) / UIContentScaler.scaleFactor);
            _container.SetXY(pos.x,pos.y); 
            base.OnRegister(args);
        }

        public override void OnRemove()
        {
            // Resets the opener's "up" controller set in OnRegister and shows the
            // CurSelectDeviceName entry for this state, which the button clicks here write.
            m_com_from.GetController("up").selectedIndex = 0;
            m_com_from.GetChildByPath("deviceName").asTextField.text = m_agora.CurSelectDeviceName[m_state];
            base.OnRemove();
        }

        void _updateDeviceName()
        {
            var curSelect = m_agora.CurSelectDevice[m_state];
            // Always walks btn0 to btn3. Rows that have a device are shown, with state 1 marking
            // the current selection; the other rows are hidden.
            for (int i = 0; i < 4; i++)
            {
                var btn = _container.GetChild("btn"+i).asButton;
                if (i<_deviceIds.Count)
                {
                    if (curSelect == _deviceIds[i])
                        btn.GetController("state").selectedIndex = 1;
                    else
                        btn.GetController("state").selectedIndex = 0;
                    btn.text = _devices[i];              
                    btn.visible = true;
                    // A copy of i for the closure; capturing the loop variable itself would give
                    // every button the value it has after the loop.
                    var index = i;
                    btn.onClick.Set(() =>
                    {
                        // Compares against the selection read when the buttons were filled, so
                        // choosing that device again does nothing and the popup stays open.
                        if (curSelect == _deviceIds[index])
                            return;
                        
                        m_agora.CurSelectDevice[m_state] = _deviceIds[index];
                        m_agora.CurSelectDeviceName[m_state] = _devices[index];
                        if (m_state == (int)PopupRecordDeviceType.Camera)
                        {
                            m_agora.SetVideoDevice(_deviceIds[index]);
                        }else if (m_state == (int)PopupRecordDeviceType.Mic)
                        {
                            m_agora.SetMicDevice(_deviceIds[index]);
                        }
                        (this.ViewComponent as PopupWindow).Hide();
                    });
                }
                else
                {
                    btn.visible = false;
                }
                
            }
        }

        static readonly string[] notificationInterests =
        {
            "EVENT_LIVE_ROOM_VIDEO_DEVICE_CHANGE",
            "EVENT_LIVE_ROOM_AUDIO_DEVICE_CHANGE",
        };

        List<string> _devices = new List<string>();
        List<string> _deviceIds = new List<string>();
        
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            base.HandleNotification(notification);
            switch (notification.Name)
            {
                case "EVENT_LIVE_ROOM_VIDEO_DEVICE_CHANGE":
                // Any camera or microphone change while the popup is open hides it rather than
                // refreshing the list.
                case "EVENT_LIVE_ROOM_AUDIO_DEVICE_CHANGE":
                    (this.ViewComponent as PopupWindow).Hide();
                    break;
            }
        }
    }
}
