/*
 * Runs the 3D hand-raise panel. OnCreate builds one self name item and eight numbered name items,
 * passes them with the content loader to a HandUpScene, and wires the hand-up and select-me
 * buttons. Show resets the pending click count, starts a repeating 3-second send timer and fills
 * the scene with the room's students. Hide stops the scene and clears this object's timers. Button
 * clicks only raise a local pending counter, which SendHandUpMsg adds to the server count, sends
 * through AppProxy and resets. HandleNotification routes live-room events to refresh, hide,
 * animate a hand-up, reload students or switch the drag-video view.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FairyGUI;
using UnityEngine;

using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;

using PureMVC.Interfaces;

using Spine.Unity;

using SensorsAnalytics;

namespace Scripts.Hotfix
{
    public class HandUp3DInfo: UIBase
    {
        /// <summary>
        /// Index 0 is the normal view with the light animation and index 1 is the drag-video view.
        /// Only UpdateDragVideoShow switches it, and Show resets it to 0.
        /// </summary>
        [UIName]
        private Controller selectMe;
        [UIName]
        private GLoader content;
        [UIName]
        private GButton handUpBtn;
        [UIName]
        private GButton selectMeBtn;
        /// <summary>
        /// Picks one of four button looks from the total hand-up count (see Refresh).
        /// </summary>
        [UIName("selectMeBtn.style")]
        private Controller selectMeBtnStyle;
        private HandUpStudentNameItem m_SelfNameItem;
        /// <summary>
        /// Holds the children nameItem1 to nameItem8 in that order. It is filled once in OnCreate.
        /// </summary>
        private List<HandUpStudentNameItem> m_NameItems;
        [UIName("t0")]
        private Transition lightAnim;
        [UIName("t1")]
        private Transition selectMeAnim;
        [UIName("t2")]
        private Transition loadingAnim;
        [UIName("handUpBtn.t0")]
        private Transition handUpBtnAnim;
        [UIName("selectMeBtn.t0")]
        private Transition selectMeBtnAnim;
        [UIName]
        private GLoader3D selectMeEfNode;
        UISpineLoader selectMeSpine;
        /// <summary>
        /// Set in the spine loader callback, so it stays null until the prefab has loaded; the
        /// null-conditional calls in UpdateDragVideoShow depend on that.
        /// </summary>
        SkeletonAnimation selectMeSpineAnim;
        // 举手场景
        private HandUpScene m_HandUpScene;
        private AppProxy m_AppProxy;
        private LiveDataEngagement m_Engagement;
        private LiveHandUpData m_Data;
        /// <summary>
        /// Clicks not yet sent to the server. It is added to StudentHandUpTimes for display, and it
        /// is zeroed after each send and by Show and Hide.
        /// </summary>
        private int m_SelectMeBtnClickedTimes;

        public override void OnCreate(GComponent component)
        {
            base.OnCreate(component);
            m_SelfNameItem = new HandUpStudentNameItem();
            m_SelfNameItem.OnCreate(Component.GetChild("selfNameItem").asCom);
            m_NameItems = new List<HandUpStudentNameItem>();
            // Runs 1 to 8 inclusive, so the component must have children named nameItem1 to
            // nameItem8.
            for (int i = 1; i <= 8; i++)
            {
                HandUpStudentNameItem item = new HandUpStudentNameItem();
                item.OnCreate(Component.GetChild($"nameItem{i}").asCom);
                m_NameItems.Add(item);
            }
            m_HandUpScene = new HandUpScene(m_SelfNameItem, m_NameItems, content);
            handUpBtn.onClick.Set(HandUpBtnClicked);
            selectMeBtn.onClick.Set(SelectMeBtnClicked);

            selectMeSpine = UISpineLoader.LoadSpine(selectMeEfNode, "prefab/eff_handup_selectme.prefab", 1.0f,
                (spine) =>
                {
                    selectMeSpineAnim = spine.GetComponent<SkeletonAnimation>();
                    selectMeSpineAnim.AnimationState.Complete += delegate (Spine.TrackEntry entry)
                    {
                    };
                }, true, false);
        }

        public override void OnEnter(params object[] Datas)
        {
            base.OnEnter(Datas);
        }

        public override void OnExit()
        {
            base.OnExit();
            // Hiding on exit also clears the send timer, so no loop outlives the panel.
            Hide();
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
        }

        public override void Refresh(params object[] Datas)
        {
            base.Refresh(Datas);
            // Proxy and data are fetched again on each call, so a reconnect that replaces the live
            // data is picked up.
            m_AppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            m_Engagement = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(Common.MsgType.EngagementNotify);
            m_Data = m_Engagement.HandUpData;
            // Example: the server count is 3 and 2 clicks are pending, so times is 5. The hand-up
            // button hides, select-me shows "5" and the style is 0. At 30 the style is 2, and at
            // 1200 the title is capped at "999" with style 3.
            int times = m_Data.StudentHandUpTimes + m_SelectMeBtnClickedTimes;
            handUpBtn.visible = times == 0;
            selectMeBtn.visible = times > 0;
            selectMeBtn.title = $"{Math.Min(times, 999)}";
            // The thresholds are below 10 for style 0, 10–24 for 1, 25–39 for 2 and 40 and up for
            // 3.
            selectMeBtnStyle.selectedIndex = times < 10 ? 0 : (times < 25 ? 1 : (times < 40 ? 2 : 3));
        }

        #region UI展示与否的接口
        public void Show(bool playLoadingAnim)
        {
            SetVisible(true, false);
            m_AppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            m_Engagement = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(Common.MsgType.EngagementNotify);
            m_Data = m_Engagement.HandUpData;
            // Pending clicks are cleared before Refresh, so the buttons reflect only the server
            // count on entry.
            m_SelectMeBtnClickedTimes = 0;
            m_SelfNameItem.SetVisible(false, false);
            for (int i = 0; i < m_NameItems.Count; i++) { m_NameItems[i].SetVisible(false, false); }
            selectMe.selectedIndex = 0;
            lightAnim?.Play();
            // Loops without end after a 0.5 s delay until the first hand-up click stops it.
            handUpBtnAnim?.Play(-1, 0.5f);
            PlayLoadingAnim();
            Refresh();
            StartTimer();
            m_HandUpScene.Show();
            UpdateStudents();
            // Reports the start of the hand-raise game to analytics, tagged game_hand.
            var properties2 = m_AppProxy.BuildLiveTrackProperties();
            properties2["game_type"] = "game_hand";
            SensorsDataAPI.Track("start_raise_hand", properties2);
        }

        public void Hide()
        {
            SetVisible(false);
            m_HandUpScene.Hide();
            m_SelectMeBtnClickedTimes = 0;
            // Removes the 3-second loop registered under this object.
            TimerSystem.Instance.ClearAll(this);
        }
        #endregion

        #region 消息事件处理
        public void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVENT_LIVE_ROOM_RECONNECT_SUCCESS":
                case "EVT_HAND_UP_STATUS_CHANGE":
                    {
                        Refresh();
                        // A reconnect or status change that ends the hand-up closes the panel.
                        if (!m_Data.IsInHandUp) { Hide(); }
                        break;
                    }
                case "EVT_STUDENT_PARTAKE_HAND_UP":
                    {
                        Refresh();
                        // 如果是自己举手
                        if (m_Data.CurHandUpStudentId == m_AppProxy.UserInfo.id.ToString())
                        {
                            // 如果举手次数 = 1 就说明是第一次举手
                            if (m_Data.StudentHandUpTimes == 1) { m_HandUpScene.HandUp(m_AppProxy.UserInfo.id.ToString(), m_AppProxy.UserInfo.nickname, 1); }
                        }
                        else
                        {
                            // Other students are passed a count of 0.
                            m_HandUpScene.HandUp(m_Data.CurHandUpStudentId, m_Data.CurHandUpStudentName, 0);
                        }
                        break;
                    }
                case "EVENT_LIVE_ROOM_UPDATE_STUDENT":
                    {
                        UpdateStudents();
                        break;
                    }
            case "EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE":
                    {
                        UpdateDragVideoShow();
                        break;
                    }
            }
        }
        #endregion

        #region 其他
        private void UpdateStudents()
        {
            var students = LivePlayerManager.Instance.LiveStudentDatas;
            m_HandUpScene.UpdateStudents(students);
        }

        private void StartTimer()
        {
            // Clears first so a second Show does not stack two loops.
            TimerSystem.Instance.ClearAll(this);
            // 每隔一段时间（3s）就查询是否有未发送的信息
            TimerSystem.Instance.TimeLoop(this, 3.0f, -1, SendHandUpMsg);
        }

        private void HandUpBtnClicked()
        {
            handUpBtnAnim?.Stop();
            m_SelectMeBtnClickedTimes++;
            // Sends at once instead of waiting for the timer. The pending count is reset, so the
            // button only switches once the server's raised count comes back through a
            // notification.
            SendHandUpMsg();
        }

        private void SelectMeBtnClicked()
        {
            selectMeBtnAnim?.Play();
            m_SelectMeBtnClickedTimes++;
            // Refresh runs before the server knows about the click, so the displayed total rises
            // at once. The timer sends it within 3 s.
            Refresh();
            // 请求单独显示自己的名字 
            m_HandUpScene.HandUp(m_AppProxy.UserInfo.id.ToString(), m_AppProxy.UserInfo.nickname, m_Data.StudentHandUpTimes + m_SelectMeBtnClickedTimes);
        }

        /// <summary>
        /// Re-reads the data and returns when nothing is pending or the server is already at 999.
        /// It sends the capped total, not the delta. Example: server 998 with 5 pending sends 999.
        /// Pending is cleared before sending.
        /// </summary>
        private void SendHandUpMsg(int times = 0)
        {
            m_Engagement = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(Common.MsgType.EngagementNotify);
            m_Data = m_Engagement.HandUpData;
            if (m_SelectMeBtnClickedTimes == 0 || m_Data.StudentHandUpTimes >= 999) { return; }
            int handUpTimes = Math.Min(m_Data.StudentHandUpTimes + m_SelectMeBtnClickedTimes, 999);
            m_SelectMeBtnClickedTimes = 0;
            m_AppProxy.SendHandUpMsg(m_Data.Id, "handUp", handUpTimes, false);
        }

        private void PlayLoadingAnim()
        {
            // Plays once with no delay and an empty completion callback.
            loadingAnim?.Play(1, 0, () => { });
        }

        private void UpdateDragVideoShow()
        {
            var selfInfo = LivePlayerManager.Instance.SelfStudentData;
            // The current selectMe index serves as the state, so repeated notifications with an
            // unchanged drag flag do nothing.
            if (selfInfo.IsShowInDrag)
            {
                if (selectMe.selectedIndex == 0)
                {
                    // 切换受控全身预览区域的隐藏显示 
                    m_HandUpScene.SetDragVideoShow(true);
                    selectMe.selectedIndex = 1;
                    lightAnim?.Stop();
                    selectMeAnim?.Play();
                    // Clears old tracks, loops "animation" on track 0, and Update(0) applies the
                    // pose without advancing time.
                    selectMeSpineAnim?.ClearState();
                    selectMeSpineAnim?.AnimationState.SetAnimation(0, "animation", true);
                    selectMeSpineAnim?.Update(0);
                }
            }
            else
            {
                if (selectMe.selectedIndex == 1)
                {
                    // 切换受控全身预览区域的隐藏显示 
                    m_HandUpScene.SetDragVideoShow(false);
                    selectMe.selectedIndex = 0;
                    selectMeAnim?.Stop();
                    lightAnim?.Play();
                }
            }
        }
        #endregion
    }
}
