/*
 * Plays a recorded live class in a full-screen popup and reports viewing analytics. OnRegister
 * takes a LiveClassInfo from a single argument, switches AppProxy.Status to LiveReplay after
 * saving the old value, builds a VideoPlayerControl when a record URL exists, and sends enter
 * events. Video completion and the back button both lead to OnVideoFinish, which asks whether to
 * review related material and then sends CMD_ENTER_LIVE_RELATED_UNIT or navigates back. OnRemove
 * restores the status, disposes the player and sends leave and duration events, using m_quite_mode
 * to choose the exit labels.
 */
using Newtonsoft.Json.Linq;
using PureMVC.Interfaces;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using LitJson;
using static FairyGUI.GTextField;
using FairyGUI;
using FairyGUI.Utils;
using Spine.Unity;

namespace Scripts.Hotfix
{
    [View(url = "PopupLiveReplay.Morton")]
    public class PopupLiveReplayMediator : VeryMediator
    {
        /// <summary>
        /// Set only when OnRegister receives exactly one argument that is a LiveClassInfo;
        /// otherwise null, which skips the player and both liveId events.
        /// </summary>
        private  LiveClassInfo _liveInfo;
        private VideoPlayerControl _videoPlayerCtl;
        private AppProxy mProxy;
        /// <summary>
        /// Time.realtimeSinceStartup at registration; OnRemove subtracts it to get the watch
        /// duration in seconds.
        /// </summary>
        private float startTime;
        /// <summary>
        /// AppProxy.Status that was in force before this popup opened, put back in OnRemove.
        /// </summary>
        private AppStatus _oldStatus;
        /// <summary>
        /// The back button sets 0, and answering the follow-up message box sets 1; OnRemove and
        /// _trackLeaveLog turn it into different exit labels.
        /// </summary>
        private int m_quite_mode = 0;

        public override string MediatorName => "PopupLiveReplayMediator";
        /// <summary>
        /// Static flag, true from OnRegister to OnRemove, so it can be read without a mediator
        /// instance.
        /// </summary>
        public static bool Visible = false;

        PopupWindow Window => ViewComponent as PopupWindow;

        #region 生命周期

        public override void OnCreate()
        {
            HotLog.LogTrack(this.MediatorName, "OnCreate()");
            var win = ViewComponent as PopupWindow;
            // 屏蔽动画
            win.onShowAnimation = (pop) =>
            {
            };
            //设置窗口全屏
            ((GObject)ViewComponent).MakeFullScreen();
            Window.contentPane.GetChild("btnBack").asButton.onClick.Add(OnClickBtnBack);
            
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        private static readonly string[] notificationInterests = new string[] { "APP_PAUSE" };

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
            switch (notification.Name)
            {
                case "APP_PAUSE":
                    // Null-conditional because no player is built when there is no record URL.
                    _videoPlayerCtl?.Pause();
                    break;
            }
        }
        private async void OnVideoFinish()
        {
            // Without valid course info there is nothing to offer, so it navigates back at once,
            // skipping the dialog and leaving m_quite_mode unchanged.
            if(_liveInfo == null || _liveInfo.courseInfo == null || !_liveInfo.courseInfo.IsValid())
            {
                Facade.NavigateBack();
                return;
            }
            var msgBox = GlobalDefine.UseUniversal ? "MsgBoxStyle4.Common" : "MsgBoxStyle1.Common";
            // Only results 1 and 0 are handled below; any other result leaves the popup open
            // without navigating.
            var ret = await UIUtil.MsgBox(msgBox, "相关项目待学习", "快去查看巩固项目\n 进一步强化知识", 
                "巩固知识", 
                "暂不巩固",MsgBoxType.TwoButton);
            // Set after the dialog returns, so a back press that reaches this point still ends as
            // mode 1 in OnRemove.
            m_quite_mode = 1;
            if(EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Active)
            {
                // Awaited so the eye-protection view is shown before any navigation happens.
                await EyeProtection.Instance.ShowEyeProtectionView(true);
            }

            if (ret == 1)
            {
                Facade.SendNotification("CMD_ENTER_LIVE_RELATED_UNIT", _liveInfo);
            }
            else if (ret == 0)
            {
                Facade.NavigateBack();
            }
        }

