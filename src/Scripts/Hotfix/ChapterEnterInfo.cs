using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The answer to <see cref="QueryChapterEnterInfo"/>: the chapters to enter, with the level and unit they belong to.</summary>
    public class ChapterEnterInfo
    {
        public List<Chapter> Chapters { get; set; } = new List<Chapter>();

        /// <summary>One chapter and where it stands in the course.</summary>
        public class Chapter
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public int LevelId { get; set; }
            public int UnitId { get; set; }
        }
    }
}
