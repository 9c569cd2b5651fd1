/*
 * PureMVC mediator that shows vote results in a full-screen popup. OnCreate binds the [UIName]
 * fields and sets the list renderer. OnRegister asks the server for vote details, starts polling
 * unless the class is a recording, builds one OptionItem per option, and plays the result
 * animation and sound picked by GetAnswerResult. Answer-update notifications refresh the existing
 * items without restarting their bars. Vote start, vote stop and leaving the room hide the window,
 * and OnRemove stops the polling.
 */
using FairyGUI;
using PureMVC.Interfaces;
using System.Collections.Generic;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using static Scripts.Hotfix.LiveVoteData;

namespace Scripts.Hotfix
{
    public abstract class PopupVoteDetailMediator : VeryMediator
    {
        /// <summary>
        /// Indexed by GetAnswerResult's status, which also drives the result controller, so the
        /// order must match that status. Kept in parallel with m_AudioNames.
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


        /// <summary>
        /// Returned by ListNotificationInterests, and matches the cases handled in
        /// HandleNotification.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
            "EVT_VOTE_START",
            "EVT_VOTE_STOP",
            "EVT_VOTE_UPDATE_ANSWER_INFO",
            "EVENT_LIVE_ROOM_LEAVE"
        };

        private PopupWindow m_Window;

        [UIName] protected Controller result;
        [UIName] protected GList list;
        [UIName] protected GLoader3D spineNode;
        private UISpineLoader voteSpine;
        private Spine.Unity.SkeletonAnimation skeletonAnim;
        private AppProxy m_AppProxy;

        private LiveDataQuestion m_Data;
        private List<OptionItem> m_OptionItems;
        private int m_Timer;

        public override string MediatorName => "PopupVoteDetailMediator";

        public override void OnCreate()
        {
            base.ViewComponent.MakeFullScreen();
            m_Window = ViewComponent as PopupWindow;
            m_Window.onShowAnimation = null;
            var component = m_Window.contentPane;
            // Fills the [UIName] fields from the content pane. It must run before list is used on
            // the next line.
            UIBase.Inject(this, component);
            list.itemRenderer = RenderItem;
            m_OptionItems = new List<OptionItem>();
        }

        public override void OnRegister(params object[] args)
        {
            base.OnRegister(args);

            m_AppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            m_Data = LivePlayerManager.Instance.GetLiveData<LiveDataQuestion>(Common.MsgType.Msg_Vote);

            // Requests details once right away, then the timer keeps polling while the window is
            // shown.
            SendGetDetailReq();

            if (!m_AppProxy.CurLiveClassInfo.IsRecord)//回放不用轮询
            {
                StartTimer();
            }

            // Emptied before numItems is set, because the renderer appends a new OptionItem for
            // each item it renders.
            m_OptionItems.Clear();
            list.numItems = m_Data.VoteData.Options.Count;
            // -1 clears any list selection so no option looks chosen.
            list.selectedIndex = -1;

            PlayAnswerResultAnim();
        }

        public override void OnRemove()
        {
            base.OnRemove();

            StopTimer();
        }

        private void PlayAnswerResultAnim()
        {
            // The same status picks the controller page, the sound and the animation name.
            var status = m_Data.VoteData.GetAnswerResult();
            result.selectedIndex = status;

            // The spine is loaded only once. On that first call the effect plays from the load
            // callback, using the status captured here. Later calls replay it directly. The ?.
            // calls skip playback if the load has not yet set skeletonAnim.
            if (voteSpine == null)
            {
                voteSpine = UISpineLoader.LoadSpine(spineNode, "prefab/eff_vote.prefab", 1, (spine) =>
                {
                    skeletonAnim = spine.GetComponent<Spine.Unity.SkeletonAnimation>();
                    skeletonAnim.AnimationState.Complete += (entry) =>
                    {

                    };
                    AudioUtil.PlaySound(m_AudioNames[status]);
                    // Clearing the state and applying Update(0) shows the new animation's first
                    // pose at once instead of the previous one.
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

        private void RefreshAnswerDetail()
        {
            for (int i = 0; i < m_OptionItems.Count; i++)
            {
                m_OptionItems[i].Refresh(false);
            }
        }

        /// <summary>
        /// Each rendered item gets a new OptionItem whose Refresh(true) grows its bar from zero.
        /// </summary>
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
            // Stops any running loop first, so repeated starts never leave two polls running.
            StopTimer();

            // Each tick re-sends the detail request. The server reply arrives as
            // EVT_VOTE_UPDATE_ANSWER_INFO.
            m_Timer = TimerSystem.Instance.TimeLoop(this, 5, -1, (times) =>
            {
                SendGetDetailReq();
            });
        }

        private void StopTimer()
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

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            base.HandleNotification(notification);
            switch (notification.Name)
            {

                case "EVT_VOTE_START":
                {
                    m_Window.Hide();
                    break;
                }
                case "EVT_VOTE_STOP":
                {
                    m_Window.Hide();
                    break;
                }
                case "EVT_VOTE_UPDATE_ANSWER_INFO":
                    // Passes false so the bars move from their current heights rather than
                    // restarting.
                    RefreshAnswerDetail();
                    break;
                case "EVENT_LIVE_ROOM_LEAVE":
                    m_Window.Hide();
                break;
            }
        }

    }
}
