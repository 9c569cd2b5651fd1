/*
 * Builds a HomepageRecommend from a unit with four tasks and gives it to the AppProxy's
 * QuestManager, after Init and after turning the quest feature on. RefreshWeeklyStudyQuestStatus
 * is called after each change and before statuses are read. The test then swaps in updated tasks
 * with the unit marked finished. It checks that the finished flag is set and that the recommended
 * quest moves on.
 */
using System.Linq;
using LitJson;
using Scripts.Hotfix;
using VeryFS.Framework.Runtime.MVC;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>Weekly study quests: the recommended unit's quests taken in by the quest manager, the quest it
    /// recommends, and a quest that the server reports finished.</summary>
    public class QuestTests
    {
        /// <summary>
        /// Every task gets this taskConfig; task 4 has none and is expected to be dropped.
        /// </summary>
        private const string Image = "\"taskConfig\":{\"taskName\":\"看图\",\"content\":{\"type\":\"RESOURCE_FILE\",\"body\":{\"mediaFiles\":[{\"type\":\"IMAGE\",\"url\":\"a.png\"}]}},\"completionCondition\":{\"conditionType\":\"WATCH_DURATION\",\"watchDurationSeconds\":20}}";

        /// <summary>
        /// For example, Task(1, "PRE_PREVIEW", "PRE", 0) gives
        /// {"id":1,"taskType":"PRE_PREVIEW","taskGroup":"PRE","coins":10,"finished":0,…} with the
        /// shared taskConfig.
        /// </summary>
        private static string Task(int id, string type, string group, int finished)
        {
            return "{\"id\":" + id + ",\"taskType\":\"" + type + "\",\"taskGroup\":\"" + group + "\",\"coins\":10,\"finished\":" + finished + "," + Image + "}";
        }

        [Fact]
        public void RecommendedQuestMovesOnAsTheServerReportsQuestsFinished()
        {
            var recommend = new HomepageRecommend { existCourses = true };
            recommend.FromJson(JsonMapper.ToObject("{\"unitData\":{\"unitInfo\":{\"unitId\":501},\"unitUser\":{\"unitId\":501},\"unitTask\":["
                + Task(1, "PRE_PREVIEW", "PRE", 0) + "," + Task(2, "POST_SUMMARY", "POST", 0) + "," + Task(3, "PRE_PREVIEW", "PRE", 1)
                + ",{\"id\":4,\"taskType\":\"POST_CONSOLIDATION\",\"taskGroup\":\"POST\"}]}}"));
            TestApp.Register();
            QuestManager quests = ((AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy")).QuestManager;
            quests.Init();
            quests.SetQuestFeatureEnabled(true);
            quests.SetHomepageRecommend(recommend);
            quests.RefreshWeeklyStudyQuestStatus();

            // The quest without a taskConfig is dropped; two of one type are numbered.
            Assert.Equal(new[] { 1, 2, 3 }, quests.GetWeeklyStudyQuests().Select(q => q.Id));
            // Quest 2 is in the POST group and stays locked while the unit has no finishTime.
            Assert.Equal(QuestStatus.Locked, quests.GetWeeklyStudyQuests()[1].Status);
            Assert.NotEqual(quests.GetWeeklyStudyQuests()[0].TypeName, quests.GetWeeklyStudyQuests()[2].TypeName);
            // Quest 1 is recommended: quest 3 is already finished and quest 2 is locked.
            Assert.Equal(1, quests.GetCurrentWeeklyRecommendedQuest().Id);
            Assert.False(quests.IsQuestFinishedFlagSet(QuestBigType.WeeklyStudy));

            // The server now reports quest 1 done and the unit finished: the post-class quest unlocks.
            recommend.unitData.unitUser.finishTime = 1;
            // Quest 1 now reports finished; each text is parsed into a Quest through FromJson.
            quests.UpdateWeeklyStudyQuestList(new[] { Task(1, "PRE_PREVIEW", "PRE", 1), Task(2, "POST_SUMMARY", "POST", 0), Task(3, "PRE_PREVIEW", "PRE", 1) }
                .Select(text => { var quest = new Quest(); quest.FromJson(JsonMapper.ToObject(text)); return quest; }).ToArray(), true);
            quests.RefreshWeeklyStudyQuestStatus();

            Assert.True(quests.IsQuestFinishedFlagSet(QuestBigType.WeeklyStudy));
            // Quests 1 and 3 are finished and quest 2 is now unlocked, so quest 2 becomes the
            // recommended one.
            Assert.Equal(2, quests.GetCurrentWeeklyRecommendedQuest().Id);
        }
    }
}
