namespace Scripts.Hotfix.LiveCourseMorton
{
    /// <summary>
    /// One resource file of a course unit: its kind (a <see cref="ResourceType"/> as int) and
    /// where it lives.
    /// </summary>
    [System.Serializable]
    public class UnitFile
    {
        public int fileType;

        public string path;
    }
}
