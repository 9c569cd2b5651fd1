using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix
{
    /// <summary>The outcome of the latest code run, cached on the learning model.</summary>
    public class CodeRunResult
    {
        public IQuestionAnswer answer;
        public AnswerCommonInfo answerCommonInfo;
        public ClassEventCache classEventCache;
        public ExtraResultCache ExtraResultCache;
        public CPPNewErrorInfo errorInfo;
        public CodeRunState state;
        public CodeLanguage language;
    }
}
