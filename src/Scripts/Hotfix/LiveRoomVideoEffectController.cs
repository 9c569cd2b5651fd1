/*
 * Plays praise effects on the live-room videos: a heart or main Spine effect, with a copy of each
 * for other students, plus a floating gold count placed under the praised video. OnRegister loads
 * the Spine prefabs and stores each loader in its component's data, where PraiseStudent reads it
 * back; the copies for other students load only after their originals finish. The gold component
 * is moved to the root's parent in OnCreate so it can be positioned over any video, and OnRemove
 * disposes all loaders.
 */
using FairyGUI;
using PureMVC.Interfaces;
using Common;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class LiveRoomVideoEffectController : MediatorViewController
    {
        FairyGUI.GComponent m_parent;
        FairyGUI.GComponent m_root;

        FairyGUI.GComponent m_com_main;
        UISpineLoader m_spine_main_effect;

        FairyGUI.GComponent m_com_heart;
        UISpineLoader m_spine_heart_effect;

        FairyGUI.GComponent m_com_gold;
        UISpineLoader m_spine_gold_effect;

        FairyGUI.GComponent m_com_other;
        UISpineLoader m_spine_other_effect;

        FairyGUI.GComponent m_com_other_heart;
        FairyGUI.GComponent m_com_selected;
        UISpineLoader m_spine_other_heart_effect;

        string m_audio_main = "audio/praise_main.mp3";
        string m_audio_heart = "audio/praise_heart.mp3";

        public LiveRoomVideoEffectController(GComponent view, GComponent parent, VeryMediator mediator) : base(view, mediator)
        {
            m_root = view;
            m_parent = parent;
        }

        public override void OnCreate()
        {

            m_com_main = m_root.GetChild("eff_main").asCom;
            m_com_heart = m_root.GetChild("eff_heart").asCom;
            m_com_gold = m_root.GetChild("eff_gold").asCom;

            m_com_other = m_root.GetChild("eff_other").asCom;
            m_com_other_heart = m_root.GetChild("eff_other_heart").asCom;
            m_com_selected = m_root.GetChild("eff_select").asCom;

            m_root.parent.AddChild(m_com_gold);

            // Base scales are kept from creation so each OnRegister scales from the original size
            // instead of compounding an earlier reduction.
            m_com_main_scale = m_com_main.scale;
            m_com_heart_scale = m_com_heart.scale;
        }

        public override void OnRegister(object[] args)
        {
            int width = Screen.width;
            int height = Screen.height;

            // Narrow screens get a smaller effect: 1920x1080 is about 1.78, above 14/9 (about
            // 1.56), so 0.95; 1024x768 is about 1.33, so 0.8.
            float _scale = 0.95f;
            /// 屏幕比例小于14:9,减小动画大小
            if (width / (float)height < (14 / 9.0f))
                _scale = 0.8f;
            // The other-student copy is loaded inside this completion callback, so
            // m_com_other.data stays unset until the main prefab has loaded.
            m_spine_main_effect = UISpineLoader.LoadSpine(
                m_com_main.GetChild("loader").asLoader3D,
                "prefab/eff_praise_main.prefab", 1, (obj) =>
                {
                    m_spine_other_effect = UISpineLoader.LoadSpine(
                        m_com_other.GetChild("loader").asLoader3D,
                        "prefab/eff_praise_main.prefab",
                        1, null, true
                        );

                    m_com_other.data = m_spine_other_effect;
                }, true);
            m_com_main.data = m_spine_main_effect;

            // Same chain as the main effect: the other-student heart copy loads after this one.
            m_spine_heart_effect = UISpineLoader.LoadSpine(
                m_com_heart.GetChild("loader").asLoader3D,
                "prefab/eff_praise_heart.prefab", 1, (obj) =>
                {
                    m_spine_other_heart_effect = UISpineLoader.LoadSpine(
                        m_com_other_heart.GetChild("loader").asLoader3D,
                        "prefab/eff_praise_heart.prefab",
                        1, null, true
                        );

                    m_com_other_heart.data = m_spine_other_heart_effect;
                }, true);
            m_com_heart.data = m_spine_heart_effect;

            m_spine_gold_effect = UISpineLoader.LoadSpine(
                m_com_gold.GetChild("loader").asLoader3D,
                "prefab/eff_praise_gold.prefab", 1, null, false);

            m_com_gold.data = m_spine_gold_effect;
            // The gold effect stays visible but is parked far off-screen until PraiseStudent moves
            // it under a video.
            m_com_gold.position = new Vector3(-9999, -9999);
            m_com_gold.visible = true;

            m_com_main.visible = false;
            m_com_heart.visible = false;
            m_com_other.visible = false;
            m_com_other_heart.visible = false;

            m_com_main.scale = m_com_main_scale * _scale;
            m_com_heart.scale = m_com_heart_scale * _scale;
            AudioModule.LoadSound(m_audio_main);
            AudioModule.LoadSound(m_audio_heart);
        }

        public override void OnRemove()
        {
            m_com_selected.visible = false;
            // Each loader is disposed once and nulled, so a second remove skips it.
            if (m_spine_main_effect != null)
                m_spine_main_effect.Dispose();
            m_spine_main_effect = null;

            if (m_spine_heart_effect != null)
                m_spine_heart_effect.Dispose();
            m_spine_heart_effect = null;

            if (m_spine_gold_effect != null)
                m_spine_gold_effect.Dispose();
            m_spine_gold_effect = null;

            if (m_spine_other_effect != null)
                m_spine_other_effect.Dispose();
            m_spine_other_effect = null;

            if (m_spine_other_heart_effect != null)
                m_spine_other_heart_effect.Dispose();
            m_spine_other_heart_effect = null;
        }

        /// <summary>
        /// No notifications are listened to; this controller is driven only by direct calls.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {

        };

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {


            }
        }



        /// <summary>
        /// Chooses the effect by two flags: self with zero gold gives the heart, self with gold
        /// gives the main effect, and others get the matching copy with their name in the texts.
        /// The tip shows PraiseInfo.PraiseForCoinNum rather than _gold. The gold popup appears only
        /// when _com is given and _gold is above zero.
        /// </summary>
        public void PraiseStudent(GComponent _com, LiveStudentData _data, int _gold, bool _self)
        {
            GComponent _target;
            string _audio;
            string _name;
            string _tip;

            if (_self)
            {
                ///就是自己
                if (_gold == 0)
                {
                    _target = m_com_heart;
                    _audio = m_audio_heart;
                    _name = "祝贺你";
                    _tip = "得到一个大大的奖励";
                }
                else
                {
                    _target = m_com_main;
                    _audio = m_audio_main;
                    _name = "你表现的太棒啦";
                    _tip = string.Format("奖励{0}金币", PraiseInfo.PraiseForCoinNum);
                }
            }
            else
            {
                ///不是自己
                if (_gold == 0)
                {
                    _target = m_com_other_heart;
                    _audio = m_audio_heart;
                    _name = string.Format("祝贺{0}", _data.Name);
                    _tip = "得到一个大大的奖励";

                }
                else
                {
                    _target = m_com_other;
                    _audio = m_audio_main;
                    _name = string.Format("{0}表现的太棒啦", _data.Name);
                    _tip = string.Format("奖励{0}金币", PraiseInfo.PraiseForCoinNum);
                }
            }

            // Restarts the skeleton's first animation once and hides the target when it completes;
            // the loader's SkeletonAnimation is used directly, so its Spine load must have
            // finished by now.
            var _load = (_target.data as UISpineLoader);
            _load.SkeletonAnimation.AnimationState.ClearTrack(0);
            _load.SkeletonAnimation.AnimationState.SetAnimation(0, _load.SkeletonAnimation.skeleton.Data.Animations.Items[0], false).Complete +=
                    (entry) => { _target.visible = false; };

            _target.GetTransition("t0").Play();

            _target.GetChild("name").asTextField.text = _name;
            _target.GetChild("tip").asTextField.text = _tip;

            _target.visible = true;
            // Moving the target to the last index draws it above the root's other children.
            m_root.SetChildIndex(_target, m_root.numChildren - 1);
            AudioModule.PlaySound(_audio, AudioChannel.Effect);

            if (_com != null)
            {
                if (_gold > 0)
                {
                    //基础金币动画
                    if (_com.parent == m_root)
                        m_com_gold.scale = Vector2.one;
                    else
                        m_com_gold.scale = Vector2.one * 0.8f;

                    // Anchors the gold at 60% of the video's width along its bottom edge, e.g. a
                    // 200x150 video gives local (120, 150), converted to the root's parent where
                    // the gold lives.
                    var _curpos = _com.LocalToGlobal(new Vector2(_com.size.x / 2 + _com.size.x * 0.1f, _com.size.y));

                    m_com_gold.position = m_root.parent.GlobalToLocal(_curpos);

                    var _load1 = (m_com_gold.data as UISpineLoader);
                    _load1.SkeletonAnimation.AnimationState.ClearTrack(0);
                    _load1.SkeletonAnimation.AnimationState.SetAnimation(0, _load1.SkeletonAnimation.skeleton.Data.Animations.Items[0], false).Complete +=
                    (entry) => { m_com_gold.visible = false; };

                    // Plays t0 once after a 1.75-second delay.
                    m_com_gold.GetTransition("t0").Play(1, 1.75f, null);

                    m_com_gold.GetChild("num").asTextField.text = string.Format("+{0}", _gold);
                    m_com_gold.visible = true;

                }
            }
        }

        public void PlaySelectEffect()
        {
            // The selection effect is shown as its t0 transition starts and hidden again when it
            // completes.
            m_com_selected.GetTransition("t0").Play(() =>
            {
                m_com_selected.visible = false;

            });

            m_com_selected.visible = true;
        }
        /// <summary>
        /// Scales captured in OnCreate, multiplied by the screen factor in OnRegister.
        /// </summary>
        Vector2 m_com_main_scale;
        Vector2 m_com_heart_scale;
    }

}
