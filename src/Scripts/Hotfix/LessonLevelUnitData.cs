/*
 * Models one lesson unit. FromJson fills the unit's sub-objects from whichever keys are present,
 * and the remaining members derive status from unitUser, unitInfo and unitProgress. Time checks
 * treat unitUser.openTime and finishTime as millisecond timestamps and compare them with the
 * current time from TimeUtil. The gold-reward checks combine unitInfo with the template group and
 * label that LessonLevel.FromJson copies in.
 */
using System;
using System.Collections.Generic;
using VeryFS.Framework.App;
using UnityEngine;
using VeryFS.Framework;
using System.Linq;
using LitJson;


namespace Scripts.Hotfix
{
	public class LessonLevelUnitData
	{
        public OJInfo ojInfo = new OJInfo();

        public OjMatchInfo ojMatchInfo = new OjMatchInfo();

        public TypingInfo typingInfo = new TypingInfo();

        public LessonUnitHomework unitHomework = new LessonUnitHomework();
        public LessonUnitInfo unitInfo = new LessonUnitInfo();
        public LessonUnitProgress unitProgress = new LessonUnitProgress();
        public LessonUnitUser unitUser = new LessonUnitUser();

        /// <summary>
        /// Stays null unless the JSON has "unitLive"; unlike the other parts, it is created by the
        /// static LessonUnitLive.FromJson rather than filled in place.
        /// </summary>
        public LessonUnitLive unitLive = null;

        public LessonExtend extendedLesson = new LessonExtend();
        /// <summary>
        /// 为了优化，直接在这里添加对应的Unit中的课程知识点相关的课程
        /// </summary>
        public Dictionary<int, LessonData> relatedExtendLesson = new Dictionary<int, LessonData>();

        public Quest[] unitQuests;

		//冒险活动
		public int templateCourseGroup;
		public string templateLabel;
        public int categoryType;
        public bool isExtendLesson;

        /// <summary>
        /// Seven days in milliseconds: 7 × 24 × 60 × 60 × 1000 = 604,800,000.
        /// </summary>
        public const long WeeklyFinishWindowMs = 7L * 24 * 60 * 60 * 1000;

        /// <summary>
        /// Each part is parsed only when its key is present; a missing key leaves that part's
        /// earlier contents, or its freshly constructed default, in place.
        /// </summary>
        public void FromJson(JsonData json)
		{
            if (json.ContainsKey("ojInfo"))
	        {
		        this.ojInfo.FromJson(json["ojInfo"]);
	        }

            if (json.ContainsKey("typingInfo"))
            {
                this.typingInfo.FromJson(json["typingInfo"]);
            }

            if (json.ContainsKey("unitHomework"))
            {
                this.unitHomework.FromJson(json["unitHomework"]);
            }
            if (json.ContainsKey("unitInfo"))
            {
                this.unitInfo.FromJson(json["unitInfo"]);
            }
            if (json.ContainsKey("unitProgress"))
            {
                this.unitProgress.FromJson(json["unitProgress"]);
            }
            if (json.ContainsKey("unitUser"))
            {
                this.unitUser.FromJson(json["unitUser"]);
            }
            if (json.ContainsKey("extendedLesson"))
            {
                this.extendedLesson.FromJson(json["extendedLesson"]);
            }
	        if (json.ContainsKey("unitLive"))
	        {
		        this.unitLive = LessonUnitLive.FromJson(json["unitLive"]);
	        }
            if (json.ContainsKey("ojMatchInfo"))
            {
                this.ojMatchInfo.FromJson(json["ojMatchInfo"]);
            }
            // A quest whose FromJson throws is logged and skipped, so one bad entry doesn't stop
            // the rest. When this method returns, unitQuests is a non-null array, possibly empty
            // or shorter than "unitTask".
            List<Quest> quests = new List<Quest>();
            if (json.ContainsKey("unitTask"))
            {
                var unitTaskData = json["unitTask"];
                if (unitTaskData != null)
                {
                    for (int i = 0; i < unitTaskData.Count; i++)
                    {
                        var questData = unitTaskData[i];
                        Quest quest = new Quest();
                        try
                        {
                            quest.FromJson(questData);
                            quests.Add(quest);
                        }
                        catch (System.Exception e)
                        {
                            HotLog.Debug(string.Format("Parse quest error={0}", e));
                        }
                    }
                }
            }
            this.unitQuests = quests.ToArray();
        }

        /// <summary>
        /// Writes only unitHomework, unitInfo, unitProgress and unitUser; other parts that FromJson
        /// reads, such as ojInfo, typingInfo and unitQuests, are not included.
        /// </summary>
        public JsonData ToJson()
        {
            JsonData jsonData = new JsonData();

            jsonData["unitHomework"] = this.unitHomework.ToJson();
            jsonData["unitInfo"] = this.unitInfo.ToJson();
            jsonData["unitProgress"] = this.unitProgress.ToJson();
            jsonData["unitUser"] = this.unitUser.ToJson();

            return jsonData;
		}

        /// <summary>
        /// A unit counts as finished if finishTime is positive or finishFlag is set.
        /// </summary>
        public bool IsFinished => (unitUser.finishTime > 0L || this.unitUser.finishFlag);
        public bool IsReadyToOpen => unitUser.openTime > 0L;

