/*
 * Shows a live-room device picker for sound output, camera or microphone, chosen by args[0] (0, 1
 * or 2). It also has a volume slider with min and max buttons. OnRegister fills parallel name and
 * id lists from LivePlayerManager and fills in a default selection when none is set. It then shows
 * up to four device buttons, sizes the container, and positions it next to the button passed in
 * args[1]. Choosing a device stores its id in CurSelectDevice at the category index and applies it
 * to the current player. Volume changes update CurSound and AdjustVolume and broadcast
 * EVENT_LIVE_ROOM_UPDATE_SOUND_VOLUME. Registering and removing the popup each broadcast
 * EVENT_LIVE_ROOM_TOGGLE_WINDOW, and a device-update notification closes the popup.
 */
using System;
using System.Collections.Generic;

using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime;
using Scripts.Application;
using UnityEngine;

using Agora.Rtc;


namespace Scripts.Hotfix
{
    [View("PopupLiveRoomDevice.Main")]
    public class PopupLiveRoomDeviceMediator : VeryMediator
    {
        /// <summary>Names of the view's children.</summary>
        private static class UIName
        {
            public const string bgClick = "bgClick";
            public const string container = "container";
        }

        /// <summary>
        /// Only EVENT_LIVE_ROOM_UPDATE_DEVICE is handled, and it hides the popup.
        /// </summary>
        static readonly string[] notificationInterests = new string[] {
            NotificationConst.EVENT_LIVE_ROOM_UPDATE_DEVICE
        };

        private AppProxy _appProxy;

        private GComponent _mainView;

        private GComponent _container;

        /// <summary>
        /// The container width from the package, captured in OnCreate. It is restored whenever no
        /// pivot argument is given, because the pivot style overwrites the width.
        /// </summary>
        private float _width;
        private GSlider m_slider_volume;
        private Controller m_state;

        private GButton m_btn_from;

        private GTextField m_text_sound;

        public override string MediatorName => "PopupLiveRoomDeviceMediator";

        public override void OnCreate()
        {
            var view = ViewComponent as PopupWindow;
            view.onShowAnimation = pop =>
            {

            };

            ViewComponent.MakeFullScreen();

            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            _mainView = view.contentPane;
            _mainView.GetChild(UIName.bgClick).asGraph.onClick.Add(() =>
            {
                (ViewComponent as PopupWindow).Hide();
            });

            _container = _mainView.GetChild(UIName.container).asCom;
            m_state = _container.GetController("state");

            m_slider_volume = _container.GetChild("sound").asSlider;
            // The slider value is cast to int, which truncates it: 42.7 shows and applies as 42.
            // m_text_sound is assigned just below, but this handler only runs on a later change,
            // so the field is set by then.
            m_slider_volume.onChanged.Add(() =>
            {
                m_text_sound.text = ((int)m_slider_volume.value).ToString();
                LivePlayerManager.Instance.CurSound = (int)m_slider_volume.value;
                LivePlayerManager.Instance.AdjustVolume((int)m_slider_volume.value);
                Facade.SendNotificationImmediately(NotificationConst.EVENT_LIVE_ROOM_UPDATE_SOUND_VOLUME);
            });
            m_text_sound = m_slider_volume.GetChildByPath("grip.num").asTextField;

            // The min and max buttons set the slider, the label, CurSound and the volume directly,
            // each with a fixed 0 or 100, and send the same notification.
            GGraph btn = _container.GetChild("min").asGraph;
            btn.onClick.Add(() =>
            {
                m_slider_volume.value = 0;
                m_text_sound.text = "0";

                LivePlayerManager.Instance.CurSound = 0;
                LivePlayerManager.Instance.AdjustVolume(0);
                Facade.SendNotificationImmediately(NotificationConst.EVENT_LIVE_ROOM_UPDATE_SOUND_VOLUME);
            });

            btn = _container.GetChild("max").asGraph;
            btn.onClick.Add(() =>
            {
                m_slider_volume.value = 100;
                m_text_sound.text = "100";

                LivePlayerManager.Instance.CurSound = 100;
                LivePlayerManager.Instance.AdjustVolume(100);
                Facade.SendNotificationImmediately(NotificationConst.EVENT_LIVE_ROOM_UPDATE_SOUND_VOLUME);
            });

            _width = _container.width;
        }

