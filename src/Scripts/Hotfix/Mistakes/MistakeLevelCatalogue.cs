using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>One level in the mistake book's catalogue, with the units that have mistakes.</summary>
    public class MistakeLevelCatalogue
    {
        public int subjectId;
        public int levelId;
        /// <summary>The level's place in its course.</summary>
        public int levelSequence;
        public string levelName;
        public int templateId;
        /// <summary>The level's units in order (null when the level has none).</summary>
        public List<MistakeUnitInfo> mistakeUnitInfos;
    }
}
