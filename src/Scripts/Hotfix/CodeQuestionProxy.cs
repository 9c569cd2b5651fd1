using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>Holds the data of the code question being answered.</summary>
    public class CodeQuestionProxy : VeryProxy
    {
        public const string NAME = "CodeQuestionProxy";

        /// <summary>The question's code data; null until a question is loaded.</summary>
        public CodeQuestionData CodeQuestionData { get; set; }

        public CodeQuestionProxy() : base(NAME)
        {
        }
    }

    /// <summary>The code of a code question: the draft and the last run.</summary>
    public class CodeQuestionData
    {
        public CppCodeRunInfo cppCodeDraftInfo;
        public CppCodeRunInfo cppCodeRunInfo;
    }
}
