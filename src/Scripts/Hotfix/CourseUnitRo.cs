namespace Scripts.Hotfix
{
    /// <summary>A course unit as the course tables give it.</summary>
    public class CourseUnitRo
    {
        public int UnitId;
    }
}
