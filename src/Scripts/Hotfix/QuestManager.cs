/*
 * Tracks weekly study quests for the homepage's recommended unit. It holds the quest list and
 * decides which quest is suggested and which are locked, unlocked or expired. It launches a chosen
 * quest according to its content type and turns later progress reports into completion, rewards
 * and learning events. The recommendation given to SetHomepageRecommend scopes most shared state:
 * the per-user progress cache, the avatar-tip PlayerPrefs keys and the unit id written into
 * events. CurrentWeeklyStudyQuest is the active quest: GotoQuest sets it, the Report methods feed
 * actions through BuildCompletionContext into its completion condition, and ReportQuestEnd clears
 * it. Init must run first, and most public entry points do nothing while IsFeatureEnabled is
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using Dravilix.Morton3D.Player;
using LitJson;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using static VeryFS.Framework.App.AppModule;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    
    public
    sealed partial class QuestManager : IDisposable
    {
        /// <summary>
        /// Suffixes of PlayerPrefs keys. Each full key is prefixed with the user id and stores the
        /// unit id that was current when it was set, so a tip counts as seen only for that unit;
        /// UpdateFallbackTips deletes keys written for another unit.
        /// </summary>
        public const string FallbackNewEquipKey = "avatarTips.fallbackNewEquip";
        public const string FallbackStoreKey = "avatarTips.fallbackStore";
        public const string FallbackTakePhotoKey = "avatarTips.fallbackTakePhotos";
        /// <summary>
        /// Marks the take-photo tip as seen for the current unit; with no recommendation the stored
        /// unit id is 0.
        /// </summary>
        public void SetTakePhotoFlag()
        {
            var unitId = _homepageRecommend != null ? _homepageRecommend.unitData.unitUser.unitId : 0;
            PlayerPrefs.SetInt($"{_appProxy.UserId}_{FallbackTakePhotoKey}", unitId);
        }

        /// <summary>
        /// Sets both the new-equipment key and the store key, so TryStoreAvatarTip moves straight
        /// on to the take-photo tip afterwards.
        /// </summary>
        public void SetEnterPlayerCustomUI()
        {
            var unitId = _homepageRecommend != null ? _homepageRecommend.unitData.unitUser.unitId : 0;
            PlayerPrefs.SetInt($"{_appProxy.UserId}_{FallbackNewEquipKey}", unitId);
            PlayerPrefs.SetInt($"{_appProxy.UserId}_{FallbackStoreKey}", unitId);
        }

        /// <summary>
        /// Sends exactly one avatar tip, chosen by checking the seen-keys in a fixed order. New
        /// equipment comes first, but only while the avatar proxy reports some; then store, then
        /// take photo. When all are seen it sends the all-finished tip, which has no action.
        /// Example: store key set and photo key absent gives the take-photo tip with id 3.
        /// </summary>
        public void TryStoreAvatarTip(GObject target, Vector2 offset)
        {
            var unitId = _homepageRecommend != null ? _homepageRecommend.unitData.unitUser.unitId : 0;
            if (!PlayerPrefs.HasKey($"{_appProxy.UserId}_{FallbackNewEquipKey}") && _player3DProxy.ExistNewEquipment())
            {
                VeryFacade.Instance.SendNotification("EVENT_ADD_AVATAR_TIP", new AvatarTip()
                {
                    target = target,
                    offset = offset,
                    tips = "AvatarTip_ExistNewEquipTips",
                    id = 2,
                    actionDesc = "去看看",
                    callback = () =>
                    {
                        // The callback runs later, when the tip's action is tapped. An empty
                        // cupboard list means store data has not arrived yet, so a waiting hint is
                        // shown instead of navigating.
                        if (_player3DProxy.CupboardEquipList.Count == 0)
                        {
                            VeryFacade.Instance.ShowHint("正在拉取商城数据，请稍等片刻吧");
                        }
                        else
                            VeryFacade.Instance.NavigateView("PlayerCustomUI.3DPlayer", 2);
                    }
                });
            }
            else if (!PlayerPrefs.HasKey($"{_appProxy.UserId}_{FallbackStoreKey}"))
            {
                VeryFacade.Instance.SendNotification("EVENT_ADD_AVATAR_TIP", new AvatarTip()
                {
                    target = target,
                    offset = offset,
                    tips = "AvatarTip_TryNewSuitTips",
                    id = 2,
                    actionDesc = "去看看",
                    callback = () =>
                    {
                        if (_player3DProxy.CupboardEquipList.Count == 0)
                        {
                            VeryFacade.Instance.ShowHint("正在拉取商城数据，请稍等片刻吧");
                        }
                        else
                            VeryFacade.Instance.NavigateView("PlayerCustomUI.3DPlayer", 2);
                    }
                });
            }
            else if (!PlayerPrefs.HasKey($"{_appProxy.UserId}_{FallbackTakePhotoKey}"))
            {
                VeryFacade.Instance.SendNotification("EVENT_ADD_AVATAR_TIP", new AvatarTip()
                {
                    target = target,
                    offset = offset,
                    tips = "AvatarTip_TakePhotoTips",
                    id = 3,
                    actionDesc = "去看看",
                    callback = () =>
                    {
                        if (_player3DProxy.CupboardEquipList.Count == 0)
                        {
                            VeryFacade.Instance.ShowHint("正在拉取商城数据，请稍等片刻吧");
                        }
                        else
                            VeryFacade.Instance.NavigateView("PlayerCustomUI.3DPlayer", 2, 1);
                    }
                });
            }
            else
            {
                VeryFacade.Instance.SendNotification("EVENT_ADD_AVATAR_TIP", new AvatarTip()
                {
                    target = target,
                    offset = offset,
                    tips = "AvatarTip_AllQuestFinishedTips",
                    id = 6
                });
            }
        }

        /// <summary>
        /// Runs after a recommendation change. Each of the three tip keys is deleted if it holds a
        /// different unit id, so the tips can show again for a new unit.
        /// </summary>
        private void UpdateFallbackTips()
        {
            var unitId = _homepageRecommend != null ? _homepageRecommend.unitData.unitUser.unitId : 0;
            TryDeleteFallbackTipsKey($"{_appProxy.UserId}_{FallbackStoreKey}", unitId);
            TryDeleteFallbackTipsKey($"{_appProxy.UserId}_{FallbackTakePhotoKey}", unitId);
            TryDeleteFallbackTipsKey($"{_appProxy.UserId}_{FallbackNewEquipKey}", unitId);
        }

        /// <summary>
        /// GetInt returns -1 for a missing key, so absent keys are left alone and only a stored,
        /// different id is removed. Example: stored 12 with id 15 deletes the key; stored 15 keeps
        /// it.
        /// </summary>
        private void TryDeleteFallbackTipsKey(string key, int id)
        {
            var lastId = PlayerPrefs.GetInt(key, -1);
            if (lastId != id && lastId != -1)
            {
                PlayerPrefs.DeleteKey(key);
            }
        }
        
        /// <summary>
        /// Prefix placed in front of the log lines written by this class.
        /// </summary>
        public const string TAG = "[QuestManager]";

        /// <summary>
        /// Latest recommendation. It is null until SetHomepageRecommend runs and is cleared by
        /// Dispose.
        /// </summary>
        private HomepageRecommend _homepageRecommend;
        private AppProxy _appProxy;
        private CourseProxy _courseProxy;
        private HomepageProxy _homepageProxy;
        private Player3DProxy _player3DProxy;
        
        /// <summary>
        /// Raised by ReportQuestAction when the active quest's completion condition is satisfied.
        /// </summary>
        public Action<Quest> OnQuestStatusChanged;
        
        private UnitItemMoton _dummyData;
        /// <summary>
        /// Built by GotoMistake for a mistakes quest. ReportUncorrectMistakes reads its total count
        /// and last-modify time.
        /// </summary>
        private QuestMistakeContext _mistakeContext;
        private QuestActionParams _actionParams;

        /// <summary>
        /// Active-time reading taken by GotoQuest; the elapsed active time for tracking and end
        /// events is measured from it.
        /// </summary>
        private float _startTime;
        /// <summary>
        /// Wall-clock milliseconds recorded by ReportQuestBegin. BuildEndEvent uses it for
        /// invalidSec, and FillQuest writes it as the round begin time.
        /// </summary>
        private long _startTimeStamp;
        /// <summary>
        /// Per-user cache scoped to the recommended unit, holding watch seconds and percent per
        /// quest id. SetHomepageRecommend replaces it.
        /// </summary>
        private UserCacheUtil _questCache;

        public void SetDummyItemMorton(UnitItemMoton morton)
        {
            _dummyData = morton;
        }

        /// <summary>
        /// Builds the item sent with CMD_ENTER_MORTON_QUEST for content-path quests. The item takes
        /// its fields from the recommended unit and the content's detail info, and the first
        /// chapter's id is overwritten with the quest id. Returns null when no quest is active or
        /// the content is of another type.
        /// </summary>
        public UnitItemMoton WeeklyQuestToUnitItemMorton()
        {
            if (CurrentWeeklyStudyQuest == null)
            {
                return null;
            }

            if (CurrentWeeklyStudyQuest.QuestConfig.QuestContent is ContentPathParamConfig config)
            {
                var itemMorton = BuildItemMorton(CurrentWeeklyStudyQuest, HomepageRecommend.unitData);

                itemMorton.detailInfo = config.DetailInfo;
                var chapter = itemMorton.detailInfo.GetFirstChapter();
                // Writes the quest id onto the chapter object reached through the config's detail
                // info.
                chapter.id = CurrentWeeklyStudyQuest.Id;
                return itemMorton;
            }

            return null;
        }

        /// <summary>
        /// Returns "quest_" plus the active quest id, e.g. quest_42, or an empty string when no
        /// quest is active.
        /// </summary>
        public string BuildQuestModule()
        {
            if (IsInWeeklyQuest())
            {
                return $"quest_{CurrentWeeklyStudyQuest.Id}";
            }

            return string.Empty;
        }
        
        /// <summary>
        /// Copies class, subject, template, level, category and sequence from the unit's user
        /// record, and name, type and avatar from its info record. Begin time and completion come
        /// from the quest. lessonLevelUnitData is a new empty instance, not the unitData passed in.
        /// </summary>
        private UnitItemMoton BuildItemMorton(Quest quest, LessonLevelUnitData unitData)
        {
            UnitItemMoton item = new UnitItemMoton();
            var unitUser = unitData.unitUser;
            var unitInfo = unitData.unitInfo;
            item.classId = unitUser.classId;
            item.subjectId = unitUser.subjectId;
            item.templateId = unitUser.templateId;
            item.levelId = unitUser.courseId;
            item.unitId = unitInfo.unitId;
            item.categoryId = unitUser.courseCategoryId;
            item.name = unitInfo.name;
            item.sequence = unitUser.unitSequence;
            item.courseLevel = unitUser.courseLevel;
            item.unitContentType = unitInfo.unitContentType;
            item.unitShowType = unitInfo.unitShowType;
            item.unitType = unitInfo.unitType;
            item.beginTime = quest.BeginTime;
            item.finishFlag = quest.IsCompleted;
            item.avatar = unitInfo.avatar;
            item.fromViewName = "HomepageView.Universal";
            item.lessonLevelUnitData = new LessonLevelUnitData();
            return item;
        }

        /// <summary>
        /// 是否启用了当前功能
        /// </summary>
        public bool IsFeatureEnabled { get; private set; } = false;

        public HomepageRecommend HomepageRecommend => _homepageRecommend;

        /// <summary>
        /// 当前正在学习的微课任务
        /// </summary>
        public Quest CurrentWeeklyStudyQuest { get; private set; }

        /// <summary>
        /// 下周周度任务解锁时间
        /// </summary>
        public long NextWeekStudyUnlockTime { get; private set; } = 0;

        /// <summary>
        /// Public read-write total; nothing in this class reads or writes it.
        /// </summary>
        public int TotalRewardCoins { get; set; } = 0;

        /// <summary>
        /// True only for a completion that happened during this run. The status recorded when
        /// GotoQuest started the quest must not already be Completed or ExpiredCompleted, so
        /// reopening a finished quest does not show the finished popup again.
        /// </summary>
        public bool NeedShowWeeklyQuestFinished
        {
            get
            {
                if (CurrentWeeklyStudyQuest == null)
                {
                    return false;
                }

                if (_questInitStatus[(int)QuestBigType.WeeklyStudy] == QuestStatus.Completed ||
                    _questInitStatus[(int)QuestBigType.WeeklyStudy] == QuestStatus.ExpiredCompleted)
                {
                    return false;
                }

                return CurrentWeeklyStudyQuest.IsCompleted;
            }
        }

        #region Collections

        /// <summary>
        /// All known quests. Weekly study entries are replaced wholesale by
        /// UpdateWeeklyStudyQuestList, BuildDummyQuests replaces all of them, and Dispose empties
        /// the list.
        /// </summary>
        private readonly List<Quest> _allQuests = new();
        /// <summary>
        /// Flags indexed by the integer value of QuestBigType. A finish flag is raised when a quest
        /// of that type completes or the recommended course is completed; ClearQuestFinishedFlag
        /// lowers it.
        /// </summary>
        private bool[] _questFinishFlags = new bool[1];
        /// <summary>
        /// Set by ShowWeeklyQuestFinished when the quest just finished was past its expiry;
        /// SetHomepageRecommend resets it.
        /// </summary>
        private bool[] _questExpiredFlags = new bool[1];
        /// <summary>
        /// Status of the active quest at the moment GotoQuest started it, read by
        /// NeedShowWeeklyQuestFinished.
        /// </summary>
        private QuestStatus[] _questInitStatus = new QuestStatus[1];

        #endregion

        #region API

        /// <summary>
        /// Looks up the proxies by name. Run it before SetHomepageRecommend, the tip methods or any
        /// report, since they read these fields without null checks.
        /// </summary>
        public void Init()
        {
            _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            _courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            _homepageProxy = VeryFacade.Instance.RetrieveProxy("HomepageProxy") as HomepageProxy;
            _player3DProxy = VeryFacade.Instance.RetrieveProxy("Player3DProxy") as Player3DProxy;
        }

        /// <summary>
        /// Takes in a freshly requested weekly study quest list (the first fill after
        /// <see cref="Init"/>); a null list clears the weekly quests.
        /// </summary>
        public void InitData(WeeklyStudyQuestList questList)
        {
            // Passes initFlag as true, so quests that became completed since the previous list
            // raise the weekly finished flag.
            UpdateWeeklyStudyQuestList(questList?.quests?.ToArray(), true);
        }

        /// <summary>
        /// Clears the quests and the recommendation. The active quest, flags and cache are left
        /// unchanged.
        /// </summary>
        public void Dispose()
        {
            _allQuests.Clear();
            _homepageRecommend = null;
        }

        public void SetHomepageRecommend(HomepageRecommend recommend)
        {
            // Clears the weekly finished flag when there was no previous recommendation, or when
            // the new one names a different positive unit id. A null or same-unit recommendation
            // keeps it. Example: previous unit 7 and new unit 9 clears the flag; new unit 7 keeps
            // it.
            if (_homepageRecommend == null ||
                (recommend != null && recommend.unitData.unitInfo.unitId > 0 &&
                 _homepageRecommend.unitData.unitInfo.unitId != recommend.unitData.unitInfo.unitId))
            {
                ClearQuestFinishedFlag(QuestBigType.WeeklyStudy);
            }
            
            // The cache path follows the unit id. A null recommendation falls back to unit0, so
            // the cache is always non-null after this call.
            if (recommend != null)
            {
                _questCache =
                    new UserCacheUtil($"{_appProxy.UserId}", $"quest/unit{recommend.unitData.unitInfo.unitId}");
            }
            else
            {
                _questCache = new UserCacheUtil($"{_appProxy.UserId}", "quest/unit0");
            }

            // The recommendation is stored before UpdateFallbackTips and
            // UpdateWeeklyStudyQuestList because both read it: the unit id for tip keys, and
            // existCourses through GetQuestList.
            _homepageRecommend = recommend;
            _questExpiredFlags[(int)QuestBigType.WeeklyStudy] = false;
            UpdateFallbackTips();
            if (recommend != null)
            {
                // Replaces the weekly quests with those carried by the recommendation, without
                // initFlag, so no finished flag is raised here. A null recommendation leaves the
                // old quests in place.
                UpdateWeeklyStudyQuestList(recommend.unitData.unitQuests);
            }
        }

        public void SetQuestFeatureEnabled(bool isEnabled)
        {
            IsFeatureEnabled = isEnabled;
        }

        /// <summary>
        /// Reads the flag for the cast value of the big type.
        /// </summary>
        public bool IsQuestFinishedFlagSet(QuestBigType bigType)
        {
            return _questFinishFlags[(int)bigType];
        }

        public void SetQuestFinishedFlag(QuestBigType bigType)
        {
            _questFinishFlags[(int)bigType] = true;
        }

        public void ClearQuestFinishedFlag(QuestBigType bigType)
        {
            _questFinishFlags[(int)bigType] = false;
        }

        /// <summary>
        /// True only when both the finished and the expired flag are set for that type.
        /// </summary>
        public bool IsQuestFinishedExpired(QuestBigType bigType)
        {
            return IsQuestFinishedFlagSet(bigType) && _questExpiredFlags[(int)bigType];
        }
        
        public bool IsInWeeklyQuest(QuestContentType type)
        {
            return CurrentWeeklyStudyQuest != null && CurrentWeeklyStudyQuest.QuestConfig.QuestContent.ContentType == type;
        }
        
        public bool IsInWeeklyQuest()
        {
            return CurrentWeeklyStudyQuest != null;
        }

        /// <summary>
        /// Ends the active quest by sending an end event, and ReportQuestEnd then clears
        /// CurrentWeeklyStudyQuest. Does nothing when the feature is off or no quest is active.
        /// </summary>
        public void TerminateWeeklyStudyQuest()
        {
            if (!IsFeatureEnabled)
            {
                return;
            }
            HotLog.Debug("[QuestManager]TerminateWeeklyStudyQuest");
            if (CurrentWeeklyStudyQuest == null)
            {
                return;
            }

            ReportQuestEnd();
        }

        /// <summary>
        /// Recomputes weekly statuses in module order. Completed quests are untouched, and quests
        /// past expiry become ExpiredIncomplete. PreClass quests unlock; PostClass quests unlock
        /// only once the recommended unit is finished; other modules are locked. Unlocking only
        /// turns Locked into UnlockedIncomplete, so an in-progress status is kept.
        /// </summary>
        public void RefreshWeeklyStudyQuestStatus()
        {
            if (!IsFeatureEnabled)
            {
                return;
            }
            bool recommendCourseCompleted = GetRecommendCourseCompleted();
            var weeklyStudyQuests = _allQuests
                .Where(t => t.BigType == QuestBigType.WeeklyStudy)
                .OrderBy(t => t.Module)
                .ToList();

            foreach (var quest in weeklyStudyQuests)
            {
                if (quest == null)
                {
                    continue;
                }

                if (quest.IsCompleted)
                {
                    continue;
                }

                // Expiry is checked before the lock logic, so an expired quest becomes
                // ExpiredIncomplete rather than Locked.
                if (IsTaskExpired(quest))
                {
                    quest.Status = QuestStatus.ExpiredIncomplete;
                    continue;
                }

                bool shouldUnlock = false;

                if (quest.Module == QuestModule.PreClass)
                {
                    shouldUnlock = true;
                }
                else if (quest.Module == QuestModule.PostClass)
                {
                    shouldUnlock = recommendCourseCompleted;
                }

                if (!shouldUnlock)
                {
                    quest.Status = QuestStatus.Locked;
                    continue;
                }

                if (quest.Status == QuestStatus.Locked)
                {
                    quest.Status = QuestStatus.UnlockedIncomplete;
                }
            }
        }

        /// <summary>
        /// Returns a new list, empty when the feature is off, there is no recommendation, or the
        /// recommendation has no courses. The quest objects are shared with _allQuests, so status
        /// changes made through the list are visible everywhere.
        /// </summary>
        public List<Quest> GetQuestList(QuestBigType bigTypeFilter)
        {
            if (!IsFeatureEnabled)
            {
                return new List<Quest>();
            }

            if (_homepageRecommend == null || !_homepageRecommend.existCourses)
            {
                return new List<Quest>();
            }

            return _allQuests.Where(t => t.BigType == bigTypeFilter).ToList();
        }

        public List<Quest> GetWeeklyStudyQuests()
        {
            return GetQuestList(QuestBigType.WeeklyStudy);
        }

        /// <summary>
        /// While every PostClass quest is completed or locked (or none exist), the first incomplete
        /// PreClass quest is suggested. Otherwise the first unlocked incomplete or in-progress
        /// PostClass quest wins, then PreClass; with none of these the result is null. Example:
        /// PreClass A done, PreClass B incomplete, PostClass C locked gives B.
        /// </summary>
        public Quest GetCurrentWeeklyRecommendedQuest()
        {
            if (!IsFeatureEnabled)
            {
                return null;
            }
            var weeklyStudyQuests = _allQuests
                .Where(t => t.BigType == QuestBigType.WeeklyStudy)
                .ToList();

            var postClassQuests = weeklyStudyQuests
                .Where(t => t.Module == QuestModule.PostClass)
                .ToList();

            bool postClassAllDone = postClassQuests.Count == 0 ||
                                    postClassQuests.All(t => t.IsCompleted || t.Status == QuestStatus.Locked);

            if (postClassAllDone)
            {
                // This pick checks only completion, not status, so an incomplete PreClass quest
                // qualifies whatever its lock or expiry status.
                var incompletePreClassQuest = weeklyStudyQuests
                    .FirstOrDefault(t => t.Module == QuestModule.PreClass && !t.IsCompleted);

                if (incompletePreClassQuest != null)
                {
                    return incompletePreClassQuest;
                }
            }

            var unlockedQuests = _allQuests
                .Where(t => t.BigType == QuestBigType.WeeklyStudy &&
                            (t.Status == QuestStatus.UnlockedIncomplete || t.Status == QuestStatus.UnlockedInProgress))
                .ToList();

            var postClassQuest = unlockedQuests.FirstOrDefault(t => t.Module == QuestModule.PostClass);
            if (postClassQuest != null)
            {
                return postClassQuest;
            }

            var preClassQuest = unlockedQuests.FirstOrDefault(t => t.Module == QuestModule.PreClass);
            return preClassQuest;
        }

        public void SetNextWeekStudyUnlockTime(long unlockTime)
        {
            NextWeekStudyUnlockTime = unlockTime;
        }

        /// <summary>
        /// True when a quest is active and its big type matches; the default asks about weekly
        /// study.
        /// </summary>
        public bool NeedShowQuestTarget(QuestBigType bigType = QuestBigType.WeeklyStudy)
        {
            return CurrentWeeklyStudyQuest != null && CurrentWeeklyStudyQuest.BigType == bigType;
        }

        /// <summary>
        /// Locked quests are ignored. Otherwise it records the active quest, its starting status
        /// and the active-time start, sends a begin event, clears avatar tips, and dispatches by
        /// content type. Callers cannot await this method; the surrounding try catches failures
        /// after each await too, and any failure ends the quest.
        /// </summary>
        public async void GotoQuest(Quest quest)
        {
            if (quest.Status == QuestStatus.Locked)
                return;
            
            try
            {
                CurrentWeeklyStudyQuest = quest;
                // Snapshot taken before any progress, so NeedShowWeeklyQuestFinished can tell a
                // fresh completion from a reopened one.
                _questInitStatus[(int)quest.BigType] = quest.Status;
                _startTime = TimeUtil.GetActiveTimeSecond();
                // Must come after CurrentWeeklyStudyQuest is set, because NeedReportLearningEvent
                // skips the begin event when no quest is active.
                ReportQuestBegin();
                VeryFacade.Instance.SendNotification("EVENT_CLEAR_AVATAR_TIPINFO");
                switch (quest.QuestConfig.QuestContent.ContentType)
                {
                    case QuestContentType.Image:
                        var param = quest.QuestConfig.QuestContent as ImageParamConfig;
                        var userProfile = _homepageProxy.model.Get<HomepageUserProfile>();
                        // The reward is read before the popup, and ShowWeeklyQuestFinished writes
                        // quest.RewardedCoins. Coins are added locally only when the value went
                        // from 0 to positive during this call, so a quest rewarded earlier is not
                        // paid twice. Example: 0 before and 1200 after gives AddCoin(1200).
                        var rewardedCoins = quest.RewardedCoins;
                        // The image viewer opens only when there is at least one URL, starting at
                        // the first; the finishing flow runs either way.
                        if (param.Urls.Length > 0)
                        {
                            await VeryFacade.Instance.ShowWindowAsync("PopupViewImageView.Common", new object[] { param.Urls, param.Urls[0] });
                        }
                        await ShowWeeklyQuestFinished();
                        if (userProfile != null && rewardedCoins == 0 && quest.RewardedCoins > 0)
                        {
                            userProfile.AddCoin(quest.RewardedCoins, "WeeklyQuest");
                            VeryFacade.Instance.SendNotification("EVENT_REFRESH_HOMEPAGE_USERPROFILE");
                        }
                        break;
                    case QuestContentType.Video:
                        var config = quest.QuestConfig.QuestContent as VideoParamConfig;
                        var url = config.VideoPath;
                        var userProfile1 = _homepageProxy.model.Get<HomepageUserProfile>();
                        var rewardedCoins1 = quest.RewardedCoins;
                        await VeryFacade.Instance.ShowWindowAsync("PopupVideo.Morton", new object[] { url });
                        await ShowWeeklyQuestFinished();
                        if (userProfile1 != null && rewardedCoins1 == 0 && quest.RewardedCoins > 0)
                        {
                            userProfile1.AddCoin(quest.RewardedCoins, "WeeklyQuest");
                            VeryFacade.Instance.SendNotification("EVENT_REFRESH_HOMEPAGE_USERPROFILE");
                        }
                        break;
                    case QuestContentType.ContentPath:
                        // Content-path quests are handed to another flow through a notification;
                        // their completion is not handled in this method.
                        var unit = WeeklyQuestToUnitItemMorton();
                        if (unit != null)
                        {
                            VeryFacade.Instance.SendNotification("CMD_ENTER_MORTON_QUEST", unit);
                        }
                        else
                        {
                            HotLog.Debug("[QuestManager]GotoQuest failed");
                        }

                        break;
                    case QuestContentType.Mistakes:
                        // GotoMistake clears the active quest when there is no recommendation.
                        GotoMistake();
                        break;
                    default:
                        // Unknown content types clear the active quest directly, without sending
                        // an end event.
                        VeryFacade.Instance.ShowHint("暂未支持的任务跳转");
                        CurrentWeeklyStudyQuest = null;
                        break;
                }
            }
            catch (Exception e)
            {
                // The error is logged and the quest is ended instead of rethrowing.
                HotLog.Debug($"{TAG}GotoQuest failed, error={e}");
                TerminateWeeklyStudyQuest();
            }
        }

        public const string ENABLE_FEATURE_KEY = "EnableQuestHomepage";

        /// <summary>
        /// When NeedShowWeeklyQuestFinished holds, it sends the end event, settles the reward (zero
        /// if expired by status or clock), tracks completion, stores the reward and final status,
        /// and shows the popup for a positive reward. Otherwise it only tracks an incomplete exit.
        /// The finally block always calls ReportQuestEnd, and quits the app when launched with
        /// PrepareCourseArgument.
        /// </summary>
        public async FSTask ShowWeeklyQuestFinished()
        {
            try
            {
                if (NeedShowWeeklyQuestFinished)
                {
                    // A local copy is needed because ReportQuestEnd on the next lines sets
                    // CurrentWeeklyStudyQuest to null.
                    var quest = CurrentWeeklyStudyQuest;
                    var isExpired = quest.Status == QuestStatus.ExpiredIncomplete ||
                                    quest.Status == QuestStatus.ExpiredCompleted;
                    ReportQuestEnd();
                    var rewardedCoins = quest.RewardCoins;
                    // Reset before the expiry check, so the flag describes only this quest.
                    _questExpiredFlags[(int)QuestBigType.WeeklyStudy] = false;
                    if (isExpired || IsTaskExpired(quest))
                    {
                        HotLog.Debug($"[QuestManager]ShowWeeklyQuestFinished, client time expired, no reward");
                        rewardedCoins = 0;
                        // 更新Quest状态为过期已完成
                        _questExpiredFlags[(int)QuestBigType.WeeklyStudy] = true;
                    }
                    _courseProxy.LearningProxy.TrackTaskComplete(quest.Id, quest.Type,
                        quest.QuestConfig.QuestContent.ContentType,
                        TimeUtil.GetActiveTimeCostMillisecond(_startTime),
                        true, rewardedCoins);
                    quest.RewardedCoins = rewardedCoins;
                    // The expired flag picks the final status: ExpiredCompleted with zero reward,
                    // or Completed with the full RewardCoins.
                    quest.Status = _questExpiredFlags[(int)QuestBigType.WeeklyStudy] ? QuestStatus.ExpiredCompleted : QuestStatus.Completed;
                    // 任务完成后弹出弹窗更加友好
                    if (rewardedCoins > 0)
                    {
                        await VeryFacade.Instance.ShowWindowAsync("PopupQuestFinished.Universal", new object[] { quest.RewardCoins });
                        var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                        // When the app is in the wrong-question book state, it navigates back and
                        // waits 300 ms before continuing.
                        if (appProxy.Status == AppStatus.WrongQuestionBook)
                        {
                            VeryFacade.Instance.NavigateBack();
                            await FSTask.Delay(300);
                        }
                    }
                }
                else
                {
                    HotLog.Debug($"[QuestManager] {nameof(ShowWeeklyQuestFinished)} returned");
                    if (CurrentWeeklyStudyQuest != null)
                    {
                        // With nothing new to show, the active quest is still tracked as an exit
                        // with completion false and zero coins.
                        var questCopy = CurrentWeeklyStudyQuest;
                        _courseProxy.LearningProxy.TrackTaskComplete(questCopy.Id, questCopy.Type,
                            questCopy.QuestConfig.QuestContent.ContentType,
                            TimeUtil.GetActiveTimeCostMillisecond(_startTime),
                            false, 0);
                    }
                    return;
                }

                // Sent only on the finished path, since the other branch returns first; the
                // finally block runs in both cases.
                VeryFacade.Instance.SendNotification("EVENT_QUEST_ANIM_FINISHED");
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}ShowWeeklyQuestFinished, error={e}");
            }
            finally
            {
                if (LaunchArgument is Scripts.Application.PrepareCourseArgument)
                {
                    HotLog.Debug("[QuestManager] Quit PrepareCourseArgument");
                    UnityEngine.Application.Quit();
                }
                // After the finished path the quest is already cleared, so NeedReportLearningEvent
                // is false and no second event goes out. On the early-return path this call sends
                // the end event and clears the quest.
                ReportQuestEnd();
            }
        }

    /// <summary>
    /// An ExpireTime of 0 or less means no expiry; otherwise it is compared with the current
    /// second. Example: ExpireTime 1000 is expired at 1001 but not at 1000.
    /// </summary>
    private bool IsTaskExpired(Quest task)
        {
            if (task == null)
            {
                return false;
            }

            return task.ExpireTime > 0 && TimeUtil.GetTimestampSecond() > task.ExpireTime;
        }
        
        /// <summary>
        /// Returns false when the recommendation, its unit data or the unit user is missing;
        /// otherwise it returns the unit's finished state.
        /// </summary>
        private bool GetRecommendCourseCompleted()
        {
            if (_homepageRecommend == null || _homepageRecommend.unitData == null || _homepageRecommend.unitData.unitUser == null)
            {
                return false;
            }

            return _homepageRecommend.unitData.IsFinished;
        }

        /// <summary>
        /// Replaces every quest, not only weekly ones, with four fixed sample quests: image, video,
        /// content-path and mistakes content. Coins vary through the integer Random.Range, whose
        /// upper bound is exclusive, so a 1200 base gives 1000 to 1399. The fourth quest sets no
        /// status and keeps Quest's default.
        /// </summary>
        public void BuildDummyQuests()
        {
            _allQuests.Clear();

            _allQuests.Add(new Quest()
            {
                Module = QuestModule.PreClass,
                QuestConfig = new QuestConfig()
                {
                    name = "随便题目",
                    desc = "浏览图片，获取金币",
                    QuestContent = new ImageParamConfig()
                    {
                        Urls = new string[]
                        {
                            "https://qcloudimg.tencent-cloud.cn/raw/c5e6c72fc163ad5c0b6b7b00e1da55b5.png",
                            "http://cdn.example/morton/exam_IMAGE/1765269556058/f20ae414-3dd8-4640-84d1-54ce37f86d40.png"
                        }
                    },
                    CompletionCondition = new WatchDurationSecondsCondition()
                    {
                        RequiredSeconds = 25
                    }
                },
                Type = QuestType.PreClassPreview,
                RewardCoins = 1200 + UnityEngine.Random.Range(-200, 200),
                Id = 1,
                Status = QuestStatus.Completed
            });
            _allQuests.Add(new Quest()
            {
                Module = QuestModule.PreClass,
                Type = QuestType.PreClassPractice,
                QuestConfig = new QuestConfig()
                {
                    name = "打字精灵",
                    desc = "浏览视频，获取金币",
                    QuestContent = new VideoParamConfig()
                    {
                        VideoPath =
                            "https://cdn.example/morton/VIDEO/1744790137407/2a414bb3-f606-458c-b8c8-b89545afadac-LD.mp4"
                    },
                    CompletionCondition = new WatchDurationPercentCondition()
                    {
                        RequiredPercent = 90
                    }
                },
                RewardCoins = 2200 + UnityEngine.Random.Range(-200, 200),
                Id = 2,
                Status = QuestStatus.UnlockedIncomplete
            });
            _allQuests.Add(new Quest()
            {
                Module = QuestModule.PostClass,
                QuestConfig = new QuestConfig()
                {
                    name = "内容路径",
                    desc = "浏览视频，获取金币",
                    QuestContent = new ContentPathParamConfig() { Id = 11 },
                    CompletionCondition = new AllCompleteCondition()
                },
                Type = QuestType.PostClassSummary,
                RewardCoins = 2200 + UnityEngine.Random.Range(-200, 200),
                Id = 3,
                Status = QuestStatus.UnlockedIncomplete,
            });
            _allQuests.Add(new Quest()
            {
                Module = QuestModule.PostClass,
                QuestConfig = new QuestConfig()
                {
                    name = "订正错题",
                    desc = "订正错题，获取金币",
                    QuestContent = new MistakesParamConfig()
                    {
                    },
                    CompletionCondition = new AllCompleteCondition()
                },
                Type = QuestType.ConsolidationPractice,
                RewardCoins = 1200 + UnityEngine.Random.Range(-200, 200),
                Id = 4,
            });
        }
        
        /// <summary>
        /// Gates every learning event: true only when the feature is on and a quest is active.
        /// </summary>
        public bool NeedReportLearningEvent
        {
            get
            {
                if (!IsFeatureEnabled)
                {
                    return false;
                }
                if (CurrentWeeklyStudyQuest == null)
                {
                    return false;
                }

                return true;
            }
        }
        
        /// <summary>
        /// Sends a begin-leave event carrying the given type. It is skipped with no active quest,
        /// and errors are logged, not thrown.
        /// </summary>
        public void ReportBeginLeaveLearning(string type)
        {
            try
            {
                if (!NeedReportLearningEvent)
                {
                    return;
                }

                var data = new JsonData();
                data["type"] = type;
                _courseProxy.LearningProxy.ReportLearningEvent(
                    BuildEventJson(EventBuilder.EventType.BeginLeaveLearning, data));
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}ReportBeginLeaveLearning error={e}");
            }
        }

        /// <summary>
        /// Matching end event. costSec and beginTime are passed through unchanged from the caller.
        /// </summary>
        public void ReportEndLeaveLearning(string type, int costSec, long beginTime)
        {
            try
            {
                if (!NeedReportLearningEvent)
                {
                    return;
                }

                var data = new JsonData();
                data["type"] = type;
                data["costSec"] = costSec;
                data["beginTime"] = beginTime;
                _courseProxy.LearningProxy.ReportLearningEvent(
                    BuildEventJson(EventBuilder.EventType.EndLeaveLearning, data));
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}ReportEndLeaveLearning error={e}");
            }
        }

        /// <summary>
        /// Wraps a detail object in the common envelope: event type name, millisecond time, task id
        /// (0 with no active quest) and parent unit id (0 with no recommendation). A businessKey in
        /// the detail is copied to the top level, otherwise an empty string is written.
        /// mortonTaskId is always added under eventData.
        /// </summary>
        public JsonData BuildEventJson(EventBuilder.EventType eventType, JsonData eventDetail)
        {
            var rootdata = new JsonData();

            Quest quest = null;
            if (CurrentWeeklyStudyQuest != null)
            {
                quest = CurrentWeeklyStudyQuest;
            }

            rootdata["eventType"] = EventBuilder.EventType2String(eventType);
            rootdata["eventTime"] = TimeUtil.GetTimestampMillisecond();
            rootdata["sourceType"] = "task";
            rootdata["sourceId"] = quest != null ? quest.Id : 0;
            rootdata["parentSourceId"] =
                _homepageRecommend != null ? _homepageRecommend.unitData.unitUser.unitId : 0;
            rootdata["parentSourceType"] = "unit";
            if (eventDetail != null)
            {
                rootdata["eventData"] = eventDetail;

                if (eventDetail.ContainsKey("businessKey"))
                {
                    rootdata["businessKey"] = eventDetail["businessKey"];
                }
            }
            else
            {
                rootdata["eventData"] = new JsonData();
                // With no detail, the eventData entry is explicitly typed as a JSON object, so
                // mortonTaskId can be added to it and it is an object rather than an untyped
                // value.
                rootdata["eventData"].SetJsonType(JsonType.Object);
            }

            rootdata["eventData"]["mortonTaskId"] = quest != null ? quest.MortonTaskId : 0;

            if (!rootdata.ContainsKey("businessKey"))
            {
                rootdata["businessKey"] = string.Empty;
            }

            return rootdata;
        }

        /// <summary>
        /// Adds unit and quest fields to the caller's JSON in place. An active quest is required,
        /// since its fields are read without a null check. Without a recommendation only classId 0
        /// is written. logId is a fresh GUID in 32-hex-digit form, and eventData is created if
        /// missing before the begin time and task id are added.
        /// </summary>
        public void FillQuest(JsonData jsonData)
        {
            var quest = CurrentWeeklyStudyQuest;
           
            if(this.HomepageRecommend != null)
            {
                jsonData["classId"] = this.HomepageRecommend.unitData.unitUser.classId;
                jsonData["unitId"] = this.HomepageRecommend.unitData.unitUser.unitId;
                jsonData["templateId"] = this.HomepageRecommend.unitData.unitUser.templateId;
                jsonData["courseLevel"] = this.HomepageRecommend.unitData.unitUser.courseLevel;
                jsonData["unitSequence"] = this.HomepageRecommend.unitData.unitUser.unitSequence;
                jsonData["subjectId"] = this.HomepageRecommend.unitData.unitUser.subjectId;
            }
            else
            {
                jsonData["classId"] = 0;
            }       
          
            jsonData["taskType"] = quest.ServerTypeName;
            jsonData["taskGroup"] = quest.ServerModuleName;
            jsonData["userTaskId"] = quest.Id;
            jsonData["eventTime"] = TimeUtil.GetTimestampMillisecond();
            jsonData["logId"] = Guid.NewGuid().ToString("N");
            if (!jsonData.ContainsKey("eventData"))
            { 
                jsonData["eventData"] = new JsonData();
            }

            jsonData["eventData"]["currentRoundBeginTime"] = _startTimeStamp;
            jsonData["eventData"]["mortonTaskId"] = quest.MortonTaskId;
        }

        #endregion

        public QuestMistakeContext QuestMistakeContext => _mistakeContext;
        
        /// <summary>
        /// Reports zero remaining mistakes, which also runs the finishing flow. Callers cannot
        /// await it.
        /// </summary>
        public async void FinishMistakeQuest()
        {
            await CheckMistakeQuestFinished(0);
        }

        /// <summary>
        /// Reports the remaining count only when the feature is on.
        /// </summary>
        private async FSTask CheckMistakeQuestFinished(int unCorrected)
        {
            if (IsFeatureEnabled)
            {
                await ReportUncorrectMistakes(unCorrected);
            }
        }

        /// <summary>
        /// Builds the mistake context from the recommended unit, or for PreClass quests from the
        /// previous unit. It loads that subject's mistake data, keeps only the context's category
        /// and opens the mistakes view with the weekly quest source. Without a recommendation the
        /// active quest is cleared. Without previous-unit info it returns before navigating and
        /// leaves the quest active.
        /// </summary>
        private void GotoMistake()
        {
            if (_homepageRecommend == null)
            {
                CurrentWeeklyStudyQuest = null;
                return;
            }

            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            LessonProxy lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
            _mistakeContext = new QuestMistakeContext()
            {
                templateId = _homepageRecommend.unitData.unitUser.templateId,
                unitSeq = _homepageRecommend.unitData.unitUser.unitSequence,
                levelSeq = _homepageRecommend.level,
                subjectId = _homepageRecommend.unitData.unitUser.subjectId,
                categoryId = _homepageRecommend.unitData.unitUser.courseCategoryId
            };
            if (CurrentWeeklyStudyQuest.Module == QuestModule.PreClass)
            {
                if (_homepageRecommend.preUnit != null)
                {
                    _mistakeContext.templateId = _homepageRecommend.preUnit.templateId;
                    _mistakeContext.unitSeq = _homepageRecommend.preUnit.unitSeq;
                    _mistakeContext.levelSeq = _homepageRecommend.preUnit.courseLevel;
                    _mistakeContext.subjectId = _homepageRecommend.preUnit.subjectId;
                    _mistakeContext.categoryId = _homepageRecommend.preUnit.categoryId;
                }
                else
                {
                    HotLog.Debug("[QuestManager]No prePracticeUnit info");
                    return;
                }
            }

            var latestInfo = new MistakeLatestInfo()
            {
                courseCategoryId = _mistakeContext.categoryId,
                subjectId = _mistakeContext.subjectId
            };
            var mistakeExamDatas =
                lessonProxy.model.Get<SubjectsModel>().MistakeExamDataFromSubjectId(_mistakeContext.subjectId);
            
            // 过滤掉不属于该categoryId的categoryInfos
            for (int i = 0; i < mistakeExamDatas.Count; i++)
            {
                // Filters each exam data's category list in place, keeping only entries whose
                // category id matches the context.
                mistakeExamDatas[i].courseCategoryInfos.RemoveAll(x => x.courseCategoryId != _mistakeContext.categoryId);
            }
            
            // Stored on the context so the mistakes view and ReportUncorrectMistakes can read it
            // through QuestMistakeContext.
            _mistakeContext.examDatas = mistakeExamDatas;
            VeryFacade.Instance.NavigateView("Mistakes.Universal", false, latestInfo, MistakeSourceType.WeeklyQuest);
        }


        /// <summary>
        /// Watch seconds saved for the quest in the unit cache. Returns 0 when none are saved, when
        /// no cache exists, or after completion reset them.
        /// </summary>
        public int GetWatchedSeconds(int questId)
        {
            if (_questCache != null)
            {
                return this._questCache.GetInt($"quest_{questId}_watchSeconds", 0);
            }

            return 0;
        }

        /// <summary>
        /// Same lookup for the saved watch percent.
        /// </summary>
        public int GetWatchedPercent(int questId)
        {
            if (_questCache != null)
            {
                return this._questCache.GetInt($"quest_{questId}_watchPercent", 0);
            }

            return 0;
        }

        /// <summary>
        /// Central completion path. It is ignored when the feature is off, no quest is active, the
        /// quest is already completed, or the quest has no completion condition. When the condition
        /// is satisfied, the quest becomes Completed (ExpiredCompleted if it was
        /// ExpiredIncomplete), the finished flag is raised and OnQuestStatusChanged fires. Errors
        /// are logged.
        /// </summary>
        public void ReportQuestAction(QuestActionParams @params)
        {
            try
            {
                if (!IsFeatureEnabled)
                {
                    return;
                }

                if (CurrentWeeklyStudyQuest == null || CurrentWeeklyStudyQuest.IsCompleted)
                {
                    return;
                }

                Quest quest = CurrentWeeklyStudyQuest;
                var ctx = BuildCompletionContext(@params);
                // 检查是否满足完成条件
                if (quest.QuestConfig.CompletionCondition == null)
                {
                    return;
                }

                // Keeps the last params that reached the condition check.
                _actionParams = @params;
                // 满足完成条件
                bool allAreCompleted = quest.QuestConfig.CompletionCondition.IsSatisfied(ctx);
                if (allAreCompleted)
                {
                    quest.Status = quest.Status == QuestStatus.ExpiredIncomplete
                        ? QuestStatus.ExpiredCompleted
                        : QuestStatus.Completed;
                    // 任务状态变化通知
                    _questFinishFlags[(int)quest.BigType] = true;
                    OnQuestStatusChanged?.Invoke(quest);
                }
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}ReportQuestAction error={e}");
            }
            finally
            {
                // Resets the cached watch progress to 0 whenever the active quest is completed,
                // including when this call returned early because it already was.
                if (CurrentWeeklyStudyQuest != null && CurrentWeeklyStudyQuest.IsCompleted)
                {
                    if (_questCache != null)
                    {
                        // 清除过程数据
                        _questCache.SetInt($"quest_{CurrentWeeklyStudyQuest.Id}_watchSeconds", 0);
                        _questCache.SetInt($"quest_{CurrentWeeklyStudyQuest.Id}_watchPercent", 0);
                    }
                }
            }
        }

        /// <summary>
        /// Saves progress truncated to ints (12.9 s becomes 12) so GetWatchedSeconds and
        /// GetWatchedPercent can return it later. The completion check then receives the original
        /// floats. If the quest completes, ReportQuestAction resets the saved values to 0.
        /// </summary>
        public void ReportWatchProgress(float watchedSeconds, float watchedPercent)
        {
            if (CurrentWeeklyStudyQuest != null && _questCache != null)
            {
                _questCache.SetInt($"quest_{CurrentWeeklyStudyQuest.Id}_watchSeconds", (int)watchedSeconds);
                _questCache.SetInt($"quest_{CurrentWeeklyStudyQuest.Id}_watchPercent", (int)watchedPercent);
            }
            
            ReportQuestAction(new QuestActionParams()
            {
                ActionId = "watch_progress",
                Extra = new Dictionary<string, object>()
                {
                    ["watched_seconds"] = watchedSeconds,
                    ["watched_percent"] = watchedPercent
                }
            });
        }

        /// <summary>
        /// Reads _mistakeContext without a null check, so GotoMistake must have built it first. A
        /// count of 0 runs the finishing flow after the report.
        /// </summary>
        public async FSTask ReportUncorrectMistakes(int count)
        {
            ReportQuestAction(new QuestActionParams()
            {
                ActionId = "update_mistake",
                Extra = new Dictionary<string, object>()
                {
                    ["remaining"] = count,
                    ["total"] = _mistakeContext.totalMistakeCount,
                    ["lastModifyTime"] = _mistakeContext.latestModifyTime
                }
            });
            if (count == 0)
            {
                await ShowWeeklyQuestFinished();
            }
        }

        /// <summary>
        /// First, if the current learning unit is the recommended unit and that unit was not
        /// finished yet, it raises the weekly finished flag, even with no active quest. Then, with
        /// an active quest, it reports course_completed, adding content_id only when it is
        /// non-zero.
        /// </summary>
        public void ReportCourseCompleted(int contentId = 0)
        {
            if (!IsFeatureEnabled)
                return;

            UnitItemMoton unit = _appProxy.GetLearningUnit();
            if (_homepageRecommend != null && !_homepageRecommend.unitData.IsFinished && unit != null && unit.unitId == _homepageRecommend.unitData.unitUser.unitId)
            {
                _questFinishFlags[(int)QuestBigType.WeeklyStudy] = true;
            }

            if (CurrentWeeklyStudyQuest == null)
            {
                return;
            }

            var extra = new Dictionary<string, object>()
            {
                ["is_completed"] = true
            };
            if (contentId != 0)
            {
                extra["content_id"] = contentId;
            }

            ReportQuestAction(new QuestActionParams()
            {
                ActionId = "course_completed",
                Extra = extra
            });
        }

        /// <summary>
        /// Records the wall-clock start used by invalidSec and FillQuest, then sends a begin event.
        /// Without an active quest it is skipped, and _startTimeStamp keeps its previous value.
        /// </summary>
        public void ReportQuestBegin()
        {
            try
            {
                if (!NeedReportLearningEvent)
                {
                    return;
                }

                HotLog.Debug(TAG + "ReportQuestBegin");
                _startTimeStamp = TimeUtil.GetTimestampMillisecond();
                _courseProxy.LearningProxy.ReportLearningEvent(BuildBeginEvent());
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}ReportQuestBegin error={e}");
            }
        }

        /// <summary>
        /// Builds and sends the end event, then clears the active quest. BuildEndEvent reads the
        /// active quest and its completion condition, so a null there throws and is logged here.
        /// </summary>
        public void ReportQuestEnd()
        {
            try
            {
                if (!NeedReportLearningEvent)
                {
                    return;
                }

                HotLog.Debug(TAG + "ReportQuestEnd");
                var eventData = BuildEndEvent();
                _courseProxy.LearningProxy.ReportLearningEvent(eventData);
            }
            catch (Exception e)
            {
                HotLog.Debug($"{TAG}ReportQuestEnd error={e}");
            }
            finally
            {
                // Runs even when reporting is skipped or fails, so any call ends the quest
                // locally.
                CurrentWeeklyStudyQuest = null;
            }
        }

        /// <summary>
        /// Tracks leaving a quest with the elapsed active time and a progress of 1 or 0. It changes
        /// no state.
        /// </summary>
        public void TrackExitQuest(Quest quest)
        {
            if (quest != null)
            {
                var cost = TimeUtil.GetActiveTimeCostMillisecond(_startTime);
                _courseProxy.LearningProxy.TrackTaskExit(quest.Id, quest.Type, quest.QuestConfig.QuestContent.ContentType,
                    cost, quest.IsCompleted, quest.IsCompleted ? 1f : 0f);
            }
        }

        /// <summary>
        /// Begin event with the current time as round begin and zero cost and invalid time.
        /// </summary>
        private JsonData BuildBeginEvent()
        {
            var eventDetail = new JsonData();
            
            eventDetail["currentRoundBeginTime"] = TimeUtil.GetTimestampMillisecond();
            eventDetail["costSec"] = 0;
            eventDetail["invalidSec"] = 0;

            return BuildEventJson(EventBuilder.EventType.Begin, eventDetail);
        }
        
        private JsonData BuildEndEvent()
        {
            var eventDetail = new JsonData();

            int costMillisecond = TimeUtil.GetActiveTimeCostMillisecond(_startTime);
            eventDetail["currentRoundBeginTime"] = TimeUtil.GetTimestampMillisecond();
            // The costSec field is filled with the millisecond value from
            // GetActiveTimeCostMillisecond.
            eventDetail["costSec"] = costMillisecond;
            // Wall-clock milliseconds since ReportQuestBegin minus active milliseconds, floored at
            // 0. Example: 60000 wall and 45000 active give 15000.
            eventDetail["invalidSec"] = System.Math.Max(0, TimeUtil.GetTimestampMillisecond() - _startTimeStamp - costMillisecond);
            eventDetail["state"] = CurrentWeeklyStudyQuest.IsCompleted ? 1 : 0;
            eventDetail["completionConditionResult"] = CurrentWeeklyStudyQuest.QuestConfig.CompletionCondition.BuildEventData();
            
            return BuildEventJson(EventBuilder.EventType.End, eventDetail);
        }

        /// <summary>
        /// Maps an action's Extra dictionary into context fields by action id. Null or empty extras
        /// and unknown ids give a default context, and missing keys leave their fields at defaults.
        /// Convert accepts other boxed numeric types, e.g. int 3 becomes 3f.
        /// </summary>
        private static QuestCompletionContext BuildCompletionContext(QuestActionParams @params)
        {
            var ctx = new QuestCompletionContext();

            var extra = @params.Extra;

            if (extra == null || extra.Count == 0) return ctx;

            switch (@params.ActionId)
            {
                case "watch_progress":
                    if (extra.TryGetValue("watched_seconds", out object watchedSeconds))
                        ctx.WatchedSeconds = Convert.ToSingle(watchedSeconds);

                    if (extra.TryGetValue("watched_percent", out object watchedPercent))
                        ctx.WatchedPercent = Convert.ToSingle(watchedPercent);
                    break;

                case "course_completed":
                // Handled like course_completed; nothing in this class sends this id.
                case "notify_completed":
                    if (extra.TryGetValue("is_completed", out object value))
                    {
                        ctx.IsFinished = Convert.ToBoolean(value);
                    }

                    break;

                case "update_mistake":
                    if (extra.TryGetValue("total", out object totalObj))
                        ctx.TotalMistakeCount = Convert.ToInt32(totalObj);

                    if (extra.TryGetValue("remaining", out object remainingObj))
                        ctx.RemainingMistakeCount = Convert.ToInt32(remainingObj);
                    if (extra.TryGetValue("lastModifyTime", out object lastModifyTimeObj))
                        ctx.LastModifyTime = Convert.ToInt64(lastModifyTimeObj);
                    break;

                default:
                    break;
            }

            return ctx;
        }

        /// <summary>
        /// Reads a per-user PlayerPrefs int; any positive value means enabled, and a missing key
        /// reads as 0, meaning disabled.
        /// </summary>
        public bool IsFeatureEnabledDefault(long userId)
        {
            return PlayerPrefs.GetInt($"{ENABLE_FEATURE_KEY}_{userId}", 0) > 0;
        }
        
        /// <summary>
        /// Replaces the weekly quests. It snapshots completed ids, removes the old weekly entries,
        /// adds the non-null new ones, numbers duplicates within a type and re-points the active
        /// quest by id. With initFlag it raises the finished flag for newly completed quests. Null
        /// or empty input returns right after the removal and leaves the active quest reference as
        /// it was.
        /// </summary>
        public void UpdateWeeklyStudyQuestList(Quest[] quests, bool initFlag = false)
        {
            if(!IsFeatureEnabled)
            {
                return;
            }
            // 获取旧的已完成任务ID列表
            var oldCompletedIds = GetWeeklyStudyQuests().Where(q => q.IsCompleted).Select(q => q.Id).ToHashSet();
            _allQuests.RemoveAll(t  => t != null && t.BigType == QuestBigType.WeeklyStudy);
            if (quests == null || quests.Length == 0)
            {
                return;
            }

            // Non-weekly quests in the array are added as well; the steps below touch only weekly
            // ones.
            _allQuests.AddRange(quests.Where(t => t != null));

            var weeklyStudyQuests = _allQuests.Where(t => t.BigType == QuestBigType.WeeklyStudy);
            // PreClass 类型任务类型和序号可能重复，
            var groupedByType = weeklyStudyQuests
                .Where(q => q.Type != QuestType.CorrectMistake)
                .GroupBy(q => q.Type);

            foreach (var group in groupedByType)
            {
                var groupList = group.ToList();
                // Only types with more than one quest get SameTypeIndex, starting at 1 in list
                // order. Single quests and CorrectMistake quests keep their value. Example: two
                // PreClassPractice quests get 1 and 2.
                if (groupList.Count > 1)
                {
                    for (int i = 0; i < groupList.Count; i++)
                    {
                        groupList[i].SameTypeIndex = i + 1; // 索引从 1 开始
                    }
                }
            }
            // The active quest is looked up again by id, so later status changes land on the
            // instance held in the list. If the id is not in the new list the active quest becomes
            // null.
            int questId = CurrentWeeklyStudyQuest != null ? CurrentWeeklyStudyQuest.Id : 0;
            // 本来没有完成的，现在已经完成的
            var newCompletedQuests = GetWeeklyStudyQuests().Where(q => q.IsCompleted && !oldCompletedIds.Contains(q.Id)).ToList();
            CurrentWeeklyStudyQuest = null;
            if (questId > 0)
            {
                CurrentWeeklyStudyQuest = _allQuests.Find(x => x.Id == questId);
            }

            // The non-short-circuit & evaluates both bools; the result is the same as with &&.
            if (newCompletedQuests.Count > 0 & initFlag)
            {
                _questFinishFlags[(int)QuestBigType.WeeklyStudy] = true;
            }
        }
    }
}
