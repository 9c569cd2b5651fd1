/*
 * Holds the settings for one avatar speech tip and turns string tip keys into the text to show.
 * Each key constant is a shared prefix plus its own member name. TipsFromId switches on those keys
 * and returns either a quest-type name from QuestHelper joined to a fixed suffix, or a fixed
 * sentence. Ids it does not list, including null, give an empty string.
 */
using System;
using FairyGUI;
using UnityEngine;
using Object = System.Object;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Instances are plain public mutable state with no validation, while TipsFromId and the
    /// constants need no instance.
    /// </summary>
    public class AvatarTip
    {
        /// <summary>
        /// None of these fields is read inside this class, so their meaning is set by whatever code
        /// fills in and reads an instance.
        /// </summary>
        public GObject target;
        public GComponent parent;
        public Vector2 offset;
        public string tips;
        public bool flip;
        public int id;
        public string actionDesc;
        /// <summary>
        /// The Action type allows null here, so any code that invokes it has to check first.
        /// </summary>
        public Action callback;

        /// <summary>
        /// Built from the prefix and nameof, so this value is
        /// "AvatarTip_PreClassPreviewUnlockedTips". Renaming a constant changes its key string, and
        /// any stored key holding the old text stops matching.
        /// </summary>
        public const string PreClassPreviewUnlockedTips = "AvatarTip_" + nameof(PreClassPreviewUnlockedTips);
        public const string PreClassPracticeUnlockedTips = "AvatarTip_" + nameof(PreClassPracticeUnlockedTips);
        public const string PostClassSummaryUnlockedTips = "AvatarTip_" + nameof(PostClassSummaryUnlockedTips);
        public const string ConsolidationPracticeUnlockedTips = "AvatarTip_" + nameof(ConsolidationPracticeUnlockedTips);
        public const string CorrectMistakeUnlockedTips = "AvatarTip_" + nameof(CorrectMistakeUnlockedTips);
        /// <summary>
        /// Each expired key names the same quest type as its unlocked counterpart, but TipsFromId
        /// gives it a different suffix.
        /// </summary>
        public const string PreClassPreviewExpiredIncompleteTips =
            "AvatarTip_" + nameof(PreClassPreviewExpiredIncompleteTips);
        public const string PreClassPracticeExpiredIncompleteTips =
            "AvatarTip_" + nameof(PreClassPracticeExpiredIncompleteTips);
        public const string PostClassSummaryExpiredIncompleteTips =
            "AvatarTip_" + nameof(PostClassSummaryExpiredIncompleteTips);
        public const string ConsolidationPracticeExpiredIncompleteTips =
            "AvatarTip_" + nameof(ConsolidationPracticeExpiredIncompleteTips);
        public const string CorrectMistakeExpiredIncompleteTips =
            "AvatarTip_" + nameof(CorrectMistakeExpiredIncompleteTips);

        /// <summary>
        /// The course, finish, store, photo and review keys map to fixed sentences that contain no
        /// quest name.
        /// </summary>
        public const string CourseWillBeUnlockedTips = "AvatarTip_" + nameof(CourseWillBeUnlockedTips);
        public const string CourseUnlockedTips = "AvatarTip_" + nameof(CourseUnlockedTips);
        public const string CourseAttendedNotFinishedTips = "AvatarTip_" + nameof(CourseAttendedNotFinishedTips);
        public const string AllQuestFinishedTips = "AvatarTip_" + nameof(AllQuestFinishedTips);
        public const string ExistNewEquipTips = "AvatarTip_" + nameof(ExistNewEquipTips);
        public const string TryNewSuitTips = "AvatarTip_" + nameof(TryNewSuitTips);
        public const string TakePhotoTips = "AvatarTip_" + nameof(TakePhotoTips);
        public const string ReviewCourse = "AvatarTip_" + nameof(ReviewCourse);

        /// <summary>
        /// Members are numbered from 0 by default, so QuestItem is 0 and Fallback is 6; inserting a
        /// member shifts every later value.
        /// </summary>
        public enum TipIds
        {
            QuestItem,
            MissedCourse,
            Store,
            TakePhoto,
            Gift,
            FinishAnimation,
            Fallback,
        }

        /// <summary>
        /// A switch on a string compares with ordinal equality, so matching is case-sensitive:
        /// "avatartip_reviewcourse" hits no case and falls through.
        /// </summary>
        public static string TipsFromId(string id)
        {
            switch (id)
            {
                // QuestHelper.GetNameByType is called on every lookup, so the text follows
                // whatever name that helper currently gives the quest type.
                case (PreClassPreviewUnlockedTips):
                    return QuestHelper.GetNameByType(QuestType.PreClassPreview) + "任务解锁了，完成可得大量金币！";
                case (PreClassPracticeUnlockedTips):
                    return QuestHelper.GetNameByType(QuestType.PreClassPractice) + "任务解锁了，完成可得大量金币！";
                case (PostClassSummaryUnlockedTips):
                    return QuestHelper.GetNameByType(QuestType.PostClassSummary) + "任务解锁了，完成可得大量金币！";
                case (ConsolidationPracticeUnlockedTips):
                    return QuestHelper.GetNameByType(QuestType.ConsolidationPractice) + "任务解锁了，完成可得大量金币！";
                case (CorrectMistakeUnlockedTips):
                    return QuestHelper.GetNameByType(QuestType.CorrectMistake) + "任务解锁了，完成可得大量金币！";

                case (PreClassPreviewExpiredIncompleteTips):
                    return QuestHelper.GetNameByType(QuestType.PreClassPreview) + "任务解锁了，快去完成任务吧！";
                case (PreClassPracticeExpiredIncompleteTips):
                    return QuestHelper.GetNameByType(QuestType.PreClassPractice) + "任务解锁了，快去完成任务吧！";
                case (PostClassSummaryExpiredIncompleteTips):
                    return QuestHelper.GetNameByType(QuestType.PostClassSummary) + "任务解锁了，快去完成任务吧！";
                case (ConsolidationPracticeExpiredIncompleteTips):
                    return QuestHelper.GetNameByType(QuestType.ConsolidationPractice) + "任务解锁了，快去完成任务吧！";
                case (CorrectMistakeExpiredIncompleteTips):
                    return QuestHelper.GetNameByType(QuestType.CorrectMistake) + "任务解锁了，快去完成任务吧！";

                case (CourseWillBeUnlockedTips):
                    return "课程马上解锁，不要走开哦！";
                case (CourseUnlockedTips):
                    return "现在完成课程可以获得大量金币，快去上课吧！";
                case (CourseAttendedNotFinishedTips):
                    return "继续完成课程，获得剩余金币！";

                case (AllQuestFinishedTips):
                    return "真棒课程全部完成啦！";

                case (ExistNewEquipTips):
                    return "商城上新了！快去买一身新衣服吧！";
                case (TryNewSuitTips):
                    return "去商城试试新衣服吧~";

                case (TakePhotoTips):
                    return "去拍照换个新头像吧~";

                case (ReviewCourse):
                    return "快去回顾课程和练习吧！";
            }
            // Reached for null, empty or unknown ids, so callers get an empty string rather than
            // an exception.
            return string.Empty;
        }
    }
}
