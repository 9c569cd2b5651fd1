/*
 * Adapts the homepage's recommended-level card into the weekly quest row as an ICardItem that can
 * be big or small. The constructor moves the existing big view into a new wrapper and adds a small
 * card beside it. SetSuggest switches between them: when big it activates the base card, and when
 * small it deactivates it and polls each frame for the unlock time. While small, base update
 * handlers are skipped and SetContent only fills the small card and records when a locked course
 * opens. Reaching that time asks the homepage proxy to add a recommend task.
 */
using System;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    internal class HomepageRecommendLevelItemQuest : HomepageRecommendLevelItem, ICardItem
    {
        private bool _isBig;
        private GComponent _root;
        private HomepageSmallCardItem _smallCard;
        private GComponent _bigCard;
        private string _lockUrl;
        private float _nextUnlockTime;
        public const string TAG = "[" + nameof(HomepageRecommendLevelItemQuest) + "]";

        /// <summary>
        /// Returns the wrapper holding both cards rather than the original big view.
        /// </summary>
        public override GComponent View => _root;

        public bool IsBig => _isBig;

        public int index { get; set; }

        /// <summary>
        /// Completed courses also get the generic unlocked tip key.
        /// </summary>
        public string SuggestTips
        {
            get
            {
                if (QuestStatus == QuestStatus.Locked)
                {
                    return "AvatarTip_CourseWillBeUnlockedTips";
                }

                if (QuestStatus == QuestStatus.UnlockedInProgress)
                {
                    return "AvatarTip_CourseAttendedNotFinishedTips";
                }

                return "AvatarTip_CourseUnlockedTips";
            }
        }

        public HomepageRecommendLevelItemQuest(GComponent root) : base(root)
        {
            // this.root is the component passed to the base constructor, which serves as the big
            // card.
            _bigCard = this.root;
            _lockUrl = UIPackage.GetItemURL("Universal", "quest_button_lock");
            var rootSmallCard = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            _root = rootSmallCard;
            // The big view is moved out of its parent to the wrapper's origin, and the wrapper
            // joins that parent, so the row moves both cards together.
            var parent = _bigCard.parent;
            _bigCard.RemoveFromParent();
            rootSmallCard.AddChild(_bigCard);
            _bigCard.xy = Vector2.zero;
            parent.AddChild(rootSmallCard);
            _smallCard = new HomepageSmallCardItem();
            _smallCard.AttachTo(rootSmallCard);
            _smallCard.OnGoto = OnSmallCardGoto;
        }

        public Vector2 xy
        {
            get => _root.xy;
            set => _root.xy = value;
        }

        public Vector2 size => _root.size;

        /// <summary>
        /// Needs a current recommendation and reads it afresh on each access. Locked is checked
        /// first, then Completed, then UnlockedInProgress when the user has an attend time, and
        /// otherwise UnlockedIncomplete.
        /// </summary>
        public QuestStatus QuestStatus
        {
            get
            {
                var homepageProxy = Facade.RetrieveProxy(nameof(HomepageProxy)) as HomepageProxy;
                var levelRecommend = homepageProxy.GetRecommendLevel();
                var unitUser = levelRecommend.unitData.unitUser;
                if (unitUser.locked)
                {
                    return QuestStatus.Locked;
                }

                if (levelRecommend.unitData.IsFinished)
                {
                    return QuestStatus.Completed;
                }

                if (levelRecommend.unitData.unitUser.attendTime > 0)
                {
                    return QuestStatus.UnlockedInProgress;
                }

                return QuestStatus.UnlockedIncomplete;
            }
        }

        public GObject UI => _root;

        public override void HandleUnitLearnProgressChapter(UnitLearningProgress ulp)
        {
            try
            {
                // While small the big view is hidden, so the base update is skipped and only
                // logged; exceptions are logged rather than passed on.
                if (!_isBig)
                {
                    HotLog.Debug($"{TAG}HandleUnitLearnProgressChapter when small card state");
                    return;
                }

                base.HandleUnitLearnProgressChapter(ulp);
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}HandleUnitLearnProgressChapter, error={e}");
            }
        }


        public override void UpdateLeadToOneStatus(IProxy proxy)
        {
            try
            {
                // Same small-card guard and logging as HandleUnitLearnProgressChapter.
                if (!_isBig)
                {
                    HotLog.Debug($"{TAG}UpdateLeadToOneStatus when small card state");
                    return;
                }

                base.UpdateLeadToOneStatus(proxy);
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}UpdateLeadToOneStatus, error={e}");
            }
        }


        public override void UpdateRelatedExtendLesson()
        {
            try
            {
                if (!_isBig)
                {
                    HotLog.Debug($"{TAG}UpdateRelatedExtendLesson when small card state");
                    return;
                }

                base.UpdateRelatedExtendLesson();
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}UpdateRelatedExtendLesson, error={e}");
            }
        }
        public override void UpdateServiceLiveBar()
        {
            try
            {
                if (!_isBig)
                {
                    HotLog.Debug($"{TAG}UpdateServiceLiveBar when small card state");
                    return;
                }

                base.UpdateServiceLiveBar();
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}UpdateServiceLiveBar, error={e}");
            }
        }

        public override void Deactivate()
        {
            // Detaches the unlock poll so a deactivated card stops checking every frame.
            AppModule.onUpdate -= UpdateSmallCard;
            base.Deactivate();
        }

        public void SetSuggest(bool suggest)
        {
            // Reset and unsubscribe come first, so repeated calls never subscribe UpdateSmallCard
            // twice and a stale unlock time is dropped.
            _nextUnlockTime = 0;
            AppModule.onUpdate -= UpdateSmallCard;
            if (suggest)
            {
                _isBig = true;
                _root.size = _bigCard.size;
                _smallCard.visible = false;
                _bigCard.visible = true;
                Activate();
            }
            else
            {
                _isBig = false;
                _root.size = _smallCard.size;
                _smallCard.visible = true;
                _bigCard.visible = false;
                // The base card is deactivated while small; the poll then waits for SetContent to
                // record an unlock time.
                Deactivate();
                AppModule.onUpdate += UpdateSmallCard;
            }
        }

        protected override void SetContent(IProxy proxy)
        {
            try
            {
                var homepageProxy = proxy as HomepageProxy;
                recommend = homepageProxy.GetRecommendLevel();
                // Big mode fills the base content only after the request succeeded, then refreshes
                // the related extended lesson.
                if (_isBig)
                {
                    if (status == RequestTask.Status.Success)
                    {
                        base.SetContent(proxy);
                        UpdateRelatedExtendLesson();
                    }
                }
                else
                {
                    // small
                    _smallCard.FromRecommendLevel(recommend);
                    // For a locked course, stores the Time.time at which
                    // OpenTimeWithRandomSecondsTick passes: 90 seconds remaining at Time.time 10
                    // gives 100. If the time has already passed, nothing is stored.
                    if (recommend != null && recommend.unitData.unitUser.locked)
                    {
                        var timestampSecond = TimeUtil.GetTimestampSecond();
                        var remaining = recommend.unitData.OpenTimeWithRandomSecondsTick - timestampSecond;
                        HotLog.Debug($"{TAG}Remaining = " + remaining);
                        if (remaining > 0)
                        {
                            _nextUnlockTime = Time.time + remaining;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}SetContent, error={e}");
            }
        }

        /// <summary>
        /// Within 1800 seconds of unlocking, it shows a minutes-and-seconds countdown after the
        /// lock image: 125 seconds gives 02分05秒. Further away, it shows the date and time from
        /// OpenTimeSecondsTick.
        /// </summary>
        protected override string UpdateLockText(long seconds)
        {
            var i = 1800;
            if (seconds <= i)
            {
                var minutes = seconds / 60;
                seconds = seconds % 60;
                return
                    $"<img src=\"{_lockUrl}\"/> 解锁倒计时 {minutes:D2}分{seconds:D2}秒";
            }

            var time = TimeUtil.TimeStampSecondsToDateTime(recommend.unitData.OpenTimeSecondsTick);
            return
                $"<img src=\"{_lockUrl}\"/> {time.Year}/{time.Month:D2}/{time.Day:D2} {time.Hour:D2}:{time.Minute:D2}解锁";
        }

        void OnSmallCardGoto()
        {
            if (QuestStatus == QuestStatus.Locked)
            {
                // Same check as quest items: a locked course only shows a hint, and otherwise the
                // base start action runs.
                Facade.ShowHint("课程尚未解锁", false);
            }
            else
            {
                OnClickStart();
            }
        }

        void UpdateSmallCard()
        {
            // A zero unlock time means nothing is pending; once Time.time passes the stored time,
            // the homepage proxy is asked to add a recommend task.
            if (_nextUnlockTime > 0 && Time.time > _nextUnlockTime)
            {
                var homepageProxy = Facade.RetrieveProxy(nameof(HomepageProxy)) as HomepageProxy;
                homepageProxy.AddRecommendTask(true);
            }
        }
    }
}
