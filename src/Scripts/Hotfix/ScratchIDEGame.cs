namespace Scripts.Hotfix
{
    /// <summary>The IDE game's state: the kind of the course it runs.</summary>
    public static class ScratchIDEGame
    {
        public static CourseType CurrentCourseType = CourseType.KTBJ;
    }
}
