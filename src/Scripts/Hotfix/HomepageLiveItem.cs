/*
 * Shows the recommended live class card: its type, whether it is open or locked, its truncated
 * name, the teacher and the open time. It falls back to a review state when there is no
 * recommendation, or when the request reports Failed. While the recommended class is not yet open,
 * UpdateInfo reruns every 5 seconds so the card can switch to opened without a reload; Deactivate
 * cancels that timer. A show event fires on the first update after each activation and again
 * whenever the recommendation changes. The three buttons share one handler that enters the
 * recommended class or, without one, opens the live class list.
 */
using DG.Tweening;
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    internal class HomepageLiveItem : StatusItem
    {
        private const string TAG = nameof(HomepageLiveItem);

        private Controller typeCtrl;
        /// <summary>
        /// Second controller with review, opened and locked pages, separate from the base
        /// statusCtrl.
        /// </summary>
        private Controller statusCtrl2;
        private GTextField nameText;
        private GTextField teacherText;
        private GTextField timeText;
        private FSTimer updateTimer;
        /// <summary>
        /// firstTracked and trackRecommend let UpdateInfo report a show only on the first call
        /// after Activate or when the recommendation differs; Activate resets both.
        /// </summary>
        private bool firstTracked;
        private LiveRecommend trackRecommend;

        public HomepageLiveItem(GComponent root) : base(root)
        {
            typeCtrl = root.GetController("type");
            statusCtrl2 = root.GetController("status2");
            nameText = root.GetChild("name").asTextField;
            teacherText = root.GetChild("teacher").asTextField;
            timeText = root.GetChild("time").asTextField;
            root.GetChild("btnLocked").RegisterClick(OnStartButtonClicked);
            root.GetChild("btnEnter").RegisterClick(OnStartButtonClicked);
            root.GetChild("btnReview").RegisterClick(OnStartButtonClicked);
        }
        public override void SetStatus(IProxy proxy, RequestTask.Status status)
        {
            base.SetStatus(proxy, status);

            // Only Failed falls back to the review page; other statuses are left to the base
            // class.
            if (status == RequestTask.Status.Failed)
            {
                statusCtrl.SetSelectedPage(statusSuccess);
                statusCtrl2.SetSelectedPage("review");
            }
        }

        protected override void SetContent(IProxy proxy)
        {
            base.SetContent(proxy);
            UpdateInfo(proxy);
        }

        public override void Activate()
        {
            base.Activate();
            firstTracked = false;
            trackRecommend = null;
            AppModule.onUpdate += OnUpdate;
        }

        public override void Deactivate()
        {
            base.Deactivate();
            FSTimer.Cancel(ref updateTimer);
            AppModule.onUpdate -= OnUpdate;
        }

        void OnUpdate()
        {
        }

        private void UpdateInfo(IProxy proxy)
        {
            var homeproxy = proxy as HomepageProxy;
            var live = homeproxy.GetRecommendLive();
            // The first call always reports, even when live is null; later calls report only when
            // TestEquals says the recommendation changed.
            if (!firstTracked || !LiveRecommend.TestEquals(live, trackRecommend))
            {
                firstTracked = true;
                trackRecommend = live;
                UniversalEventTrack.TrackCodingMajorLiveCardShow(live);
            }
            // Cancelling before a new timer may be scheduled keeps at most one poll pending.
            FSTimer.Cancel(ref updateTimer);
            if (live == null)
            {
                statusCtrl2.SetSelectedPage("review");
            }
            else
            {
                // btype is taken as 1-based, so btype 1 selects controller index 0.
                typeCtrl.SetSelectedIndex((int) live.btype - 1);
                statusCtrl2.SetSelectedPage(live.IsOpen ? "opened" : "locked");
                nameText.text = UniversalUtils.GetConstrainedString(live.liveName ?? "", 20);
                teacherText.text = live.nickName ?? "";
                var date = live.OpenDate;
                // Zero-padded Year.MM.DD HH:mm, e.g. month 3 and minute 5 show as 03 and 05.
                timeText.text =
                    $"{date.Year}.{date.Month:D2}.{date.Day:D2} {date.Hour:D2}:{date.Minute:D2}";
                if (!live.IsOpen)
                {
                    // Reruns UpdateInfo with the same proxy after 5000 ms. The field is cleared
                    // only when it still holds this timer, and a cancelled timer does nothing.
                    updateTimer = FSTimer.CreateEx(5000, item =>
                    {
                        if (item == updateTimer)
                        {
                            updateTimer = null;
                        }

                        if (!item.canceled)
                        {
                            UpdateInfo(proxy);
                        }
                    });
                }
            }
        }

        protected virtual void OnStartButtonClicked()
        {
            var proxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            if (!proxy.model.AllowNavigate("LiveClassList"))
                return;
            // The same GetRecommendLive result decides between entering the class and opening the
            // live class list.
            HotLog.LogTrack(TAG, $"Click 直播");
            var recommend = proxy.GetRecommendLive();
            UniversalEventTrack.TrackCodingMajorLiveCardClick(proxy.GetRecommendLive());
            if (recommend == null)
            {
                Facade.NavigateView("LiveClassList.Universal");
            }
            else
            {
                proxy.EnterRecommendLive(recommend);
            }
        }
    }
}
