/*
 * Answering panel for a live vote. Refresh notifies the server that the vote was opened, builds
 * one OptionButton per option and sets the vote button's style. With multi-choice, each option
 * toggles on its own; with other types the clicked option toggles and all the others are cleared.
 * The vote button collects the selected ids and commits them, or shows a hint when nothing is
 * chosen. The panel is dragged inside its parent through stage-wide touch handlers, like the
 * detail panel.
 */
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using System.Collections.Generic;
using FairyGUI;
using Hetu;
using System;

namespace Scripts.Hotfix
{
    public class VoteInfo : UIBase
    {
        [UIName]
        private GList list;
        [UIName]
        private GButton voteBtn;
        private List<OptionButton> m_OptionBtns;
        private AppProxy m_Proxy;
        private LiveDataQuestion m_Data;
        /// <summary>
        /// Reused buffer, rebuilt from the current selections on every vote click.
        /// </summary>
        private List<int> m_AnswerIds;

        private bool m_InTouch;
        private Vector2 m_Offset;

        public override void OnCreate(GComponent component)
        {
            base.OnCreate(component);
            list.itemRenderer = RenderItem;
            voteBtn.onClick.Set(VoteBtnClicked);
            m_OptionBtns = new List<OptionButton>();
            m_AnswerIds = new List<int>();
        }

        public override void OnEnter(params object[] Datas)
        {
            base.OnEnter(Datas);
            Stage.inst.onTouchBegin.Add(TouchBegin);
            Stage.inst.onTouchMove.Add(TouchMove);
            Stage.inst.onTouchEnd.Add(TouchEnd);
        }

        public override void OnExit()
        {
            base.OnExit();
            Stage.inst.onTouchBegin.Remove(TouchBegin);
            Stage.inst.onTouchMove.Remove(TouchMove);
            Stage.inst.onTouchEnd.Remove(TouchEnd);
        }

        public override void Refresh(params object[] Datas)
        {
            m_Proxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            m_Data = LivePlayerManager.Instance.GetLiveData<LiveDataQuestion>(Common.MsgType.Msg_Vote);
            // Sent on every Refresh, that is, each time a vote start reopens this panel.
            m_Proxy.SendOpenVoteMsg(m_Data.VoteData.Id);

            // Emptied before numItems is set, because RenderItem appends each new button.
            m_OptionBtns.Clear();
            list.numItems = m_Data.VoteData.Options.Count;
            list.ResizeToFit();
            // Runs after the list is built, because it counts the selected buttons.
            RefreshVoteBtn();
        }

        private void RenderItem(int index, GObject obj)
        {
            var Id = m_Data.VoteData.Options[index];
            OptionButton item = new OptionButton();
            item.OnCreate(obj.asCom);
            // OnEnter gets no data here. The option id arrives through Refresh, and the button
            // starts unselected.
            item.OnEnter();
            item.Refresh(Id);
            item.SetSelect(false);
            item.SetClickCallback(OptionBtnClicked);
            m_OptionBtns.Add(item);
        }

        private void RefreshVoteBtn()
        {
            int count = 0;
            for (int i = 0; i < m_OptionBtns.Count; i++)
            {
                if (m_OptionBtns[i].IsSelected())
                {
                    count++;
                }
            }
            // Style page 0 when at least one option is selected, page 1 when none. Example: zero
            // selected gives 1.
            voteBtn.GetController("style").selectedIndex = count > 0 ? 0 : 1;
        }

        private void OptionBtnClicked(int id)
        {
            if (m_Data.VoteData.Type == LiveVoteData.VoteType.MultiChoice)
            {
                // Multi-choice toggles only the clicked button and leaves the others as they are.
                var clicked = m_OptionBtns.Find(o => o.Id == id);
                clicked.SetSelect(!clicked.IsSelected());
            }
            else
            {
                // The clicked button toggles and every other one is cleared, so at most one stays
                // selected. Clicking the selected one again leaves none selected.
                for (int i = 0; i < m_OptionBtns.Count; i++)
                {
                    if (m_OptionBtns[i].Id == id)
                    {
                        m_OptionBtns[i].SetSelect(!m_OptionBtns[i].IsSelected());
                    }
                    else
                    {
                        m_OptionBtns[i].SetSelect(false);
                    }
                }

            }
            RefreshVoteBtn();
        }

        private void VoteBtnClicked()
        {
            m_AnswerIds.Clear();
            for (int i = 0; i < m_OptionBtns.Count; i++)
            {
                if (m_OptionBtns[i].IsSelected())
                {
                    m_AnswerIds.Add(m_OptionBtns[i].Id);
                }
            }
            // With no selection a hint asks the user to pick an answer, and nothing is sent.
            if (m_AnswerIds.Count < 1)
            {
                VeryFacade.Instance.ShowHint("请选择答案", true);
            }
            else
                m_Proxy.SendCommitVoteMsg(m_Data.VoteData.Id, m_AnswerIds);
        }

        private void TouchBegin(EventContext cxt)
        {
            var t = Stage.inst.touchTarget;
            // Only a touch on this component or one of its descendants starts a drag.
            if (!(Component.IsAncestorOf(t?.gOwner) || t?.gOwner == Component))
                return;
            m_InTouch = true;
            var tp = Component.parent.GlobalToLocal(cxt.inputEvent.position);
            // The grab offset in parent coordinates keeps the touch point fixed on the component
            // while it moves.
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
            // The clamp keeps x half a width from each parent edge and y between the component
            // height and the parent height.
            var x = Math.Clamp(lp.x, tWidth * 0.5f, pWidth - tWidth * 0.5f);
            var y = Math.Clamp(lp.y, tHeight, pHeight);
            Component.SetPosition(x, y, 0);
        }

        private void TouchEnd(EventContext cxt)
        {
            m_InTouch = false;
        }
    }
}