        public long OpenTime => unitUser.openTime;
        /// <summary>
        /// Shifts the open time by unitUser.leftTime; the SecondsTick variants divide by 1000 to
        /// turn millisecond values into seconds.
        /// </summary>
        public long OpenTimeWithRandom => OpenTime + unitUser.leftTime;
        public long OpenTimeSecondsTick => OpenTime / 1000;
        public long OpenTimeWithRandomSecondsTick => OpenTimeWithRandom / 1000;
        /// <summary>
        /// Compares whole seconds and is true when the current time is at most 1800 seconds past
        /// the open time. Opened 1200 s ago gives true and 1801 s ago gives false; an open time
        /// still in the future gives a negative delta and so true.
        /// </summary>
        public bool IsDoubleGoldTime()
        {
            var now = TimeUtil.GetTimestampSecond();
            var delta = now - OpenTimeSecondsTick;
            return delta <= 30 * 60;
        }

        /// <summary>
        /// False when the unit has no open time; otherwise true while no more than 604,800,000 ms
        /// have passed since openTime.
        /// </summary>
        public bool IsWithinWeeklyFinishWindow()
        {
            if (unitUser.openTime <= 0)
            {
                return false;
            }
            long now = TimeUtil.GetTimestampMillisecond();
            return now - unitUser.openTime <= WeeklyFinishWindowMs;
        }

        /// <summary>是否在开课 7 天内完成（finishTime - openTime 在窗口内）。</summary>
        public bool IsWeeklyFinished()
        {
            if (unitUser.openTime <= 0 || unitUser.finishTime <= 0)
            {
                return false;
            }
            return unitUser.finishTime - unitUser.openTime <= WeeklyFinishWindowMs;
        }

        /// <summary>距开课 7 天窗口结束剩余的毫秒数；已超出则为 0。</summary>
        public long WeeklyFinishRemainMs()
        {
            if (unitUser.openTime <= 0)
            {
                return 0;
            }
            // Example: a unit opened two days ago leaves 604,800,000 − 172,800,000 = 432,000,000
            // ms; one opened eight days ago goes negative and is clamped to 0.
            long remain = WeeklyFinishWindowMs - (TimeUtil.GetTimestampMillisecond() - unitUser.openTime);
            return remain > 0 ? remain : 0;
        }


        #region Historyical

        #region 关联课程

        /// <summary>
        /// Looks up relatedExtendLesson by unit sequence and returns null when there is no entry.
        /// </summary>
        public LessonData GetRelatedExtendLesson(int unitSequence)
        {
            if (this.relatedExtendLesson.TryGetValue(unitSequence, out LessonData lessonData))
            {
	            return lessonData;
            }
            return null;
        }

        /// <summary>
        /// Marks every chapter entry with this chapterId as 100 percent complete, in memory only;
        /// nothing happens when the list is null or no id matches.
        /// </summary>
        public void ChapterEnd(int chapterId)
        {
            if (this.unitProgress.chapterCompletePercents != null)
            {
                foreach (var chapterCompletePercent in this.unitProgress.chapterCompletePercents)
                {
                    if (chapterCompletePercent.chapterId == chapterId)
                    {
                        chapterCompletePercent.completePercent = 100;
                    }
                }
            }
        }

        public bool IsAllChapterCompleted()
        {
            if (this.unitProgress.chapterCompletePercents != null)
            {
                foreach (var chapterCompletePercent in this.unitProgress.chapterCompletePercents)
                {
                    // 跳过隐藏章节和课后编程章节（不计入完成度统计，与服务端一致）
                    if (chapterCompletePercent.hide || chapterCompletePercent.chapterType == "PRACTICE_AFTER_CLASS")
                        continue;
                    if (chapterCompletePercent.completePercent < 100)
                    {
                        return false;
                    }
                }
                // A non-null list that is empty, or that holds only skipped chapters, also reaches
                // this true.
                return true;
            }
            // 没有章节数据时返回 false，不能把"无数据"当作"已完成"
            return false;
        }

        /// <summary>
        /// 是否是普通的AI课  默认无goldRule课程
        /// </summary>
        /// <returns></returns>
        public bool IsNormalAiUnit()
        {
            return unitInfo.unitShowType == 0 && unitInfo.unitType == UnitTypeDefine.Normal;
        }

        /// <summary>
        /// True only when the template group is 1 or 2, the subject is SubjectID.CLICKWORKS, FUNNY
        /// or FUNNY_CLICKWORK, and the unit passes the same test as IsNormalAiUnit. Any other
        /// subject returns false without checking the rest.
        /// </summary>
        public bool IsGoldRewardUnit()
        {
            bool isCatetory = templateCourseGroup == 1 || templateCourseGroup == 2;
            if(unitUser.subjectId == SubjectID.CLICKWORKS || unitUser.subjectId == SubjectID.FUNNY  || unitUser.subjectId == SubjectID.FUNNY_CLICKWORK)
            return isCatetory && unitInfo.unitShowType == 0 && unitInfo.unitType == UnitTypeDefine.Normal;
            else return false;
            
        }

        /// <summary>
        /// 是否冒险者C的趣味课
        /// </summary>
        /// <returns></returns>
        public bool isFunnyCUnit()
        {
            // Needs templateLabel to be set, as LessonLevel.FromJson does by copying the level's
            // label; the label check is a plain substring match.
            return templateCourseGroup == 2 && this.unitUser.subjectId == SubjectID.FUNNY_CLICKWORK && templateLabel.Contains("趣味");
        }
        #endregion

        #endregion
    }
}
