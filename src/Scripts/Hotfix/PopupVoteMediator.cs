/*
 * Abstract base for the vote popup. On register it loads the vote question, tells the proxy the
 * vote was opened, and fills one OptionButton per option id. Clicks keep the selection single or
 * multiple, as the vote type requires, while the vote button's style tracks whether anything is
 * selected. Committing sends the selected ids. A stop, commit or leave notification hides the
 * window, and a commit also calls OpenVoteDetailView for subclasses to fill in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using Hetu.IDE;
using UnityEngine;
using Scripts.Application;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    public abstract class PopupVoteMediator : VeryMediator
    {
        /// <summary>
        /// 投票弹窗
        /// </summary>
        public override string MediatorName => "PopupVoteMediator";

        private PopupWindow m_Window;
        [UIName]
        protected GList list;
        [UIName]
        protected GButton voteBtn;

        private List<OptionButton> m_OptionBtns;
        private AppProxy m_Proxy;
        private LiveDataQuestion m_Data;
        private List<int> m_AnswerIds;

        public override void OnCreate()
        {
            // The popup covers the screen and its show animation is turned off.
            ViewComponent.MakeFullScreen();
            m_Window = ViewComponent as PopupWindow;
            m_Window.onShowAnimation = null;//关闭弹窗动画
            GComponent contentPane = m_Window.contentPane;
            // Fills the [UIName] fields list and voteBtn from the content pane, so it must run
            // before they are used below.
            UIBase.Inject(this, contentPane);

            list.itemRenderer = RenderItem;
            voteBtn.onClick.Set(VoteBtnClicked);

            m_OptionBtns = new List<OptionButton>();
            m_AnswerIds = new List<int>();
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            m_Proxy = VeryFacade.Instance.RetrieveProxy(nameof(AppProxy)) as AppProxy;
            m_Data = LivePlayerManager.Instance.GetLiveData<LiveDataQuestion>(Common.MsgType.PUSH_TYPE_LIVE_VOTE_DATA, true);

            m_Proxy.SendOpenVoteMsg(m_Data.VoteData.Id);
            // Cleared before numItems is set, because RenderItem appends a new OptionButton for
            // every item it renders.
            m_OptionBtns.Clear();
            list.numItems = m_Data.VoteData.Options.Count;
            list.ResizeToFit();
            RefreshVoteBtn();
        }

        public override void OnRemove()
        {
            base.OnRemove();
        }

        private void RenderItem(int index, GObject obj)
        {
            int id = m_Data.VoteData.Options[index];
            var option = new OptionButton();
            option.OnCreate(obj.asCom);
            option.OnEnter();
            option.Refresh(id);
            option.SetSelect(false);
            option.SetClickCallback(OptionBtnClicked);
            m_OptionBtns.Add(option);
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

            // Style 0 when at least one option is selected, otherwise style 1.
            voteBtn.GetController("style").selectedIndex = (count > 0) ? 0 : 1;
        }

        private void OptionBtnClicked(int id)
        {
            // Multi-choice toggles only the clicked option. Single choice toggles the clicked one
            // and clears all others, so clicking the selected option leaves nothing selected.
            if (m_Data.VoteData.Type == LiveVoteData.VoteType.MultiChoice)
            {
                var clicked = m_OptionBtns.Find(o => o.Id == id);
                if (clicked != null)
                {
                    clicked.SetSelect(!clicked.IsSelected());
                }
            }
            else// 单选当前点击，互斥之前点击
            {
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

            // With no selection a hint is shown and nothing is sent.
            if (m_AnswerIds.Count < 1)
            {
                VeryFacade.Instance.ShowHint("请选择答案");
                return;
            }

            m_Proxy.SendCommitVoteMsg(m_Data.VoteData.Id, m_AnswerIds);
        }

        /// <summary>
        /// Empty hook, called after a commit notification.
        /// </summary>
        protected virtual void OpenVoteDetailView()
        {

        }

        private static readonly string[] notificationInterests = new string[] {
            NotEvents.EVT_VOTE_STOP,
            NotEvents.EVT_VOTE_COMMIT_ANSWER,   //投票结束弹出详情窗口
            NotEvents.EVENT_LIVE_ROOM_LEAVE
        };

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            // The base handler runs before the window is hidden.
            base.HandleNotification(notification);
            switch (notification.Name)
            {
                case NotEvents.EVT_VOTE_STOP:
                    m_Window.Hide();
                    break;
                case NotEvents.EVT_VOTE_COMMIT_ANSWER:
                    m_Window.Hide();
                    OpenVoteDetailView();
                    break;
                case NotEvents.EVENT_LIVE_ROOM_LEAVE:
                    m_Window.Hide();
                    break;
            }
        }
    }
}
