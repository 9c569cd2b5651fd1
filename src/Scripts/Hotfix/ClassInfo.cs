namespace Scripts.Hotfix
{
    /// <summary>A class the pupil is in, with its teacher (as AppProxy.GetClassInfo reads it from the server).</summary>
    public class ClassInfo
    {
        public int classId;
        public string className;

        /// <summary>The class's teacher (the server's counselor id).</summary>
        public int teacherId;

        public string teacherNickName;
        public string teacherAvatarUrl;

        /// <summary>The school term the class belongs to.</summary>
        public int termId;
    }
}
