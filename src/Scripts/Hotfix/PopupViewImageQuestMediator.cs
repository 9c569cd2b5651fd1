/*
 * Defines the per-second tick base for quest mediators and the image-view mediator built on it.
 * QuestInjectTickableMediator hooks OnUpdate into the app update loop between entering and leaving
 * a quest and accumulates frame time. It calls CheckQuestCompleted once per whole second while the
 * feature is on and the current weekly quest exists and is incomplete. PopupViewImageQuestMediator
 * attaches the quest widget at (20, 20) for image quests and reports stored plus active seconds
 * with a percent of 0.
 */
using Dravilix.Morton3D.Runtime;
using VeryFS.Framework.Runtime.MVC;


namespace Scripts.Hotfix
{
    public abstract class QuestInjectTickableMediator : QuestInjectMediator
    {
        /// <summary>
        /// Reduced by 1 rather than zeroed after each check, so the surplus carries over. Example:
        /// 0.98 then 0.05 gives 1.03, one check, and 0.03 left.
        /// </summary>
        protected float _accumulatedSeconds;
        /// <summary>
        /// Active-time stamp taken at quest entry, which subclasses pass to
        /// GetActiveTimeCostSecond.
        /// </summary>
        protected float _startTime;
        
        protected override void OnEnterQuest()
        {
            base.OnEnterQuest();
            VeryFS.Framework.App.AppModule.onUpdate += OnUpdate;
            _accumulatedSeconds = 0;
            _startTime = TimeUtil.GetActiveTimeSecond();
        }

        protected override void OnLeaveQuest()
        {
            VeryFS.Framework.App.AppModule.onUpdate -= OnUpdate;
            base.OnLeaveQuest();
        }

        /// <summary>
        /// The early returns stop accumulation entirely, so no time is banked while the feature is
        /// off, there is no quest, or the quest is complete.
        /// </summary>
        protected virtual void OnUpdate()
        {
            if(!_appProxy.QuestManager.IsFeatureEnabled)
            {
                return;
            }
            if (_appProxy.QuestManager.CurrentWeeklyStudyQuest == null) 
            {
                return;
            }
            if (_appProxy.QuestManager.CurrentWeeklyStudyQuest.IsCompleted) 
            {
                return;
            }
            _accumulatedSeconds += UnityEngine.Time.deltaTime; 
            // At most one check runs per frame. A 3-second frame leaves 2 in the accumulator,
            // which triggers checks on the next two frames.
            if (_accumulatedSeconds >= 1)
            {
                // 实际间隔比1秒多了
                _accumulatedSeconds -= 1;
                CheckQuestCompleted();
            }
        }
        
        protected abstract void CheckQuestCompleted();
    }

    /// <summary>
    /// 图片课前任务
    /// </summary>
    [View("PopupViewImageView.Common")]
    public class PopupViewImageQuestMediator : QuestInjectTickableMediator
    {
        public override string MediatorName => "PopupViewImageQuestMediator";

        /// <summary>
        /// Watched seconds stored before this session, read on entering the quest.
        /// </summary>
        private int _startSeconds;
        
        protected override bool NeedCheckActive => true;

        public override void OnCreate()
        {
            base.OnCreate();
            ViewComponent.AddChild(_questWidgets[0].Component);
            _questWidgets[0].Component.xy = new UnityEngine.Vector2(20, 20);
        }

        protected override void OnEnterQuest()
        {
            base.OnEnterQuest();
            _startSeconds = _appProxy.QuestManager.GetWatchedSeconds(_quest.Id);
        }

        protected override bool IsInTargetQuest(Quest quest)
        {
            return quest != null && quest.QuestConfig.QuestContent.ContentType == QuestContentType.Image;
        }

        protected override void CheckQuestCompleted()
        {
            int activeTime = TimeUtil.GetActiveTimeCostSecond(_startTime);
            // Always reports percent 0, since an image has no playback position.
            _appProxy.QuestManager.ReportWatchProgress(_startSeconds + activeTime, 0);
        }
    }
}
