/*
 * Runs a full-screen, step-by-step check of the speaker, microphone and camera, and then shows a
 * summary of any failures. OnCreate wires the UI once. OnRegister sets up the live player, starts
 * the device check, locks every step after audio and opens the audio page. OnRemove releases the
 * animation, the video surface, the looping sound and the player. A tab change first undoes what
 * the previous page started, then refreshes the new page. Notifications feed mic volume into the
 * level bar, show names of newly picked devices, and refresh the current page when devices change.
 */
using BestHTTP;
using FairyGUI;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using Agora.Rtc;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Binds this mediator to the named view, which is created as a PopupWindow (OnCreate casts
    /// ViewComponent to one).
    /// </summary>
    [View("PopupDeviceCheckSetting.Main")]
    public class PopupDeviceCheckSettingMediator : VeryMediator
    {
        public override string MediatorName { get { return "PopupDeviceCheckSettingMediator"; } }
        /// <summary>
        /// Fetched in OnCreate; it supplies the tracking properties, the user id used for the mic
        /// test room and the hardware-encode flag.
        /// </summary>
        private AppProxy m_proxy = null;
        GComponent m_root;
        private Controller m_ctrl_tab;
        private GButton m_tab_camera;
        private GButton m_tab_audio;
        private GButton m_tab_mic;
        private GButton m_tab_other;
        /// <summary>
        /// Full-screen click catcher shown together with a page's tips group; one click hides both
        /// the tips of the current tab and itself.
        /// </summary>
        private GLoader m_loader_click;

        private Controller m_ctrl_camera_state;
        /// <summary>
        /// Added to the camera loader's GameObject in OnCreate and destroyed in OnRemove, so
        /// _updateCameraPage re-adds it when the popup opens again.
        /// </summary>
        private VideoSurface m_video;
        private GButton m_btn_camera_device;
        private GTextField m_txt_camera_title;
        private GGroup m_group_camera_tips;

        private Controller m_ctrl_audio_state;
        private GButton m_btn_audio_device;
        private GTextField m_txt_audio_title;
        private GGroup m_group_audio_tips;
        private GComponent m_com_audio_volume;
        private GLoader3D m_3dloader;
        /// <summary>
        /// Loaded in OnRegister and disposed in OnRemove; _updateAudioPage treats null here as the
        /// popup having closed.
        /// </summary>
        private UISpineLoader m_spine;
        /// <summary>
        /// Looping sound of the audio page; stopped when leaving tab 0 and in OnRemove.
        /// </summary>
        private ISoundInstance m_sound;

        private Controller m_ctrl_mic_state;
        private GButton m_btn_mic_device;
        private GTextField m_txt_mic_title;
        private GGroup m_group_mic_tips;
        private GComponent m_com_mic_volume;

        public override void OnCreate()
        {
            var _window = this.ViewComponent as PopupWindow;
            // A no-op show animation makes the popup appear at once instead of animating in.
            _window.onShowAnimation = (pop) => {};
            (this.ViewComponent as GObject).MakeFullScreen();
            m_proxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            m_root = _window.contentPane;
            // Close hides the popup and also sends CLOSESETTINGS, while back only hides it.
            m_root.GetChild("close").asButton.onClick.Add(() =>
            {
                (this.ViewComponent as PopupWindow).Hide();
                Facade.SendNotification("CLOSESETTINGS");
            });

            m_root.GetChild("back").asButton.onClick.Add(() =>
            {
                (this.ViewComponent as PopupWindow).Hide();
            });

            // bottom tab
            m_tab_audio = m_root.GetChild("tab0").asButton;
            m_tab_mic = m_root.GetChild("tab1").asButton;
            m_tab_camera = m_root.GetChild("tab2").asButton;
            m_tab_other = m_root.GetChild("tab3").asButton;
            // The buttons tab0..tab3 line up with the controller indices the rest of the code
            // tests: 0 audio, 1 mic, 2 camera, 3 other.
            m_ctrl_tab = m_root.GetController("tab");
            m_ctrl_tab.onChanged.Add(_onTabChanged);

            m_loader_click = m_root.GetChild("bgClick").asLoader;
            m_loader_click.onClick.Add(() =>
            {
                // Any index other than 0 or 1 hides the camera tips, so on tab 3 a click just
                // hides the catcher and the camera tips.
                if (m_ctrl_tab.selectedIndex == 0)
                    m_group_audio_tips.visible = false;
                else if (m_ctrl_tab.selectedIndex == 1)
                    m_group_mic_tips.visible = false;
                else
                    m_group_camera_tips.visible = false;
                
                m_loader_click.visible = false;
            });

            // audio page
            GComponent com_audio = m_root.GetChild("audio").asCom;
            m_ctrl_audio_state = com_audio.GetController("state");
            m_btn_audio_device = com_audio.GetChild("audioDevice").asButton;
            m_btn_audio_device.onClick.Add(() =>
            {
                // Opens the device list window for playback devices, passing this button, a zero
                // vector and two fixed numbers; the mic and camera buttons use the same layout
                // with their own device type.
                VeryFacade.Instance.ShowWindowAsync("PopupLiveRoomDevice.Main", new object[] { (int)eDeviceType.eDeviceType_Play, m_btn_audio_device, new Vector2(0, 0), 64, 81 });
            });
            m_txt_audio_title = com_audio.GetChildByPath("audioDevice.title").asTextField;
    
            m_3dloader = com_audio.GetChild("spine").asLoader3D;
            m_group_audio_tips = com_audio.GetChild("tips").asGroup;
            m_com_audio_volume = com_audio.GetChild("list").asCom;
            // "No" only shows help tips plus the click catcher and records the answer; it does not
            // advance to the next step.
            com_audio.GetChild("btnNo").onClick.Add(() =>
            {
                m_group_audio_tips.visible = true;
                m_loader_click.visible = true;

                _trackClick("no_can_hear_it");
            });
            com_audio.GetChild("btnOk").onClick.Add(() =>
            {
                // "OK" unlocks and selects the mic tab, which switches the tab controller and runs
                // _onTabChanged, stopping the sound and loading the mic page.
                m_tab_mic.enabled = true;
                m_tab_mic.selected = true;

                _trackClick("can_hear_it");
            });
            
            // mic page
            GComponent com_mic = m_root.GetChild("mic").asCom;
            m_ctrl_mic_state = com_mic.GetController("state");
            m_btn_mic_device = com_mic.GetChild("micDevice").asButton;
            m_btn_mic_device.onClick.Add(() =>
            {
                VeryFacade.Instance.ShowWindowAsync("PopupLiveRoomDevice.Main", new object[] { (int)eDeviceType.eDeviceType_Rec, m_btn_mic_device, new Vector2(0, 0), 64, 81 });
            });
            m_txt_mic_title = com_mic.GetChildByPath("micDevice.title").asTextField;
            m_group_mic_tips = com_mic.GetChild("tips").asGroup;
            m_com_mic_volume = com_mic.GetChild("list").asCom;
            com_mic.GetChild("btnNo").onClick.Add(() =>
            {
                m_group_mic_tips.visible = true;
                m_loader_click.visible = true;

                _trackClick("no_can_hear_voice");
            });
            com_mic.GetChild("btnOk").onClick.Add(() =>
            {
                m_tab_camera.enabled = true;
                m_tab_camera.selected = true;

                _trackClick("can_hear_voice");
            });
            // 申请麦克风权限
            com_mic.GetChild("btnGotoSetting").onClick.Add(() =>
            {
                // Opens the system settings so the user can grant the permission outside the app.
                BluetoothLEHardwareInterface.OpenSetting();
            });

            // camera page
            GComponent com_camera = m_root.GetChild("camera").asCom;
            GLoader loader = com_camera.GetChildByPath("screen.screen2").asLoader;
            // The surface made here lives until OnRemove destroys it.
            m_video = loader.displayObject.gameObject.AddComponent<VideoSurface>();
            m_video.SetFGUILoader(loader);

            m_ctrl_camera_state = com_camera.GetController("state");
            m_btn_camera_device = com_camera.GetChild("cameraDevice").asButton;
            m_btn_camera_device.onClick.Add(() =>
            {
                VeryFacade.Instance.ShowWindowAsync("PopupLiveRoomDevice.Main", new object[] { (int)eDeviceType.eDeviceType_Video, m_btn_camera_device, new Vector2(0, 0), 64, 81 });
            });
            m_txt_camera_title = com_camera.GetChildByPath("cameraDevice.title").asTextField;
            m_group_camera_tips = com_camera.GetChild("tips").asGroup;

            com_camera.GetChild("btnNo").onClick.Add(() =>
            {
                m_group_camera_tips.visible = true;
                m_loader_click.visible = true;

                _trackClick("no_can_see_it");
            });
            com_camera.GetChild("btnOk").onClick.Add(() =>
            {
                m_tab_other.enabled = true;
                m_tab_other.selected = true;

                _trackClick("can_see_it");
            });
            // 申请摄像头权限
            com_camera.GetChild("btnGotoSetting").onClick.Add(() =>
            {
                BluetoothLEHardwareInterface.OpenSetting();
            });

            // other page
            GComponent com_other = m_root.GetChild("other").asCom;
            GGroup group_list_other = com_other.GetChild("list").asGroup;
            // Each problem row on the summary page has its own button leading to the system
            // settings.
            com_other.GetChildInGroup(group_list_other, "mic").asCom.GetChild("btn").asButton.onClick.Add(() =>
            {
                BluetoothLEHardwareInterface.OpenSetting();
            });
            com_other.GetChildInGroup(group_list_other, "camera").asCom.GetChild("btn").asButton.onClick.Add(() =>
            {
                BluetoothLEHardwareInterface.OpenSetting();
            });
            com_other.GetChild("btnOk").onClick.Add(() =>
            {
                (this.ViewComponent as PopupWindow).Hide();
            });
        }

        bool m_is_visible = false;
        /// <summary>
        /// Runs on each show: the hardware-encode flag is cleared before the player is initialised
        /// in its special mode and set again before the device check starts.
        /// </summary>
        public override async void OnRegister(object[] args)
        {
            m_is_visible = true;

            m_proxy.CheckIsLiveHardwareEncode = false;
            if (!m_is_visible) return;
            LivePlayerManager.Instance.InitAgora(eLivePlayerType.eLivePlayerTypeSpecial, eStudentRtcType.eStudentRtcType_Agora);
            m_proxy.CheckIsLiveHardwareEncode = true;
            LivePlayerManager.Instance.CheckDeviceWork(true);

            // Every opening restarts at the audio step; later tabs unlock one at a time only
            // through each page's OK button.
            m_tab_audio.selected = true;
            m_tab_mic.enabled = false;
            m_tab_camera.enabled = false;
            m_tab_other.enabled = false;

            // The animation is loaded before _updateAudioPage, because that method drops the sound
            // it starts if m_spine is still null.
            m_spine = UISpineLoader.LoadSpine(m_3dloader, "prefab/Liveplayer.prefab", 1, null, false, false);

            _updateAudioPage();

            var parames = m_proxy.BuildLiveTrackProperties();
            // Records that the settings popup was opened.
            SensorsDataAPI.Track("set_button_click", parames);
        }

        /// <summary>
        /// Order matters: local UI resources go first, then the preview stops, the test room is
        /// left and the player is torn down.
        /// </summary>
        public override void OnRemove()
        {
            m_is_visible = false;

            // Clearing m_spine also tells an audio load still in flight to stop the sound it gets
            // back.
            if (m_spine != null)
                m_spine.Dispose();
            m_spine = null;

            if (m_video != null)
            {
                m_video.SetEnable(false);
                // Destroy removes the component, so the null check in _updateCameraPage adds a new
                // one on the next camera visit.
                GameObject.Destroy(m_video);
                m_video = null;
            }

            if (m_sound != null)
                m_sound.Stop();
            m_sound = null;
            
            LivePlayerManager.Instance.StopPreview();
            LivePlayerManager.Instance.CurLivePlayer.ExitSingleLiveRoom();
            LivePlayerManager.Instance.UnitAgora();
        }

        // 正常控件的部分逻辑
        private void _onTabChanged()
        {
            Debug.LogFormat("_onTabChanged pre={0} cur={1}", m_ctrl_tab.previsousIndex, m_ctrl_tab.selectedIndex);
            // Leaving a page undoes what it started: audio stops its looping sound, and mic leaves
            // the test room joined in _updateMicPage.
            if (m_ctrl_tab.previsousIndex == 0) // audio
            {
                if (m_sound != null)
                    m_sound.Stop();
            }
            else if (m_ctrl_tab.previsousIndex == 1) // mic
            {
                LivePlayerManager.Instance.CurLivePlayer.ExitSingleLiveRoom();
            }

            // Each case maps a tab index to its page refresh; index 3 builds the summary.
            switch (m_ctrl_tab.selectedIndex)
            {
                case 0:
                    _updateAudioPage();
                    break;
                case 1:
                    _updateMicPage();
                    break;
                case 2:
                    _updateCameraPage();
                    break;
                case 3:
                    _updateOtherPage();
                    break;
            }
        }

        // camera page
        private void _updateCameraPage(){
            // Recreates the surface when OnRemove destroyed it on an earlier close.
            if (m_video == null)
            {
                GLoader loader = m_root.GetChild("camera").asCom.GetChildByPath("screen.screen2").asLoader;
                m_video = loader.displayObject.gameObject.AddComponent<VideoSurface>();
                m_video.SetFGUILoader(loader);
            }
            // The "mobile" controller picks the mobile layout (1) or the desktop layout (0).
            m_root.GetChild("camera").asCom.GetController("mobile").selectedIndex = UnityEngine.Application.isMobilePlatform ? 1 : 0;

            // The VideoWork flag picks between live preview (state 0) and the failure layout
            // (state 1).
            if (LivePlayerManager.Instance.SelfStudentData.VideoWork)
            {
                // 选择的设备
                if (UnityEngine.Application.isMobilePlatform)
                {
                    m_txt_camera_title.text = "系统内置摄像头";
                }
                else
                {
                    var devices = LivePlayerManager.Instance.GetVideoDevice();
                    // CurSelectDevice holds ids by device kind: slot 0 audio, 1 camera, 2 mic, the
                    // same indices EVENT_LIVE_ROOM_DEVICE_SELECT uses.
                    var deviceId = LivePlayerManager.Instance.CurSelectDevice[1];
                    if (string.IsNullOrEmpty(deviceId))
                    {
                        // With no chosen id, the first listed device is shown as the current
                        // camera.
                        m_txt_camera_title.text = devices[0].deviceName;
                    }
                    else
                    {
                        // If no id matches, the title keeps its previous text; if several match,
                        // the last one wins.
                        foreach (var device in devices)
                        {
                            if (device.deviceId == deviceId)
                                m_txt_camera_title.text = device.deviceName;
                        }
                    }
                }

                m_ctrl_camera_state.selectedIndex = 0;
                LivePlayerManager.Instance.StartPreview();
                // Preview starts first, then the surface is bound to user 0 with an empty string
                // and enabled.
                m_video.SetForUser(0, "");
                m_video.SetEnable(true);

            }
            else
            {
                m_ctrl_camera_state.selectedIndex = 1;
                m_video.SetEnable(false);
            }
        }

        // audio page
        private async void _updateAudioPage()
        {
            // The list is fetched up front but read only when a chosen id has to be matched.
            var devices = LivePlayerManager.Instance.GetSoundDevice();
            // On a failed speaker the animation is hidden, state 1 shows the failure layout and
            // the volume list is shown.
            if (!LivePlayerManager.Instance.SelfStudentData.SoundWork)
            {
                m_3dloader.visible = false;
                m_ctrl_audio_state.selectedIndex = 1;
                m_com_audio_volume.visible = true;
            }
            else
            {
                m_com_audio_volume.visible = false;
                m_3dloader.visible = true;

                var name = string.Empty;
                if (UnityEngine.Application.isMobilePlatform)
                {
                    name = "系统内置音频设备";
                }
                else
                {
                    var deviceId = LivePlayerManager.Instance.CurSelectDevice[0];
                    if (string.IsNullOrEmpty(deviceId))
                    {
                        // With no chosen id, the player fills both the id and the name of its
                        // default device through the ref arguments.
                        LivePlayerManager.Instance.CurLivePlayer.GetSoundDefaultDevice(ref deviceId, ref name);
                    }
                    else
                    {
                        foreach (var device in devices)
                        {
                            if (deviceId == device.deviceId)
                                name = device.deviceName;
                        }
                    }
                }

                m_txt_audio_title.text = name;
                m_ctrl_audio_state.selectedIndex = 0;

                // The sound loads asynchronously, so the popup may change meanwhile. A sound from
                // an earlier call is stopped before the new one is stored. The new one is also
                // stopped if the popup closed (m_spine null) or tab 0 is no longer selected.
                // Example: the user taps OK before loading ends; _onTabChanged saw m_sound null,
                // so only this check stops the sound.
                if (m_sound != null)
                    m_sound.Stop();
                var sound = await AudioUtil.PlaySound("audio/daojishi10s.mp3");
                if (m_sound != null)
                    m_sound.Stop();
                m_sound = sound;
                m_sound.Loop = true;
                if (m_spine == null || m_ctrl_tab.selectedIndex != 0)
                {
                    m_sound.Stop();
                    m_sound = null;
                }
            }
        }

        // mic page
        private void _updateMicPage()
        {
            // 重置音量信息
            _updateVolume(m_com_mic_volume, 0);

            // The "mobile" controller picks the mobile layout (1) or the desktop layout (0).
            m_root.GetChild("mic").asCom.GetController("mobile").selectedIndex = UnityEngine.Application.isMobilePlatform ? 1 : 0;
            // AudioWork is the microphone flag; state 0 is the working layout and state 1 the
            // failure layout.
            if (LivePlayerManager.Instance.SelfStudentData.AudioWork)
            {
                m_ctrl_mic_state.selectedIndex = 0;
                var name = string.Empty;
                if (UnityEngine.Application.isMobilePlatform)
                {
                    name = "系统内置音频麦克风";
                }
                else
                {
                    var deviceId = LivePlayerManager.Instance.CurSelectDevice[2];
                    if (string.IsNullOrEmpty(deviceId))
                    {
                        // With no chosen id, the player fills in its default mic id and name.
                        LivePlayerManager.Instance.CurLivePlayer.GetDefaultMicDevice(ref deviceId, ref name);
                    }
                    else
                    {
                        var devices = LivePlayerManager.Instance.GetMicDevice();
                        foreach (var device in devices)
                        {
                            if (device.deviceId == deviceId)
                                name = device.deviceName;
                        }
                    }
                }

                m_txt_mic_title.text = name;
                // Joins a test room named "test_" plus the user id, which _onTabChanged and
                // OnRemove leave again. In-ear monitoring with noise suppression lets the user
                // hear their own voice.
                LivePlayerManager.Instance.CurLivePlayer.JoinSingleLiveRoom("test_" + m_proxy.UserId, 0 );
				LivePlayerManager.Instance.CurLivePlayer.EnableInEarMonitoring(true, EAR_MONITORING_FILTER_TYPE.EAR_MONITORING_FILTER_NOISE_SUPPRESSION);
            }
            else
            {
                m_ctrl_mic_state.selectedIndex = 1;
            }
        }

        /// <summary>
        /// Builds the summary: each failing device gets a visible row and adds one to err_count,
        /// and the same flags are then reported to tracking.
        /// </summary>
        private void _updateOtherPage()
        {
            var mgr = LivePlayerManager.Instance;
            var com_other = m_root.GetChild("other").asCom;
            var studentData = mgr.SelfStudentData;
            var err_count = 0;
            var mobile = UnityEngine.Application.isMobilePlatform;

            var group_list_other = com_other.GetChild("list").asGroup;
            var com_other_audio = com_other.GetChildInGroup(group_list_other, "audio").asCom;
            // A working speaker hides its row; a failing one shows it with a fixed title.
            if (studentData.SoundWork)
                com_other_audio.visible = false;
            else
            {
                com_other_audio.visible = true;
                com_other_audio.GetChild("title").asTextField.text = "扬声器检测异常";
                err_count++;
            }

            var com_other_mic = com_other.GetChildInGroup(group_list_other, "mic").asCom;
            if (studentData.AudioWork)
                com_other_mic.visible = false;
            else
            {
                com_other_mic.visible = true;

                // Mic and camera rows swap to a permission prompt on mobile and to a failure
                // message on desktop.
                com_other_mic.GetController("mobile").selectedIndex = mobile ? 1 : 0;
                if (mobile)
                    com_other_mic.GetChild("title").asTextField.text = "请开启麦克风权限";
                else
                    com_other_mic.GetChild("title").asTextField.text = "麦克风检测异常";
                err_count++;
            }

            var com_other_camera = com_other.GetChildInGroup(group_list_other, "camera").asCom;
            if (studentData.VideoWork)
                com_other_camera.visible = false;
            else
            {
                com_other_camera.visible = true;

                com_other_camera.GetController("mobile").selectedIndex = mobile ? 1 : 0;
                if (mobile)
                    com_other_camera.GetChild("title").asTextField.text = "请开启摄像头权限";
                else
                    com_other_camera.GetChild("title").asTextField.text = "摄像头检测异常";
                err_count++;
            }

            // State 0 lists problems and state 1 is the all-clear view. Example: mic and camera
            // fail, so err_count is 2, state is 0 and the title shows 2.
            com_other.GetController("state").selectedIndex = err_count > 0 ? 0 : 1;
            if (err_count > 0)
            {
                com_other.GetChild("title").asTextField.text = string.Format("本次检测共发现以下{0}个问题", err_count);
            }

            // device status get method
            {
                bool hasPermission = false;
                var parames = m_proxy.BuildLiveTrackProperties();
                // Each device is reported as normal, no_permission on mobile, or no_device on
                // desktop.
                if (studentData.SoundWork)
                    parames["ysq_state_jc"] = "normal";
                else
                {
                    if (mobile)
                        parames["ysq_state_jc"] = "no_permission";
                    else
                        parames["ysq_state_jc"] = "no_device";
                }

                if (studentData.AudioWork)
                    parames["mic_state_jc"] = "normal";
                else
                {
                    if (mobile || hasPermission)
                        parames["mic_state_jc"] = "no_permission";
                    else
                        parames["mic_state_jc"] = "no_device";
                }
                if (studentData.VideoWork)
                    parames["cam_state_jc"] = "normal";
                else
                {
                    if (mobile || hasPermission)
                        parames["cam_state_jc"] = "no_permission";
                    else
                        parames["cam_state_jc"] = "no_device";
                }

                // Sends the per-device check result as one tracking event.
                SensorsDataAPI.Track("shebei_check_zt", parames);
            }
        }

        /// <summary>
        /// Lights the first part of the child bars in proportion to a 0-255 volume. Example: volume
        /// 128 with 10 children gives p ≈ 0.502, stop = 5, so bars 0-4 show. Volume 0 hides all of
        /// them, and 255 or more shows all of them.
        /// </summary>
        private void _updateVolume(GComponent _com, int _volume)
        {
            float p = _volume / 255f;
            int count = _com.numChildren;
            int stop = (int)(count * p);
            for (int i = 0; i < count; i++)
            {
                GComponent com = _com.GetChildAt(i).asCom;
                com.GetChild("item").visible = i < stop;
            }
        }

        /// <summary>
        /// Records which yes/no answer was tapped, with the shared live tracking properties.
        /// </summary>
        private void _trackClick(string _name)
        {
            var parames = m_proxy.BuildLiveTrackProperties();
            parames["button_click"] = _name;
            SensorsDataAPI.Track("shebei_check_click", parames);
        }

        private static readonly string[] notificationInterests = {
            "EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME", "EVENT_LIVE_ROOM_DEVICE_SELECT","EVENT_LIVE_ROOM_UPDATE_DEVICE","EVT_ENTER_LIVE_ROOM_VIEW"
        };
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }
        public override void HandleNotification(INotification notification)
        {
            var name = notification.Name;
            switch (name)
            {
                // Volume reports only move the bar while the mic tab is selected; the body must be
                // a boxed int.
                case "EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME":
                    {
                        if (m_ctrl_tab.selectedIndex == 1)
                        {
                            var _volume = (int)(notification.Body);
                            _updateVolume(m_com_mic_volume, _volume);
                        }
                        return;
                    }
                case "EVENT_LIVE_ROOM_DEVICE_SELECT":
                    {
                        // The body is [index, name]: 0 updates the audio title, 1 the camera title
                        // and 2 the mic title; other indices are ignored.
                        var body = notification.Body as object[];
                        var index = (int)body[0];
                        var deviceName = (string)body[1];
                        if (index == 0)
                        {
                            m_txt_audio_title.text = deviceName;
                        }
                        else if (index == 1)
                        {
                            m_txt_camera_title.text = deviceName;
                        }
                        else if (index == 2)
                        {
                            m_txt_mic_title.text = deviceName;
                        }

                        return;
                    }
                case "EVENT_LIVE_ROOM_UPDATE_DEVICE":
                    {
                        // Only the open test page is rebuilt; the summary tab (3) is left
                        // unchanged.
                        switch (m_ctrl_tab.selectedIndex)
                        {
                            case 0:
                                _updateAudioPage();
                                break;
                            case 1:
                                _updateMicPage();
                                break;
                            case 2:
                                _updateCameraPage();
                                break;
                        }

                        return;
                    }

                case "EVT_ENTER_LIVE_ROOM_VIEW":
                    {
                        // Entering the live room closes the popup the same way the close button
                        // does.
                        var window = ViewComponent as PopupWindow;
                        window.Hide();
						Facade.SendNotification("CLOSESETTINGS");
                        return;
                    }
            }
        }
    }
}
