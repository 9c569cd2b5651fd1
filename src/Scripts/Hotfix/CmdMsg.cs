namespace Scripts.Hotfix
{
    /// <summary>
    /// The command part of a CMD message (<see cref="CmdMsgBody.cmdMsg"/>): its type (e.g.
    /// "reply_skip_challenge_receive"), the class and learning info it is about, and the result.
    /// </summary>
    public class CmdMsg
    {
        public string type;
        /// <summary>The class info as a JSON string.</summary>
        public string classInfo;
        public LearningInfo learningInfo;
        /// <summary>0 for success, see <see cref="CmdMsgBody.ErrorCode"/>.</summary>
        public int errorCode;
    }
}
