/*
 * Drives the live-room blind-box sticker effect. A send notification shows the box and dimmed
 * background and starts a 5-second timer that picks the sticker automatically unless the user
 * clicks first. The open notification fills the icon and name, plays the reveal, flies the icon
 * toward the user's own video, later applies the sticker resource and reports an analytics event.
 * m_is_rec_open, set on open and cleared on send and remove, blocks the click, the auto-pick and
 * the 10-second hide once a box is open.
 */
using FairyGUI;
using PureMVC.Interfaces;
using Common;
using System;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class LiveRoomStickerEffectController : MediatorViewController
    {
        FairyGUI.GComponent m_parent;
        FairyGUI.GComponent m_root;

        FairyGUI.GComponent m_com_effect;
        UISpineLoader m_spine_effect;
        GLoader m_icon;
        GTextField m_text;

        GObject m_bg;

        Spine.Unity.SkeletonAnimation m_skeletonAnim;
        /// <summary>
        /// Icon position inside the effect, captured on the first send; a zero value counts as not
        /// yet captured.
        /// </summary>
        Vector3 m_icon_init_pos;

        /// <summary>
        /// Pending auto-pick timer; cancelled on a click or a new send, and nulled by its own
        /// callback.
        /// </summary>
        FSTimer m_timer;
        /// <summary>
        /// True when the pick was sent by the timer rather than a click; reported as the collection
        /// method.
        /// </summary>
        bool m_auto_get;
        float m_begin_time;
        float m_click_time;
        bool m_is_rec_open;

        public LiveRoomStickerEffectController(GComponent view, GComponent parent, VeryMediator mediator) : base(view, mediator)
        {
            m_root = view;
            m_parent = parent;
        }

        public override void OnCreate()
        {
            m_com_effect = m_root.GetChild("eff_sticker").asCom;
            // Clicks within 2 seconds of the last accepted one, or after the box is open, are
            // ignored; otherwise the auto-pick timer is cancelled so the pick is not sent twice.
            m_com_effect.GetChild("click").onClick.Add(() =>
            {
                if (Time.realtimeSinceStartup - m_click_time < 2 || m_is_rec_open)
                    return;
                m_click_time = Time.realtimeSinceStartup;

                if (m_timer != null)
                    FSTimer.Cancel(ref m_timer);
                m_timer = null;

                var _engagementData = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.OP_COMM_REC_STICKER, true);
                m_auto_get = false;
                _engagementData.StickerData.SendPickStickerMsg();
            });
            m_icon = m_com_effect.GetChild("icon").asLoader;
            m_text = m_com_effect.GetChild("name").asTextField;
            m_bg = m_parent.GetChild("mengban");
        }

        public override void OnRegister(object[] args)
        {

            // The root-space position is read before reparenting so the effect keeps its on-screen
            // place once moved into the parent.
            var _pos = m_com_effect.LocalToRoot(Vector2.zero, GRoot.inst);

            m_parent.AddChild(m_com_effect);
            m_com_effect.position = _pos;
            m_com_effect.visible = false;

            m_bg.visible = false;
            m_icon.visible = false;
            m_text.visible = false;
            m_auto_get = false;

            if (m_timer != null)
                FSTimer.Cancel(ref m_timer);
            m_timer = null;
        }

        public override void OnRemove()
        {
            if (m_spine_effect != null)
                m_spine_effect.Dispose();
            m_spine_effect = null;
            m_is_rec_open = false;
            // Puts the icon back into the effect at the index the click area held, so the click
            // area stays drawn above it and still gets input, then restores its saved position.
            m_com_effect.AddChild(m_icon);
            m_com_effect.SetChildIndexForce(m_icon, m_com_effect.GetChildIndex(m_com_effect.GetChild("click")));
            m_icon.position = m_icon_init_pos;
        }

        private static readonly string[] notificationInterests = new string[]
        {
            "EVENT_LIVE_ROOM_STICKER_SEND",
            "EVENT_LIVE_ROOM_STICKER_OPEN",
            "EVENT_LIVE_ROOM_STICKER_RES_OK",
            "EVENT_LIVE_ROOM_STICKER_STOP"
        };

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVENT_LIVE_ROOM_STICKER_SEND":

                    m_is_rec_open = false;

                    // Captured once, before any fly-away has moved the icon; later sends reuse it.
                    if (m_icon_init_pos == Vector3.zero)
                        m_icon_init_pos = m_icon.position;

                    if (m_spine_effect == null)
                    {
                        // Loaded once per registration; the callback plays manghe_chuxian once,
                        // then switches to looping manghe_xunhuan when it completes. Later sends
                        // just replay manghe_chuxian.
                        m_spine_effect = UISpineLoader.LoadSpine(
                     m_com_effect.GetChild("stickerLoader").asLoader3D,
                     "prefab/eff_manghe.prefab", 0.8f, (spine) =>
                     {
                         m_skeletonAnim = spine.GetComponent<Spine.Unity.SkeletonAnimation>();
                         m_skeletonAnim?.ClearState();
                         m_skeletonAnim?.AnimationState.SetAnimation(0, "manghe_chuxian", false);
                         m_skeletonAnim?.Update(0);

                         m_skeletonAnim.AnimationState.Complete += (entry) =>
                         {
                             if (entry.Animation.Name.Contains("manghe_chuxian"))
                             {
                                 m_skeletonAnim?.ClearState();
                                 m_skeletonAnim?.AnimationState.SetAnimation(0, "manghe_xunhuan", true);
                                 m_skeletonAnim?.Update(0);
                             }
                         };
                     }, true);
                    }
                    else
                    {
                        m_skeletonAnim?.ClearState();
                        m_skeletonAnim?.AnimationState.SetAnimation(0, "manghe_chuxian", false);
                        m_skeletonAnim?.Update(0);
                    }




                    m_com_effect.visible = true;
                    m_bg.visible = true;

                    // The icon may still sit in the parent after an earlier fly-away, so it is
                    // moved back under the click area and reset.
                    m_com_effect.AddChild(m_icon);
                    m_com_effect.SetChildIndexForce(m_icon, m_com_effect.GetChildIndex(m_com_effect.GetChild("click")));
                    m_icon.position = m_icon_init_pos;

                    if (m_timer != null)
                        FSTimer.Cancel(ref m_timer);

                    // After 5 seconds the pick is sent automatically unless the timer was
                    // cancelled or the box was opened meanwhile.
                    m_timer = FSTimer.Create(5 * 1000, (_cancel) =>
                    {
                        m_timer = null;
                        if (_cancel)
                            return;
                        if (m_is_rec_open)
                            return;
                        var _engagementData = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.OP_COMM_REC_STICKER, true);
                        m_auto_get = true;
                        _engagementData.StickerData.SendPickStickerMsg();
                    });

                    // Hides the unopened box after 10 seconds; the open flag keeps it from hiding
                    // a box that is being revealed.
                    FSTimer.Create(10 * 1000, (_) =>
                   {
                       if (m_is_rec_open)
                           return;
                       m_com_effect.visible = false;
                       m_bg.visible = false;
                   });

                    m_begin_time = Time.realtimeSinceStartup;
                    break;
                case "EVENT_LIVE_ROOM_STICKER_OPEN":
                    // Setting this flag stops the click, the pending auto-pick and the 10-second
                    // hide from acting on the opened box.
                    m_is_rec_open = true;
                    if (m_skeletonAnim != null)
                    {
                        //缩回去
                        m_skeletonAnim?.ClearState();

                        m_skeletonAnim?.AnimationState.SetAnimation(0, "manghe_dianjihou", false);
                        m_skeletonAnim?.Update(0);
                    }


                    // The body holds name and id at the top level and a JSON string in detail,
                    // from which url and odds are read.
                    var _data = notification.Body as LitJson.JsonData;
                    var _detail = _data.ReadString("detail", "");
                    var _detailData = LitJson.JsonMapper.ToObject(_detail);
                    var _url = _detailData.ReadString("url", "");
                    var _name = _data.ReadString("name", "");
                    m_icon.url = _url;
                    m_text.text = _name;

                    // One second after transition t0 finishes, the icon flies away; the 5-second
                    // timer below starts now, independently of this chain.
                    m_com_effect.GetTransition("t0").Play(() =>
                    {
                        FSTimer.Create(1 * 1000, (_) =>
                        {
                            _playAnim();
                        });
                    });

                    // Five seconds after opening, hides the effect, applies the picked sticker
                    // resource and broadcasts the own student data.
                    FSTimer.Create(5 * 1000, (_) =>
                   {
                       m_com_effect.visible = false;
                       m_bg.visible = false;

                       var _engagementData = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.OP_COMM_REC_STICKER, true);
                       LivePlayerManager.Instance.SetVideoEffectObj(_engagementData.StickerData.GetStickerRes);
                       VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_STUDENT", LivePlayerManager.Instance.SelfStudentData);
                   });

                    var _proxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                    var _trackPropertis = _proxy.BuildLiveTrackProperties();
                    // box_time is seconds since the send, e.g. sent at 100.0 and opened at 103.5
                    // gives 3.5.
                    _trackPropertis["collection_method"] = m_auto_get ? "automatic" : "manual";
                    _trackPropertis["box_time"] = (Time.realtimeSinceStartup - m_begin_time);
                    _trackPropertis["name_material"] = _name;
                    _trackPropertis["number_material"] = _data.ReadInt("id", 0);
                    _trackPropertis["probability_material"] = _detailData.ReadFloat("odds", 0) * 100 / 100.0f;
                    SensorsAnalytics.SensorsDataAPI.Track("blind_box_collection", _trackPropertis);

                    break;
                case "EVENT_LIVE_ROOM_STICKER_RES_OK":
                    var _engagement = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.OP_COMM_REC_STICKER, true);
                    LivePlayerManager.Instance.SetVideoEffectObj(_engagement.StickerData.GetStickerRes);
                    break;
                case "EVENT_LIVE_ROOM_STICKER_STOP":
                    m_com_effect.visible = false;
                    m_bg.visible = false;
                    m_icon.visible = false;
                    m_text.visible = false;
                    break;
            }
        }

        /// <summary>
        /// Flies the icon toward the user's own video box. In an adapted small class the own page
        /// index picks pc_student1 to pc_student4, e.g. index 2 gives pc_student3; index 4 or more
        /// finds no target and returns, leaving the 5-second timer to hide the effect.
        /// </summary>
        void _playAnim()
        {
            var _proxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            GComponent _com = null;
            if (_proxy.CurLiveClassInfo.isAdaptSmallClassLive)
            {
                int _selfindex = LivePlayerManager.Instance.GetStudentInCurPageIndex(LivePlayerManager.Instance.SelfStudentData.Uid);

                if (_selfindex < 4)
                {
                    _com = m_parent.GetChild($"pc_student{_selfindex + 1}").asCom;
                }
            }
            else
            {
                _com = m_parent.GetChild("pc_student_self").asCom;
            }

            if (_com == null)
                return;

            // The icon is reparented into the parent at its current root position, so hiding the
            // effect below does not hide it during the tween.
            var _pos = m_icon.LocalToRoot(Vector2.zero, GRoot.inst);
            m_parent.AddChild(m_icon);
            m_icon.position = _pos;

            // Over one second the icon moves to the target's position raised by half its height
            // and shrinks to nothing.
            m_icon.TweenMove((Vector2)(_com.position - new Vector3(0, _com.height / 2)), 1.0f);
            m_icon.TweenScale(Vector2.zero, 1.0f);

            m_com_effect.visible = false;
            m_bg.visible = false;


        }
    }

}
