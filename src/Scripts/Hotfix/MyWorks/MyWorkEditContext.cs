namespace Scripts.Hotfix
{
    /// <summary>A submitted work opened again for editing: its unit, the work, and how often it has been submitted since.</summary>
    public class MyWorkEditContext
    {
        /// <summary>The unit the work belongs to.</summary>
        public UnitItemMoton unitInfo;

        /// <summary>The work being edited.</summary>
        public MyWorkShowData homeworkInfo;

        /// <summary>The id of the work to select when the works page opens again.</summary>
        public int targetHomeworkId;

        /// <summary>The works view the edit was started from.</summary>
        public MyWorkMasterType masterType;

        /// <summary>Where the course page should go back to: the edited work's unit.</summary>
        public LocationUnitData ToLocation()
        {
            if (unitInfo == null)
            {
                return null;
            }
            return new LocationUnitData
            {
                subjectId = unitInfo.subjectId,
                templateId = unitInfo.templateId,
                levelId = unitInfo.levelId,
                courseCategoryId = unitInfo.categoryId,
                unitId = unitInfo.unitId,
                categoryType = unitInfo.categoryType,
            };
        }
    }
}
