namespace Scripts.Hotfix
{
    /// <summary>A record of the IM question-and-answer with the assistant.</summary>
    public class IMRecord
    {
        /// <summary>The pupil's answer to an assistant reply: liked it (ok) or not (no).</summary>
        public enum DefaultAnswerType
        {
            no = 0,
            ok = 1,
        }
    }
}
