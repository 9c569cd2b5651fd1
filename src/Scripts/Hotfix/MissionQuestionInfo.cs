namespace Scripts.Hotfix
{
    /// <summary>The question a code mission shows: the code its editor starts from.</summary>
    public class MissionQuestionInfo
    {
        /// <summary>The editor's starting code; a learner's code that equals it is unchanged.</summary>
        public string editorCode;
    }
}
