using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The run log of a course: counts the learner's attempts and keeps the actions sent for each
    /// question, in order.
    /// </summary>
    public class MogoLogDataService
    {
        public int AttampCount;

        public List<KeyValuePair<string, MogoLogContent>> Records { get; } = new List<KeyValuePair<string, MogoLogContent>>();

        public void Send(object questionId, MogoLogContent content)
        {
            Records.Add(new KeyValuePair<string, MogoLogContent>(questionId?.ToString(), content));
        }
    }
}
