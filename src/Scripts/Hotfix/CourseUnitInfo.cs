namespace Scripts.Hotfix
{
    /// <summary>The course unit (homework) an IDE was opened for.</summary>
    public class CourseUnitInfo
    {
        /// <summary>The unit's serial number text (empty when it has none).</summary>
        public string serialNumberContent = string.Empty;
    }
}
