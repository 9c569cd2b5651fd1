/*
 * Embedded, draggable results panel with the same flow as the popup mediator, driven by Refresh
 * instead of registration. Refresh requests vote details, starts polling unless the class is a
 * recording, builds and sizes the option list, and plays the result effect. OnEnter hooks
 * stage-wide touch handlers and OnExit removes them and stops polling. A touch that starts on this
 * component records the grab offset, moves reposition it inside its parent, and the touch end
 * releases it.
 */
using UnityEngine;
using System.Collections.Generic;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using System;
using FairyGUI;
using VeryFS.Framework.Utility;

namespace Scripts.Hotfix
{
    public class VoteDetail : UIBase
    {
        /// <summary>
        /// Both arrays are indexed by GetAnswerResult's status, so their order must follow it.
        /// </summary>
        private static string[] m_SpineNames = new string[]
        {
            "correct",//全对
            "incorrect",//全错
            "almost", //部分对
            "success",//投票成功
        };
        private static string[] m_AudioNames = new string[]
        {
            "audio/vote_success.mp3", // 全对
            "audio/vote_error.mp3", // 全错
            "audio/vote_error.mp3", // 部分对
            "audio/vote_success.mp3", // 投票成功
        };
        [UIName]
        private GList list;
        [UIName]
        private GLoader3D spineNode;
        private UISpineLoader voteSpine;
        private Spine.Unity.SkeletonAnimation skeletonAnim;
        private AppProxy m_AppProxy;

        private LiveDataQuestion m_Data;
        private List<OptionItem> m_OptionItems;
        private int m_Timer;
        private bool m_InTouch;
        private Vector2 m_Offset;

        public override void OnCreate(GComponent component)
        {
            base.OnCreate(component);
            list.itemRenderer = RenderItem;
            m_OptionItems = new List<OptionItem>();
        }

        public override void OnEnter(params object[] Datas)
        {
            base.OnEnter(Datas);

            // Hooked at stage level so dragging continues when the pointer leaves the component.
            // They must be removed in OnExit, or the handlers keep firing after the panel is gone.
            Stage.inst.onTouchBegin.Add(TouchBegin);
            Stage.inst.onTouchMove.Add(TouchMove);
            Stage.inst.onTouchEnd.Add(TouchEnd);
        }

        public override void OnExit()
        {
            base.OnExit();

            StopTimer();

            Stage.inst.onTouchBegin.Remove(TouchBegin);
            Stage.inst.onTouchMove.Remove(TouchMove);
            Stage.inst.onTouchEnd.Remove(TouchEnd);
        }

        /// <summary>
        /// Each call resends the detail request and restarts polling, so calling it again while
        /// shown does not add a second loop.
        /// </summary>
        public override void Refresh(params object[] Datas)
        {
            m_AppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            m_Data = LivePlayerManager.Instance.GetLiveData<LiveDataQuestion>(Common.MsgType.Msg_Vote);

            SendGetDetailReq();

            if (!m_AppProxy.CurLiveClassInfo.IsRecord)//回放不用轮询
            {
                StartTimer();
            }

            m_OptionItems.Clear();
            list.numItems = m_Data.VoteData.Options.Count;
            // Resized after numItems so the component height follows the option count. TouchMove
            // clamps with that height.
            list.ResizeToFit();
            list.selectedIndex = -1;

            PlayAnswerResultAnim();
        }

        private void PlayAnswerResultAnim()
        {
            var status = m_Data.VoteData.GetAnswerResult();
            if (voteSpine == null)
            {
                voteSpine = UISpineLoader.LoadSpine(spineNode, "prefab/eff_vote.prefab", 1, (spine) =>
                {
                    skeletonAnim = spine.GetComponent<Spine.Unity.SkeletonAnimation>();
                    skeletonAnim.AnimationState.Complete += (entry) =>
                    {

                    };
                    AudioUtil.PlaySound(m_AudioNames[status]);
                    skeletonAnim?.ClearState();
                    skeletonAnim?.AnimationState.SetAnimation(0, m_SpineNames[status], false);
                    skeletonAnim?.Update(0);
                }, true);
            }
            else
            {
                AudioUtil.PlaySound(m_AudioNames[status]);
                skeletonAnim?.ClearState();
                skeletonAnim?.AnimationState.SetAnimation(0, m_SpineNames[status], false);
                skeletonAnim?.Update(0);
            }

        }

        /// <summary>
        /// Public so VotePanel can forward answer-update notifications. It passes false, so the
        /// bars animate from their current heights.
        /// </summary>
        public void RefreshAnswerDetail()
        {
            for (int i = 0; i < m_OptionItems.Count; i++)
            {
                m_OptionItems[i].Refresh(false);
            }
        }

        private void RenderItem(int index, GObject obj)
        {
            var Id = m_Data.VoteData.Options[index];
            OptionItem item = new OptionItem();
            item.OnCreate(obj.asCom);
            item.OnEnter(Id);
            item.Refresh(true);
            m_OptionItems.Add(item);
        }

        private void StartTimer()
        {
            StopTimer();
            m_Timer = TimerSystem.Instance.TimeLoop(this, 5, -1, (times) =>
            {
                SendGetDetailReq();
            });
        }

        /// <summary>
        /// Public so VotePanel can stop polling when the panel is hidden or reset.
        /// </summary>
        public void StopTimer()
        {
            if (m_Timer > 0)
            {
                TimerSystem.Instance.Clear(m_Timer);
                m_Timer = 0;
            }
        }

        private void SendGetDetailReq()
        {
            m_AppProxy.SendGetVoteDetailMsg(m_Data.VoteData.Id);
        }

        private void TouchBegin(EventContext cxt)
        {
            var t = Stage.inst.touchTarget;
            // Only a touch on this component or one of its descendants starts a drag.
            if (!(Component.IsAncestorOf(t?.gOwner) || t?.gOwner == Component))
                return;
            m_InTouch = true;
            var tp = Component.parent.GlobalToLocal(cxt.inputEvent.position);
            // The offset between the touch point and the component position, both in parent
            // coordinates, keeps the grab point under the finger while moving.
            m_Offset = tp - new Vector2(Component.position.x, Component.position.y);
        }

        private void TouchMove(EventContext cxt)
        {
            if (!Visible)
                return;
            if (Component.parent == null)
                return;
            if (!m_InTouch)
                return;

            var pWidth = Component.parent.width;
            var pHeight = Component.parent.height;
            var tWidth = Component.width;
            var tHeight = Component.height;

            var wp = cxt.inputEvent.position;
            var lp = Component.parent.GlobalToLocal(wp);
            lp = lp - m_Offset;
            // Example: a parent of 1000×800 and a component of 200×300 limit x to 100–900 and y to
            // 300–800. This keeps the component inside the parent when its position is its
            // bottom-centre point.
            var x = Math.Clamp(lp.x, tWidth * 0.5f, pWidth - tWidth * 0.5f);
            var y = Math.Clamp(lp.y, tHeight, pHeight);
            Component.SetPosition(x, y, 0);
        }

        private void TouchEnd(EventContext cxt)
        {
            // Ends any drag, wherever the touch is released.
            m_InTouch = false;
        }
    }
}
