using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A course (template) of the mistakes book's catalogue with its levels, as the unit picker
    /// shows it.
    /// </summary>
    public class MistakeTempCatalogue
    {
        public int id;
        public int templateId;
        public string templateName;
        public int subjectId;
        /// <summary>The course's levels, in order.</summary>
        public List<LevelCatalogue> levelCatalogues = new List<LevelCatalogue>();
        /// <summary>The course's children in the catalogue tree (its levels).</summary>
        public List<LevelCatalogue> childCatalogue = new List<LevelCatalogue>();

        public MistakeTempCatalogue()
        {
        }

        public MistakeTempCatalogue(int id)
        {
            this.id = id;
        }
    }
}
