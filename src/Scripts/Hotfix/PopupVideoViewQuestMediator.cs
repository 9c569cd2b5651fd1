/*
 * Adds the weekly-study quest widget to the video popup and tracks watching for video quests. On
 * entering a quest it hooks the current player's completion and prepared events, resumes from the
 * stored watched percent, and limits forward dragging. Each second of the base tick reports
 * watched seconds and percent to the quest manager. On completion it reports 100 percent, waits
 * for the weekly finished display, then clicks the close button. Holding S, K and P together
 * toggles a flag that unlocks forward dragging.
 */
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;


namespace Scripts.Hotfix
{
    /// <summary>
    /// 视频课前任务
    /// </summary>
    [View("PopupVideo.Morton")]
    public class PopupVideoViewQuestMediator : QuestInjectTickableMediator
    {
        /// <summary>
        /// Taken from UINewVideoPlayer.Current on entering a quest, and the events are removed from
        /// this same instance on leave.
        /// </summary>
        private UINewVideoPlayer _videoPlayer;
        private FairyGUI.GObject _btnClose;
        private FairyGUI.GButton _minMaxBtn;
        private FairyGUI.Controller _stateCtrl;
        
        /// <summary>
        /// Held-key flags for S, K and P, in that order.
        /// </summary>
        private bool[] _skipStates = new bool[3];
        /// <summary>
        /// Toggled each time all three keys become held. OnEnterQuest does not reset it, so it
        /// carries over into later quests on this mediator.
        /// </summary>
        private bool _skipBanFastForward = false;

        /// <summary>
        /// Watched seconds stored before this session, added to active time in every report.
        /// </summary>
        private int _startSeconds;
        /// <summary>
        /// Resume point in percent. It is 0 for a completed quest, so no seek happens then.
        /// </summary>
        private int _startPercent;
        
        public override string MediatorName => "PopupVideoViewQuestMediator";
        
        /// <summary>
        /// Turns on the base's pause, resume and idle rest tracking.
        /// </summary>
        protected override bool NeedCheckActive => true;

        protected PopupWindow Window => ViewComponent as PopupWindow;
        
        public override void OnCreate()
        {
            base.OnCreate();
            // Needs the view to be a PopupWindow whose content pane has a "video" component;
            // otherwise the chain fails with a null reference.
            var videoCom = ((FairyGUI.Window)this.Window).contentPane.GetChild("video").asCom;
            _btnClose = videoCom.GetChild("closeButton");
            _stateCtrl = videoCom.GetController("state");
            var btnMaxMin = videoCom.GetChild("btnMaxMin");
            _minMaxBtn = btnMaxMin.asButton;

            ViewComponent.AddChild(_questWidgets[0].Component);
            _questWidgets[0].Component.xy = new UnityEngine.Vector2(20, 20);
        }

        protected override bool IsInTargetQuest(Quest quest)
        {
            // Only quests with Video content are entered, so every other quest type leaves this
            // mediator inactive.
            return quest != null && quest.QuestConfig.QuestContent.ContentType == QuestContentType.Video;
        }

        protected override void OnEnterQuest()
        {
            base.OnEnterQuest();
            _videoPlayer = UINewVideoPlayer.Current;
            _videoPlayer.OnCompleteAction += HandleVideoCompleted;
            _videoPlayer.OnPreparedFinished += HandleVideoPrepared;
            _videoPlayer.canDragForwardFunc = CanDragFowardFunctor;
            _stateCtrl.selectedIndex = 1;
            _minMaxBtn.selected = true;
            // Cleared on entry so a key held during a previous quest cannot count toward the
            // toggle.
            _skipStates[0] = _skipStates[1] = _skipStates[2] = false;
            
            _startSeconds =_appProxy.QuestManager.GetWatchedSeconds(_quest.Id);
            _startPercent = _quest.IsCompleted ? 0 : _appProxy.QuestManager.GetWatchedPercent(_quest.Id);
        }

        protected override void OnLeaveQuest()
        {
            _videoPlayer.OnCompleteAction -= HandleVideoCompleted;
            _videoPlayer.OnPreparedFinished -= HandleVideoPrepared;
            base.OnLeaveQuest();
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            UpdateSkipFastForward();
        }

        /// <summary>
        /// Called about once a second by the base tick. It reports stored seconds plus active
        /// seconds since _startTime, together with the player's current percent. Example: 40 stored
        /// and 15 active seconds report 55.
        /// </summary>
        protected override void CheckQuestCompleted()
        {
            if (_videoPlayer == null) return;
            int activeTime = TimeUtil.GetActiveTimeCostSecond(_startTime);
            _appProxy.QuestManager.ReportWatchProgress(_startSeconds + activeTime, _videoPlayer.percent);
        }

        /// <summary>
        /// Reports 100 percent whatever the player's percent is. The close click only runs after
        /// the weekly finished display's await returns.
        /// </summary>
        private async void HandleVideoCompleted(string url)
        {
            _appProxy.QuestManager.ReportWatchProgress(_startSeconds + TimeUtil.GetActiveTimeCostSecond(_startTime), 100);
            await _appProxy.QuestManager.ShowWeeklyQuestFinished();
            _btnClose?.onClick.Call();
        }
        
        private void HandleVideoPrepared()
        {
            if (_videoPlayer != null && _startPercent > 0)
            {
                // Example: totalLen 200 and _startPercent 30 give 200 × 30 × 0.01 = 60.
                float seekTime = (_videoPlayer.totalLen * _startPercent) * 0.01f;
                HotLog.Debug($"[QuestManager]Seek to {seekTime}");
                // The drag check is removed for the seek so the forward jump is not blocked, then
                // put back.
                _videoPlayer.canDragForwardFunc = null;
                _videoPlayer.SeekTo(seekTime);
                _videoPlayer.canDragForwardFunc = CanDragFowardFunctor;
            }
        }

        /// <summary>
        /// Runs every tick. A key's flag sets on its key-down frame and clears on key-up, so the
        /// toggle fires only on the frame the last of the three goes down while the other two are
        /// held.
        /// </summary>
        private void UpdateSkipFastForward()
        {
            if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.S) || UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.K) || UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.P))
            {
                if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.S))
                {
                    _skipStates[0] = true;
                }
                if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.K))
                {
                    _skipStates[1] = true;
                }
                if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.P))
                {
                    _skipStates[2] = true;
                }
                if (_skipStates[0] && _skipStates[1] && _skipStates[2])
                {
                    _skipBanFastForward = !_skipBanFastForward;
                    HotLog.Debug($"[Video]Change state to {_skipBanFastForward}");
                }
            }
            if (UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.S))
            {
                _skipStates[0] = false;
            }
            if (UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.K))
            {
                _skipStates[1] = false;
            }
            if (UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.P))
            {
                _skipStates[2] = false;
            }
        }

        /// <summary>
        /// Forward dragging is allowed in AirTest mode, with no quest, for a completed quest, or
        /// after the key toggle.
        /// </summary>
        private bool CanDragFowardFunctor()
        {
            if (VeryFS.Framework.App.AppDefines.IsAirTest)
            {
                return true;
            }
            return _quest == null || _quest.IsCompleted || _skipBanFastForward;
        }
    }
}
