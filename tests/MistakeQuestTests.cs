using LitJson;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>Mistake-correction quests: a CORRECT_MISTAKE task from the server, done only once no mistake is
    /// left, paid its coins unless it has expired.</summary>
    public class MistakeQuestTests
    {
        /// <summary>The task as the quest service sends it (no content block; the rule is ALL_COMPLETE), entered
        /// from the homepage with the quest feature on.</summary>
        private static (QuestManager, Quest) EnterMistakeQuest(int expired)
        {
            var quest = new Quest();
            quest.FromJson(JsonMapper.ToObject("{\"id\":9,\"taskType\":\"CORRECT_MISTAKE\",\"taskGroup\":\"PRE\",\"coins\":30,\"expired\":" + expired
                + ",\"taskConfig\":\"{\\\"taskName\\\":\\\"订正\\\",\\\"completionCondition\\\":{\\\"conditionType\\\":\\\"ALL_COMPLETE\\\"}}\"}"));
            TestApp.Register();
            QuestManager quests = ((AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy")).QuestManager;
            quests.Init();
            quests.SetQuestFeatureEnabled(true);
            quests.SetHomepageRecommend(new HomepageRecommend { existCourses = true });
            quests.UpdateWeeklyStudyQuestList(new[] { quest });
            // A pre-class mistake quest without a previous unit stays current without opening the mistake book.
            quests.GotoQuest(quest);
            Assert.Same(quest, quests.CurrentWeeklyStudyQuest);
            return (quests, quest);
        }

        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.Tick(1f / 30f);
            }
        }

        /// <summary>
        /// Closes the reward popup that paying the quest opens (no mediator counts it down here, as
        /// only Entry registers them); the quest's own work ends with it.
        /// </summary>
        private static void CloseRewardPopup()
        {
            ((PopupWindow)VeryFacade.Instance.GetView("PopupQuestFinished.Universal").Object.Component).Hide();
            Frames(5);
        }

        [Fact]
        public void QuestIsDoneAndPaidOnlyOnceNoMistakeRemains()
        {
            (QuestManager quests, Quest quest) = EnterMistakeQuest(0);
            Assert.IsType<CorrectMistakesCondition>(quest.QuestConfig.CompletionCondition);

            _ = quests.ReportUncorrectMistakes(2);
            Frames(5);
            Assert.Equal(QuestStatus.UnlockedIncomplete, quest.Status);
            Assert.Same(quest, quests.CurrentWeeklyStudyQuest);

            quests.FinishMistakeQuest();
            Frames(5);
            Assert.Equal(QuestStatus.Completed, quest.Status);
            Assert.Equal(30, quest.RewardedCoins);
            Assert.Null(quests.CurrentWeeklyStudyQuest);
            Assert.True(quests.IsQuestFinishedFlagSet(QuestBigType.WeeklyStudy));
            Assert.False(quests.IsQuestFinishedExpired(QuestBigType.WeeklyStudy));
            CloseRewardPopup();
            Assert.False(VeryFacade.Instance.IsViewShowing("PopupQuestFinished.Universal"));
        }

        [Fact]
        public void ExpiredQuestIsDoneWithoutCoins()
        {
            (QuestManager quests, Quest quest) = EnterMistakeQuest(1);
            Assert.Equal(QuestStatus.ExpiredIncomplete, quest.Status);
            Assert.Equal(0, quest.RuntimeRewardCoins);

            quests.FinishMistakeQuest();
            Frames(5);

            Assert.Equal(QuestStatus.ExpiredCompleted, quest.Status);
            Assert.Equal(0, quest.RewardedCoins);
            Assert.True(quests.IsQuestFinishedExpired(QuestBigType.WeeklyStudy));
        }
    }
}
