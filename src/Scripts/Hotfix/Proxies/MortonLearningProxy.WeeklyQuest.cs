using System;

namespace Scripts.Hotfix.Proxies
{
    public partial class MortonLearningProxy
    {
        /// <summary>Whether the level being learned is a weekly quest's.</summary>
        private bool InWeeklyQuestLevel
        {
            get { return _appProxy != null && _appProxy.QuestManager != null && _appProxy.QuestManager.IsInWeeklyQuest(); }
        }
    }
}
