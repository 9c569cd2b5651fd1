namespace Scripts.Hotfix
{
    /// <summary>
    /// The join, class, unit, arrangement and chapter group of the unit the user is learning, the
    /// defaults for the course node tracks.
    /// </summary>
    public class UserUnitTime
    {
        public long juid;
        public int classId;
        public int unitId;
        public int arrId;
        public int chapterGroup;
    }
}
