/*
 * Shows a speaking indicator panel in a live room and hides it again, driven by two notifications.
 * A state notification opens the panel when its body is 1 and closes it for any other value. A
 * mic-volume notification scales the volume bars and adds up speaking time. In replay views the
 * panel just toggles, and the bars move at random from the per-frame update hook. Otherwise the
 * panel fades in and out, may start or stop a recording device test, and reports speaking data to
 * analytics on close. Both _onUpdate and _setVolume throttle on m_last_update_time.
 */
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;
using System;
using Cysharp.Threading.Tasks;

using Scripts.Application;

namespace Scripts.Hotfix
{
    public class LiveRoomFakeSpeechMediatorBase : VeryMediator
    {
        /// <summary>
        /// HandleNotification switches on these exact strings, so both lists must change together.
        /// </summary>
        private static readonly string[] notificationInterests = new string[] { "EVENT_LIVE_ROOM_FAKE_SPEECH_STATE", "EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME"};

        private GComponent m_root;
        private GComponent m_volume;
        /// <summary>
        /// Grows by 0.8 for each loud volume notification and is reset on each live open, so it is
        /// a score rather than measured seconds.
        /// </summary>
        private float m_speek_time;
        /// <summary>
        /// Set on each live open to the opposite of BigClassAudience; it feeds both RunsDeviceTest
        /// and the analytics fields.
        /// </summary>
        private bool m_is_speeker;
        /// <summary>
        /// Shared by the replay animation and the volume animation, so an update from either one
        /// also delays the other.
        /// </summary>
        private float m_last_update_time;
        /// <summary>
        /// True only while the fade-out runs; it lets a reopen interrupt the fade, and it tells
        /// OnRemove that the close branch has already stopped the device test.
        /// </summary>
        private bool m_is_closing;

        public override string MediatorName => "LiveRoomFakeSpeechMediatorBase";

        public override void OnCreate()
        {
            // The fakeSpeech component is either a direct child of the view or nested under a
            // child named root.
            if (ViewComponent.GetChild("root") == null)
            {
                m_root = ViewComponent.GetChild("fakeSpeech").asCom;
            }
            else
            {
                m_root = ViewComponent.GetChild("root").asCom.GetChild("fakeSpeech").asCom;
            }
           
            m_volume = m_root.GetChild("volume").asCom;
        }
        

        public override void OnRegister(object[] args)
        {
        }

        public override void OnRemove()
        {
            AppModule.onUpdate -= _onUpdate;
            // A visible panel that is not fading out means a live open had no close, so the device
            // test started there must be stopped here.
            if (m_root.visible && !m_is_closing && !IsReplayView && RunsDeviceTest)
                LivePlayerManager.Instance.StopRecordingDeviceTest();
            m_root.visible = false;
        }

        /// <summary>Replay views have no live microphone.</summary>
        private bool IsReplayView => ViewComponent.gameObjectName != null && ViewComponent.gameObjectName.Contains("LiveReplay");