        private void OnClickBtnBack()
        {
            m_quite_mode = 0;
            // Pausing first stops playback while the dialog is up; OnVideoFinish is async void and
            // is not awaited, so this handler returns as soon as the dialog opens.
            _videoPlayerCtl?.Pause();
            OnVideoFinish();
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(this.MediatorName, "OnRegister()");
            mProxy = (Facade.RetrieveProxy("AppProxy") as AppProxy);
            // Saved before overwriting so OnRemove can restore it.
            _oldStatus = mProxy.Status;
            mProxy.Status = AppStatus.LiveReplay;
            this.startTime = Time.realtimeSinceStartup;

            Visible = true;
            _liveInfo = null;
           
            if (args != null && args.Length == 1)
            {
                _liveInfo = args[0] as LiveClassInfo;
                mProxy.CurLiveClassInfo = _liveInfo;
            }

            if(_liveInfo!=null && !string.IsNullOrEmpty(_liveInfo.recordUrl))
            {
                _videoPlayerCtl = new VideoPlayerControl(Window.contentPane.GetChild("video").asCom, _liveInfo.recordUrl, true, VideoPlayers.Default);
                _videoPlayerCtl.OnComplete += OnVideoFinish;
            }
            if(_liveInfo!=null)
            {
                // liveId	string	是	直播通道id
                var props = mProxy.BuildCommonTrackProperties(false);
                props["liveId"] = _liveInfo.liveId;
                SensorsAnalytics.SensorsDataAPI.Track("learning_live_watchreplay",props);
            }
            _trackEnterLog();
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(this.MediatorName, "OnRemove()");
            _trackLeaveLog();
            mProxy.Status = _oldStatus;
            Visible = false;
            _videoPlayerCtl?.Dispose();
            _videoPlayerCtl = null;
            if (_liveInfo != null)
            {
                // The cast truncates to whole seconds, e.g. 125.8 s watched gives 125.
                var duration = (int)(Time.realtimeSinceStartup - this.startTime);
                var props = mProxy.BuildCommonTrackProperties(false);
                props["liveId"] = _liveInfo.liveId;
                props["duration"] = duration;
                props["close_method"] = this.m_quite_mode == 0 ? "live_end" : "pop_exit";
                SensorsAnalytics.SensorsDataAPI.Track("learning_live_watchreplay_time",props);
            }
            mProxy.CurLiveClassInfo = null;
        }

        #endregion
        #region automated tracked 

        private void _trackEnterLog()
        {
            try
            {
                var track_properties = mProxy.BuildLiveTrackProperties();
                // EnterLiveMode 0, 1 and 2 map to popup, list and course; any other value leaves
                // source unset.
                if (mProxy.EnterLiveMode == 0)
                {
                    track_properties["source"] = "popup";
                }
                else if (mProxy.EnterLiveMode == 1)
                {
                    track_properties["source"] = "list";
                }
                else if (mProxy.EnterLiveMode == 2)
                {
                    track_properties["source"] = "course";
                }
                // Always 0 for replays.
                track_properties["enter_take_time"] = 0;
                mProxy.FillCommonTrackProperties(track_properties, true);
                SensorsAnalytics.SensorsDataAPI.Track("coding_live_watch_replay_start", track_properties);
            }
            catch (Exception ex)
            {
                // Errors from building or sending the event are logged, not thrown, so
                // registration continues.
                Debug.LogErrorFormat("send replay _trackEnterLog track error {0}", ex.ToString());
            }
        }
        private void _trackLeaveLog()
        {
            try
            {
                var track_properties = mProxy.BuildLiveTrackProperties();
                // Here mode 0 is reported as pop_exit, while OnRemove's close_method reports mode
                // 0 as live_end.
                track_properties["end_type"] = this.m_quite_mode == 0 ? "pop_exit" : "other_exit";
                mProxy.FillCommonTrackProperties(track_properties, true);
                SensorsAnalytics.SensorsDataAPI.Track("coding_live_watch_replay_end", track_properties);
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("send replay _trackLeaveLog track error {0}", ex.ToString());
            }
        }

        #endregion
    }
}