        /// <summary>
        /// Parallel lists: the same index holds a device's display name and its id.
        /// </summary>
        readonly List<string> _devices = new List<string>();
        readonly List<string> _deviceIds = new List<string>();

        public override void OnRegister(object[] args)
        {
            // args[0] picks both the "state" page and the CurSelectDevice slot (0 sound, 1 video,
            // 2 mic).
            m_state.selectedIndex = (int)args[0];

            var title = string.Empty;
            _devices.Clear();
            _deviceIds.Clear();
            if (m_state.selectedIndex == 0)
            {
                var devices = LivePlayerManager.Instance.GetSoundDevice();

                title = "系统内置音频设备";
                if (devices.Length == 0)
                {
                    // 没设备
                }
                else
                {
                    for (int i = 0; i < devices.Length; i++)
                    {
                        _devices.Add(devices[i].deviceName);
                        _deviceIds.Add(devices[i].deviceId);
                    }
                }

                // Sound asks the player for its default device whenever the slot is empty, even if
                // the device list came back empty.
                if (string.IsNullOrEmpty(LivePlayerManager.Instance.CurSelectDevice[0]))
                {
                    var deviceId = string.Empty;
                    var deviceName = string.Empty;
                    LivePlayerManager.Instance.CurLivePlayer.GetSoundDefaultDevice(ref deviceId, ref deviceName);

                    LivePlayerManager.Instance.CurSelectDevice[0] = deviceId;
                }
            }
            else if (m_state.selectedIndex == 1)
            {
                var devices = LivePlayerManager.Instance.GetVideoDevice();
                title = "系统内置摄像头";
                if (devices.Length == 0)
                {

                }
                else
                {
                    for (int i = 0; i < devices.Length; i++)
                    {
                        _devices.Add(devices[i].deviceName);
                        _deviceIds.Add(devices[i].deviceId);
                    }

                    var currentDevice = LivePlayerManager.Instance.CurSelectDevice[1];
                    // Video has no default query, so an empty slot takes the first listed id. This
                    // only happens when the list is non-empty, so _deviceIds[0] exists.
                    if (string.IsNullOrEmpty(currentDevice)) LivePlayerManager.Instance.CurSelectDevice[1] = _deviceIds[0];
                }

            }
            else if (m_state.selectedIndex == 2)
            {
                var devices = LivePlayerManager.Instance.GetMicDevice();
                title = "系统内置麦克风";
                if (devices.Length == 0)
                {

                }
                else
                {
                    for (int i = 0; i < devices.Length; i++)
                    {
                        _devices.Add(devices[i].deviceName);
                        _deviceIds.Add(devices[i].deviceId);
                    }

                    // The microphone fills its default only when at least one device is listed.
                    if (string.IsNullOrEmpty(LivePlayerManager.Instance.CurSelectDevice[2]))
                    {
                        var deviceId = string.Empty;
                        var deviceName = string.Empty;
                        LivePlayerManager.Instance.CurLivePlayer.GetDefaultMicDevice(ref deviceId, ref deviceName);

                        LivePlayerManager.Instance.CurSelectDevice[2] = deviceId;
                    }
                }
            }
            // Must run after the lists and the default selection are filled, because it reads
            // both.
            _updateDeviceName();

            m_btn_from = args[1] as GButton;
            // Marks the opening button with the "up" page 1. OnRemove sets it back to 0.
            m_btn_from.GetController("up").selectedIndex = 1;

            var glPos = m_btn_from.LocalToGlobal(Vector2.zero);
            // Converts the button's global position to logical units and shifts it left by 68 and
            // up by 25. For example, with scaleFactor 2 and global (300, 500), the result is ((300
            // - 136) / 2, (500 - 50) / 2) = (82, 225).
            var showPos = new Vector2((glPos.x - 68 * UIContentScaler.scaleFactor) / UIContentScaler.scaleFactor, (glPos.y - 25 * UIContentScaler.scaleFactor) / UIContentScaler.scaleFactor);

            // 72 plus 45 for each shown row, with at most 4 rows. For example, 3 devices give 72 +
            // 135 = 207. In the default style the sound page adds 86, which gives 293.
            var deviceNum = Mathf.Min(_devices.Count, 4);
            var height = 72 + deviceNum * 45;
            //style=真就用传过来的宽度
            if (args.Length >= 3)
            {
                // When a pivot is passed, the container takes the pivot and the opener's width and
                // switches to style 1. Otherwise it uses its stored width and a bottom-left pivot
                // (0, 1).
                var pivot = (Vector2)args[2];
                _container.pivot = pivot;
                _container.width = m_btn_from.width;
                _container.GetController("style").selectedIndex = 1;
            }
            else
            {
                _container.width = _width;
                if (m_state.selectedIndex == 0) height += 86;
                _container.pivot = new Vector2(0, 1);
                _container.GetController("style").selectedIndex = 0;
            }

            var offsetX = 0;
            if (args.Length >= 4)
            {
                // The optional args[3] and args[4] must be boxed ints, or the casts throw.
                offsetX = (int)args[3];
            }

            var offsetY = 0;
            if (args.Length >= 5)
            {
                offsetY = (int)args[4];
            }

            _container.height = height;
            _container.SetXY(showPos.x + offsetX, showPos.y + offsetY);

            Facade.SendNotificationImmediately(NotificationConst.EVENT_LIVE_ROOM_TOGGLE_WINDOW, new object[] { true, _mainView });

            // Syncs the slider and label from the manager's current volume on every show.
            m_slider_volume.value = LivePlayerManager.Instance.CurSound;
            m_text_sound.text = ((int)m_slider_volume.value).ToString();

            base.OnRegister(args);
        }

