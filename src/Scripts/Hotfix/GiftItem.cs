/*
 * Shows a badge for pending chat gifts: how many are waiting, the seconds left on the current one,
 * and a shake once ten or fewer seconds remain. RefreshView reads the current gift from the chat
 * live data. UpdateInfo then fills the view, and a repeating TimerSystem loop started by
 * StartTimer runs it again. When the gift runs out, RefreshView starts over with the next current
 * gift. A click opens the gift popup with this item attached, and OnExit stops the loop.
 */
namespace Scripts.Hotfix
{
    public class GiftItem : UIBase
    {
        FairyGUI.GButton btn;
        #region UIBase
        [UIName] private FairyGUI.Controller showCount;
        [UIName] private FairyGUI.GTextField countTxt;
        [UIName] private FairyGUI.GTextField timeTxt;
        [UIName] private FairyGUI.Transition shake;
        #endregion

        private AppProxy m_AppProxy;
        private LiveDataChat m_Chat;
        private GiftInfo m_CurGiftInfo;
        /// <summary>
        /// Handle of the repeating TimerSystem loop; 0 means none is running, which StopTimer
        /// relies on.
        /// </summary>
        private int m_Timer;
        public override void OnCreate(FairyGUI.GComponent component)
        {
            base.OnCreate(component);
            btn = Component.asButton;
            btn.onClick.Set(Clicked);
            m_AppProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
        }

        public override void OnEnter(params object[] Datas)
        {
            base.OnEnter(Datas);
            Refresh();
        }

        public override void OnExit()
        {
            base.OnExit();
            StopTimer();
        }

        public override void Refresh(params object[] Datas)
        {
            base.Refresh(Datas);
            RefreshView();
        }

        public override void RefreshView()
        {
            base.RefreshView();
            m_Chat = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(Common.MsgType.LIVE_CLASS_CHAT, true);
            // The shake and any old loop are stopped first, so a changed gift starts with no
            // leftover animation and no second loop.
            shake.Stop();
            StopTimer();
            // The view is hidden, and UpdateInfo decides again each time. Note that UpdateInfo
            // shows it whenever a gift is pending.
            m_CurGiftInfo = m_Chat.Chat.GetCurGiftInfo();
            SetVisible(false, false);
            UpdateInfo();
            StartTimer();
        }

        private void UpdateInfo(int count = 0)
        {
            if (m_CurGiftInfo == null)
            {
                SetVisible(false, false);
                return;
            }
            // Counts the gifts in the chat list, minus the one the open popup shows as
            // PopupOpenGiftMediator.GiftInfo. With 3 gifts and one of them open, the badge reads
            // x2.
            var temCount = m_Chat.Chat.GiftInfos.Count;
            if (VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.HasMediator("PopupOpenGiftMediator"))
            {
                if (PopupOpenGiftMediator.GiftInfo != null)
                {
                    var index = m_Chat.Chat.GiftInfos.IndexOf(PopupOpenGiftMediator.GiftInfo);
                    if (index >= 0)
                    {
                        temCount--;
                    }
                }
            }
            // Index 1 only for more than one gift: a count of 2 or more selects 1, and 1 or 0
            // selects 0.
            showCount.selectedIndex = temCount > 1 ? 1 : 0;
            countTxt.text = $"x{temCount}";
            SetVisible(true, false);
            var time = m_CurGiftInfo.Indate();
            timeTxt.text = $"{time}s后失效";
            // The shake loops (-1 times) from 10 seconds down, and the playing check keeps each
            // tick from restarting it.
            if (time <= 10)
            {
                if (!shake.playing)
                {
                    shake.Play(-1, 0, null);
                }
            }
            // Expired: RefreshView picks up whatever GetCurGiftInfo returns next and starts a new
            // loop for it.
            if (time <= 0)
            {
                StopTimer();
                RefreshView();
            }
        }

        private void StartTimer()
        {
            if (m_CurGiftInfo == null)
            {
                return;
            }
            var time = m_CurGiftInfo.Indate();
            if (time > 0)
            {
                StopTimer();
                m_Timer = TimerSystem.Instance.TimeLoop(this, 1, -1, UpdateInfo);
            }
        }

        private void StopTimer()
        {
            if (m_Timer > 0)
            {
                TimerSystem.Instance.Clear(m_Timer);
                m_Timer = 0;
            }
        }

        public void PlayShakeAnim()
        {
            shake.Play();
        }

        private void Clicked()
        {
            if (m_CurGiftInfo == null)
            {
                return;
            }
            // The argument order matches PopupOpenGiftMediator.OnRegister: the gift, this item,
            // then true for auto-open, so the popup claims right after its entrance transition.
            VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.ShowWindowAsync(
                "PopupOpenGift.Main",
                new object[] { m_CurGiftInfo, this, true }
                );
        }
    }
}
