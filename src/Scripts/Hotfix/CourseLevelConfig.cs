using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>A template's levels, and the units of the level last loaded for it.</summary>
    public class CourseLevelConfig
    {
        private readonly CourseTemplate _template;

        public CourseLevelConfig(CourseTemplate template)
        {
            _template = template;
        }

        /// <summary>The level whose units <see cref="GetUnitList"/> gives.</summary>
        public int LevelId { get; set; }

        /// <summary>The template's levels in their order.</summary>
        public List<CourseLevel> GetLevelList()
        {
            return _template.courseLevelList;
        }

        /// <summary>The units of level <see cref="LevelId"/>, or null if it is not loaded.</summary>
        public List<UnitItemMoton> GetUnitList()
        {
            return _template.GetCourseLevel(LevelId)?.units;
        }
    }
}