        public override void OnRemove()
        {
            m_btn_from.GetController("up").selectedIndex = 0;

            Facade.SendNotificationImmediately(NotificationConst.EVENT_LIVE_ROOM_TOGGLE_WINDOW, new object[] { false, _mainView });

            base.OnRemove();
        }

        /// <summary>
        /// Shows one button per device for btn0 to btn3 and hides the rest, so devices past the
        /// fourth are not shown. Buttons with a device mark the current id with page 1. onClick.Set
        /// replaces any earlier handler, so handlers do not pile up across showings.
        /// </summary>
        void _updateDeviceName()
        {
            var curSelect = LivePlayerManager.Instance.CurSelectDevice[m_state.selectedIndex];
            for (int i = 0; i < 4; i++)
            {
                var btn = _container.GetChild("btn" + i).asButton;
                if (i < _deviceIds.Count)
                {
                    if (curSelect == _deviceIds[i]) btn.GetController("state").selectedIndex = 1;
                    else btn.GetController("state").selectedIndex = 0;
                    btn.text = _devices[i];
                    btn.visible = true;
                    var index = i;
                    btn.onClick.Set(() =>
                    {
                        // curSelect is read once per refresh. Clicking the device that was already
                        // selected does nothing and leaves the popup open.
                        if (curSelect == _deviceIds[index]) return;

                        // Stores the choice first, then applies it through the setter that matches
                        // the category. Any other state index only stores the choice.
                        LivePlayerManager.Instance.CurSelectDevice[m_state.selectedIndex] = _deviceIds[index];
                        if (m_state.selectedIndex == 0)
                        {
                            LivePlayerManager.Instance.CurLivePlayer.SetSoundDevice(_deviceIds[index]);
                        }
                        else if (m_state.selectedIndex == 1)
                        {
                            LivePlayerManager.Instance.CurLivePlayer.SetVideoDevice(_deviceIds[index]);
                        }
                        else if (m_state.selectedIndex == 2)
                        {
                            LivePlayerManager.Instance.CurLivePlayer.SetMicDevice(_deviceIds[index]);
                        }

                        (ViewComponent as PopupWindow).Hide();
                    });
                }
                else
                {
                    btn.visible = false;
                }

            }
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            base.HandleNotification(notification);
            switch (notification.Name)
            {
                case NotificationConst.EVENT_LIVE_ROOM_UPDATE_DEVICE:
                    {
                        (ViewComponent as PopupWindow).Hide();
                    }
                    break;
            }
        }
    }
}
