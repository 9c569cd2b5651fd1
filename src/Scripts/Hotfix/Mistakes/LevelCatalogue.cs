using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>A level of a course in the mistakes book's catalogue, with its units.</summary>
    public class LevelCatalogue
    {
        public int id;
        public string name;
        /// <summary>The catalogue (course) the level is under.</summary>
        public int parentId;
        public int levelId;
        public string levelName;
        /// <summary>The level's units, in order.</summary>
        public List<UnitInfo> unitInfos = new List<UnitInfo>();
        /// <summary>The level's units as the subject catalogue lists them.</summary>
        public List<UnitInfo> childUnitInfo = new List<UnitInfo>();
        /// <summary>The level's children in the catalogue tree (its units).</summary>
        public List<UnitInfo> childCatalogue = new List<UnitInfo>();
    }
}