        /// <summary>
        /// The device test only runs for audience members with working audio on Agora.
        /// </summary>
        private bool RunsDeviceTest => !m_is_speeker && LivePlayerManager.Instance.SelfStudentData.AudioWork && LivePlayerManager.Instance.StudentRtcType == eStudentRtcType.eStudentRtcType_Agora;

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            switch(notification.Name)
            {
                case "EVENT_LIVE_ROOM_FAKE_SPEECH_STATE":
                    int _type = (int)notification.Body;
                    if (_type == 1)
                    {
                        // A second open while the panel is shown is ignored, but an open during
                        // the fade-out goes on and restarts the panel.
                        if (m_root.visible && !m_is_closing)
                            return;
                        if (IsReplayView)
                        {
                            m_root.visible = true;
                            AppModule.onUpdate += _onUpdate;
                        }
                        else
                        {
                            m_is_closing = false;
                            // Stops a pending fade-out without completing it, so its callback does
                            // not hide the panel again just after it reopens.
                            GTween.Kill(m_root, TweenPropType.Alpha, false);
                            m_root.visible = true;
                            m_root.alpha = 0;
                            m_root.TweenFade(1, 0.6f);
                            m_is_speeker = !LivePlayerManager.Instance.BigClassAudience;
                            m_speek_time = 0;
                            // The close branch and OnRemove check the same condition, so every
                            // start is paired with a stop.
                            if (RunsDeviceTest)
                                LivePlayerManager.Instance.StartRecordingDeviceTest();
                            // Volume 0 makes every target scale min(0.1, r*0*1.8) = 0, which
                            // flattens the bars, unless the 0.16s throttle skips the call.
                            _setVolume(0);
                        }  
                    }
                    else
                    {
                        if (!m_root.visible)
                            return;
                        if (IsReplayView)
                        {
                            m_root.visible = false;
                            AppModule.onUpdate -= _onUpdate;
                        }
                        else
                        {
                            // Starts the fade from full opacity even if the fade-in tween had not
                            // finished.
                            m_root.alpha = 1;
                            m_is_closing = true;
                            m_root.TweenFade(0, 0.6f).OnComplete(() =>
                            {
                                m_is_closing = false;
                                m_root.visible = false;
                            });
                            _trackLog(m_speek_time);
                            if (RunsDeviceTest)
                                LivePlayerManager.Instance.StopRecordingDeviceTest();
                        }                        
                    }     
                    break;

                case "EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME":
                    int _micVolume = (int)notification.Body;
                    // Only volumes above 64 count as speaking; for example, three notifications at
                    // volume 200 give 2.4, which _trackLog rounds to 2.
                    if (_micVolume > 64)
                        m_speek_time += 0.8f;
                    _setVolume(_micVolume);
                    break;

                default:
                    break;
            }
        }

        private void _onUpdate()
        {
            if (!m_root.visible)
                return;
            
            // Limits the random bar heights, between 0.02 and 0.1, to one new tween every 0.2s.
            if (Time.realtimeSinceStartup - m_last_update_time < 0.2f)
                return;
            m_last_update_time = Time.realtimeSinceStartup;

            int count = m_volume.numChildren;
            for(int i=0; i<count; ++i)
            {
                GObject _child = m_volume.GetChildAt(i);
                _child.TweenScaleY(UnityEngine.Random.RandomRange(0.02f, 0.1f), 0.3f);
            }
        }

        private void _setVolume(int _micVolume)
        {
            if (Time.realtimeSinceStartup - m_last_update_time < 0.16f)
                return;
            m_last_update_time = Time.realtimeSinceStartup;

            // Maps 0..255 to 0..1; for example, volume 128 gives about 0.502, and a random 0.05
            // then gives 0.05*0.502*1.8 ≈ 0.045, while volume 255 with 0.08 gives 0.144, capped at
            // 0.1.
            float _volume = _micVolume / 255f;
            int count = m_volume.numChildren;
            for (int i = 0; i < count; ++i)
            {
                GObject _child = m_volume.GetChildAt(i);
                _child.TweenScaleY(Mathf.Min(0.1f, UnityEngine.Random.RandomRange(0.02f, 0.1f) * _volume * 1.8f), 0.16f);
            }
        }

        private void _trackLog(float _time)
        {
            // A failure in the proxy lookup, the cast or the tracking call is only logged, so
            // closing the panel never throws.
            try
            {
                AppProxy live_app_proxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
                Dictionary<string, object> properties = live_app_proxy.BuildLiveTrackProperties();
                properties["is_fayan"] = m_is_speeker;

                // Audience members always report a speaking time of 0, whatever volume was
                // counted.
                if (!m_is_speeker)
                    _time = 0;
                properties["time_fayan"] = Mathf.RoundToInt(_time);
                
                SensorsAnalytics.SensorsDataAPI.Track("qykm_fayan", properties);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("LiveRoomFakeSpeechMediatorBase send _trackLog track error {0}", e.ToString());
            }
        }
    }
}
