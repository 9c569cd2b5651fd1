using System;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// What the course start reads of a unit's learning record: its server variables as a JSON
    /// object, and the quest counters the level needs.
    /// </summary>
    public class UnitLearningInformation
    {
        /// <summary>The unit's server variables, name to value.</summary>
        public JsonData metadata = new JsonData();

        /// <summary>1 when the level's tutorial was watched.</summary>
        public int HasWatchedTutorialOfLevel;

        /// <summary>The result of the level's jigsaw (0: none).</summary>
        public int JigsawResult;

        /// <summary>The learning record it was read from.</summary>
        public UnitLearningInfo Source;

        /// <summary>Reads <paramref name="info"/>: its server variables and its two counters.</summary>
        public static UnitLearningInformation From(UnitLearningInfo info)
        {
            UnitLearningInformation result = new UnitLearningInformation();
            result.metadata.SetJsonType(JsonType.Object);
            result.Source = info;
            if (info == null)
            {
                return result;
            }
            foreach (var pair in info.serverVariables)
            {
                result.metadata[pair.Key] = pair.Value?.ToString();
            }
            IntegerInfo watched = info.statistics.Find(x => x.name == nameof(HasWatchedTutorialOfLevel));
            IntegerInfo jigsaw = info.statistics.Find(x => x.name == nameof(JigsawResult));
            result.HasWatchedTutorialOfLevel = watched != null ? watched.value : 0;
            result.JigsawResult = jigsaw != null ? jigsaw.value : 0;
            return result;
        }
    }
}
