using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>Puts learning events back into a queue from the answers to their reports.</summary>
    public static class LearningEventCacheUtilExtensions
    {
        /// <summary>Adds again, at the end and in their order, the events that these answers are for.</summary>
        public static void PushCacheData(this LearningEventCacheUtil cache, IEnumerable<WebAPI.WebAPIErrorData> answers)
        {
            if (answers == null)
            {
                return;
            }
            List<string> dataList = new List<string>();
            foreach (WebAPI.WebAPIErrorData answer in answers)
            {
                dataList.Add(answer.errorData);
            }
            cache.PushCacheData(dataList);
        }
    }
}
