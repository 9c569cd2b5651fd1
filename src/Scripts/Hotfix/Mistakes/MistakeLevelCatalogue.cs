using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>A level of the mistakes book's level catalogue, with its units that have mistakes.</summary>
    public class MistakeLevelCatalogue
    {
        public int subjectId;
        public int templateId;
        public int levelId;
        public int levelSequence;
        public string levelName;

        /// <summary>The level's units, in order (null when the level has none).</summary>
        public List<MistakeUnitInfo> mistakeUnitInfos;
    }
}
