using System.Collections.Generic;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// State of the course player shared with the app: conditions and actions filed by keyword,
    /// the parties registered with the player, the current chapter and item type.
    /// </summary>
    public class MortonProxy
    {
        public static MortonProxy Instance { get; } = new MortonProxy();

        /// <summary>Player conditions by keyword (e.g. "LiveClass").</summary>
        public Dictionary<string, List<string>> ConditionList { get; } = new Dictionary<string, List<string>>();

        /// <summary>Scene conditions by keyword.</summary>
        public Dictionary<string, List<string>> SceneConditionList { get; } = new Dictionary<string, List<string>>();

        public MortonActionConfig ActionConfig { get; } = new MortonActionConfig();

        /// <summary>True while a timed (duration) play runs.</summary>
        public bool isDuration;

        public int CurChapterId;

        internal ItemType itemType = ItemType.None;

        private readonly HashSet<string> _parties = new HashSet<string>();

        /// <summary>Takes a party off the player.</summary>
        public void UnRegist(string id, string group)
        {
            _parties.Remove(group + "/" + id);
        }

        /// <summary>Closes the player: drops conditions, stops nothing else, forgets the chapter.</summary>
        public FSTask PlayerDispose()
        {
            ConditionList.Clear();
            SceneConditionList.Clear();
            _parties.Clear();
            isDuration = false;
            CurChapterId = 0;
            itemType = ItemType.None;
            return FSTask.CompletedTask;
        }

        /// <summary>
        /// Starts fetching the user's homework papers (subject 1), whose answers bring the latest
        /// graded papers.
        /// </summary>
        public MortonRequest GetHomeworkMethod()
        {
            var app = AppProxy.Instance;
            long userId = app != null ? app.UserId : 0;
            return new MortonRequest(WebAPI.Instance.GetAllExamPapaers(userId, 1, "HOMEWORK"));
        }
    }
}
