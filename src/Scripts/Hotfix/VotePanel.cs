/*
 * Hosts the answering panel (VoteInfo) and the results panel (VoteDetail) and switches between
 * them on vote notifications. A vote start shows the answering panel at its original position. A
 * successful commit shows the results panel and keeps the dragged positions. Answer updates
 * refresh the result items, and a stop or room leave hides everything. OnEnter records both
 * children's starting positions and hides them, and if a vote is already running it raises the
 * start notification itself.
 */
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;

namespace Scripts.Hotfix
{
    public class VotePanel : UIBase
    {
        private static readonly string[] notificationInterests = new string[]
        {
            "EVT_VOTE_START",
            "EVT_VOTE_STOP",
            "EVT_VOTE_COMMIT_ANSWER",
            "EVT_VOTE_UPDATE_ANSWER_INFO",
            "EVENT_LIVE_ROOM_LEAVE"
        };

        [UIName]
        private GComponent info;
        [UIName]
        private GComponent detail;
        public VoteInfo VoteInfo { get; private set; }
        public VoteDetail VoteDetail { get; private set; }

        /// <summary>
        /// Starting positions of info and detail, used to undo dragging when a new vote starts or
        /// the vote ends.
        /// </summary>
        private Vector3 m_Pos1;
        private Vector3 m_Pos2;

        private AppProxy m_AppProxy;
        private LiveDataQuestion m_Data;

        public override void OnCreate(GComponent component)
        {
            base.OnCreate(component);

            VoteInfo = new VoteInfo();
            VoteInfo.OnCreate(info);

            VoteDetail = new VoteDetail();
            VoteDetail.OnCreate(detail);
        }

        public override void OnEnter(params object[] Datas)
        {
            base.OnEnter(Datas);

            VoteInfo.OnEnter();
            VoteDetail.OnEnter();
            VoteInfo.SetVisible(false, false);
            VoteDetail.SetVisible(false, false);

            // Recorded after the children are entered and hidden, before any drag, so Reset can
            // restore them.
            m_Pos1 = info.position;
            m_Pos2 = detail.position;

            m_AppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            m_Data = LivePlayerManager.Instance.GetLiveData<LiveDataQuestion>(Common.MsgType.Msg_Vote, true);

            if (m_Data.VoteData.Status == LiveVoteData.VoteStatus.Start)//这里兼容直播中心跳没拉去到直播状态
            {
                // Goes through the same start path as a live notification, so the answering panel
                // opens right away.
                VeryFacade.Instance.SendNotificationImmediately("EVT_VOTE_START");
            }

        }

        public override void OnExit()
        {
            base.OnExit();
            VoteInfo.OnExit();
            VoteDetail.OnExit();
        }

        /// <summary>
        /// Hides both children and stops the result polling. resetPos also moves them back to their
        /// recorded spots.
        /// </summary>
        private void Reset(bool resetPos)
        {
            VoteInfo.SetVisible(false, false);
            VoteDetail.SetVisible(false, false);
            VoteDetail.StopTimer();
            if (resetPos)
            {
                info.position = m_Pos1;
                detail.position = m_Pos2;
            }
        }
        /// <summary>
        /// Empty; this panel changes only through notifications.
        /// </summary>
        public override void Refresh(params object[] Datas)
        {
        }


        /// <summary>
        /// A plain public method, not an override, so its owner must forward the vote notifications
        /// to it.
        /// </summary>
        public void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVT_VOTE_START":
                    {
                        SetVisible(true, false);
                        Reset(true);
                        VoteInfo.SetVisible(true, false);
                        VoteInfo.Refresh();
                        break;
                    }
                case "EVT_VOTE_STOP":
                {
                    SetVisible(false, false);
                    Reset(true);
                    break;
                }
                case "EVT_VOTE_COMMIT_ANSWER":
                    {
                        //提交答案成功
                        SetVisible(true, false);
                        // Keeps positions, so the results appear without undoing the user's
                        // dragging. The answering panel is still hidden.
                        Reset(false);
                        VoteDetail.SetVisible(true, false);
                        VoteDetail.Refresh();
                        break;
                    }
                case "EVT_VOTE_UPDATE_ANSWER_INFO":
                    // Forwarded to the detail items, which move their bars from their current
                    // heights.
                    VoteDetail.RefreshAnswerDetail();
                    break;

                case "EVENT_LIVE_ROOM_LEAVE":
                    SetVisible(false, false);
                    Reset(true);
                break;
            }
        }

    }
}
