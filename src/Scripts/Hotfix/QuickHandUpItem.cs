/*
 * Quick hand-up button driven by QuickHandUpData, which is fetched again on each Refresh, click
 * and list request. Refresh shows the button while a quick hand-up is running and switches the
 * style once the student has joined. When the button goes from hidden to visible, Refresh shows a
 * start hint and records an analytics event; when it goes from visible to hidden, it shows an end
 * hint. A click sends one hand-up with count 1 unless the student has already joined.
 * SendGetStudentList asks for the participant list from the stored cursor only while the hand-up
 * is running.
 */
using FairyGUI;

using VeryFS.Framework.Runtime.MVC;

using SensorsAnalytics;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 快速举手
    /// </summary>
    public class QuickHandUpItem : UIBase
    {
        [UIName]
        private Controller style;

        /// <summary>
        /// The root component itself, used as a button.
        /// </summary>
        private GButton btn;
        private AppProxy m_AppProxy;
        private LiveDataEngagement m_Engagement;
        private LiveHandUpData m_Data;

        public override void OnCreate(GComponent component)
        {
            base.OnCreate(component);
            btn = Component.asButton;
            btn.onClick.Set(Clicked);
        }

        public override void OnEnter(params object[] Datas)
        {
            base.OnEnter(Datas);
        }

        public override void OnExit()
        {
            base.OnExit();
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
            m_AppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            m_Engagement = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(Common.MsgType.EngagementNotify);
            m_Data = m_Engagement.QuickHandUpData;
            // Visibility is read before SetVisible so that only changes trigger hints. Repeated
            // refreshes in the same state stay silent.
            bool oldVisible = Visible;
            SetVisible(m_Data.IsInHandUp);
            style.selectedIndex = m_Data.StudentHandUpTimes > 0 ? 1 : 0;
            if (!oldVisible && Visible)
            {
                VeryFacade.Instance.ShowHint("老师已开始快速举手");
                var properties2 = m_AppProxy.BuildLiveTrackProperties();
                properties2["game_type"] = "quick_hand";
                SensorsDataAPI.Track("start_raise_hand", properties2);
            }
            if (oldVisible && !Visible) { VeryFacade.Instance.ShowHint("老师已结束快速举手"); }
        }

        private void Clicked()
        {
            m_AppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            m_Engagement = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(Common.MsgType.EngagementNotify);
            m_Data = m_Engagement.QuickHandUpData;
            // A count above 0 means this student has already joined, and only one quick hand-up is
            // sent.
            if (m_Data.StudentHandUpTimes > 0)
            {
                VeryFacade.Instance.ShowHint("已参与过举手");
                return;
            }
            // 发送快速举手的信息
            m_AppProxy.SendHandUpMsg(m_Data.Id, "quickHandUp", 1, true);
        }

        public void SendGetStudentList()
        {
            m_AppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            m_Engagement = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(Common.MsgType.EngagementNotify);
            m_Data = m_Engagement.QuickHandUpData;
            if (!m_Data.IsInHandUp) { return; }
            m_AppProxy.SendGetStudentHandUpInfoMsg("quickHandUp", m_Data.Id, m_Data.Cursor, true);
        }
    }
}
