using System.Collections.Generic;
using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The learning state of one code question: the progress view, the learning control, the
    /// question's answers, and the result, status and code of the latest run.
    /// </summary>
    public class CodeLearningModel
    {
        public LearningControlInfo learningControlInfo = new LearningControlInfo();
        public QuestionObjectiveProxy questionObjectiveProxy = new QuestionObjectiveProxy();
        public CodeRunResult codeRunResultCache;
        public CppNewOJParserErrorResult currenCCErrorInfo;
        public List<IQuestionAnswer> answersAttempt = new List<IQuestionAnswer>();
        public CodeRunState codeStatus;
        public string code;
    }
}
