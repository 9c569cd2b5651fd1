/*
 * Checks GoldProxy.TryGetWeeklyFinishReward against units parsed from JSON with a fixed openTime
 * and a finishTime offset in milliseconds. The proxy is registered on the shared VeryFacade and
 * read back by name. Before the model switches are set, the reward is refused.
 */
using LitJson;
using Scripts.Hotfix;
using VeryFS.Framework.Runtime.MVC;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>Gold: the weekly-finish reward, paid for a unit finished within 7 days of opening while gold and
    /// the weekly reward are switched on.</summary>
    public class GoldTests
    {
        /// <summary>
        /// One day in milliseconds, 86,400,000, matching the JSON timestamps.
        /// </summary>
        private const long Day = 24L * 60 * 60 * 1000;

        private static LessonLevelUnitData Unit(long finishedAfter)
        {
            var unit = new LessonLevelUnitData();
            // finishTime = openTime + finishedAfter. For example, Unit(7 * Day) finishes
            // 604,800,000 ms after opening.
            unit.FromJson(JsonMapper.ToObject("{\"unitUser\":{\"unitId\":5,\"openTime\":1700000000000,\"finishTime\":" + (1700000000000L + finishedAfter) + "}}"));
            return unit;
        }

        [Fact]
        public void WeeklyFinishRewardIsPaidOnlyWithinSevenDaysAndWithTheSwitchesOn()
        {
            VeryFacade.Instance.RegisterProxy(new GoldProxy());
            var gold = (GoldProxy)VeryFacade.Instance.RetrieveProxy(GoldProxy.Name);
            int coins;
            Assert.False(gold.TryGetWeeklyFinishReward(Unit(Day), out coins));

            // As EnterLobbyCommand sets them from the A/B test results.
            gold.model.IsGoldOpen = true;
            gold.model.IsWeeklyFinishRewardOpen = true;
            // Exactly 7 days pays 100 coins, while one millisecond more is refused and sets coins
            // to 0.
            Assert.True(gold.TryGetWeeklyFinishReward(Unit(7 * Day), out coins));
            Assert.Equal(100, coins);
            Assert.False(gold.TryGetWeeklyFinishReward(Unit(7 * Day + 1), out coins));
            Assert.Equal(0, coins);
            // This offset gives finishTime 0, before openTime.
            Assert.False(gold.TryGetWeeklyFinishReward(Unit(-1700000000000L), out coins));
            Assert.False(gold.TryGetWeeklyFinishReward(null, out coins));

            gold.model.IsWeeklyFinishRewardOpen = false;
            Assert.False(gold.TryGetWeeklyFinishReward(Unit(Day), out coins));
        }
    }
}
