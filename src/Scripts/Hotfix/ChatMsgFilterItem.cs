/*
 * A chat-filter dropdown for the live-room chat list. The filter button opens and closes the info
 * panel. Opening the panel reads the current filter type from the chat live data into the
 * controller and sends a chat-list update notification. Each of the three option buttons writes
 * the controller's page back as the filter type for the current live id, sends the same
 * notification, and records a SensorsAnalytics event. A stage-wide touch-begin listener, added in
 * OnEnter and removed in OnExit, closes the panel when a touch lands outside it. OnEnter must run
 * before any option click, because it fetches m_AppProxy.
 */
using System.Collections.Generic;
using UnityEngine;
using PureMVC.Patterns;
using PureMVC.Interfaces;
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;
using VeryFS;
using Common;

namespace Scripts.Hotfix
{
    public class ChatMsgFilterItem : UIBase
    {
        [UIName]
        private Controller toggle;
        [UIName]
        private GButton toggle1;
        [UIName]
        private GButton toggle2;
        [UIName]
        private GButton toggle3;
        [UIName]
        private GGroup infoNode;
        [UIName]
        private GButton filterBtn;

        private AppProxy m_AppProxy;
        private LiveDataChat m_Chat;

        public override void OnCreate(GComponent component)
        {
            base.OnCreate(component);
            toggle1.onClick.Set(Toggle1Clicked);
            toggle2.onClick.Set(Toggle2Clicked);
            toggle3.onClick.Set(Toggle3Clicked);
            filterBtn.onClick.Set(FilterBtnClicked);
        }

        public override void OnEnter(params object[] Datas)
        {
            base.OnEnter(Datas);
            m_AppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // The panel starts closed on every enter, whatever state it was left in on the
            // previous exit.
            SetInfoNodeShow(false);
            Stage.inst.onTouchBegin.Add(TouchBegin);
        }

        public override void OnExit()
        {
            base.OnExit();
            Stage.inst.onTouchBegin.Remove(TouchBegin);
        }

        void SetInfoNodeShow(bool show)
        {
            infoNode.visible = show;
            if (show)
            {
                m_Chat = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(MsgType.Chat);
                // The filter enum and the controller page index are cast to each other in both
                // directions, so enum value N always shows controller page N.
                toggle.selectedIndex = (int)m_Chat.Chat.FilterType;
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_CHATLIST", false);
            }
        }

        void ToggleChanged()
        {
            m_Chat = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(MsgType.Chat);
            // The filter type is taken from the controller's page at the moment the handler runs,
            // not from which button was clicked.
            m_Chat.Chat.SetFilterType(m_AppProxy.CurLiveClassInfo.liveId, (ChatMsgFilterType)toggle.selectedIndex);
            VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_CHATLIST", false);
        }

        void Toggle1Clicked()
        {
            ToggleChanged();
            var properties = m_AppProxy.BuildLiveTrackProperties();
            // The three click handlers differ only in this property value, which names the chosen
            // filter for the analytics event.
            properties["guolv_type"] = "all_im";
            SensorsAnalytics.SensorsDataAPI.Track("student_qiehuan_im", properties);
        }

        void Toggle2Clicked()
        {
            ToggleChanged();
            var properties = m_AppProxy.BuildLiveTrackProperties();
            properties["guolv_type"] = "teacher_im";
            SensorsAnalytics.SensorsDataAPI.Track("student_qiehuan_im", properties);
        }

        void Toggle3Clicked()
        {
            ToggleChanged();
            var properties = m_AppProxy.BuildLiveTrackProperties();
            properties["guolv_type"] = "close_im";
            SensorsAnalytics.SensorsDataAPI.Track("student_qiehuan_im", properties);
        }

        void FilterBtnClicked()
        {
            // The panel's current visibility is the only state, so each click flips it. Opening it
            // re-syncs the controller from the chat data.
            SetInfoNodeShow(!infoNode.visible);
        }

        void TouchBegin(EventContext cxt)
        {
            // While the panel is closed, touches are ignored.
            if (!infoNode.visible)
            {
                return;
            }
            DisplayObject target = Stage.inst.touchTarget;
            // A touch on this item or any of its descendants keeps the panel open. When the touch
            // hits no display object, target is null and so is gOwner.
            bool a1 = Component.IsAncestorOf(target?.gOwner) || target?.gOwner == Component;
            // Touches on the filter button are excluded as well. Touch-begin fires before the
            // click, so closing here would let FilterBtnClicked immediately reopen the panel.
            bool a2 = filterBtn.IsAncestorOf(target?.gOwner) || target?.gOwner == filterBtn;
            if (!a1 && !a2)
            {
                SetInfoNodeShow(false);
            }
        }
    }
}
