namespace Scripts.Hotfix
{
    /// <summary>A unit as the works pages show it: its name, whether it is open, and its homework state.</summary>
    public class MyWorkUnitData
    {
        public int unitId;
        public string unitName;
        public bool isLocked;

        /// <summary>Whether the unit has a homework.</summary>
        public bool haveHomework;

        /// <summary>When the homework was submitted (0: not yet).</summary>
        public long homeworkCommitTime;
    }
}
