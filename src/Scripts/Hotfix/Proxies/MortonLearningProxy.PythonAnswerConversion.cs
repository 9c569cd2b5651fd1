using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix.Proxies
{
    public partial class MortonLearningProxy
    {
        /// <summary>What a code answer is converted from: the question, its answer, the program and the stage snapshot.</summary>
        public struct PyConvertContext
        {
            /// <summary>The question as answered.</summary>
            public QuestionBank.StudentQuestion students;

            /// <summary>The answer to convert.</summary>
            public StudentAnswer.CppData serializer;

            /// <summary>The program the answer was written as.</summary>
            public CodeData pyCode;

            /// <summary>The stage snapshot (PNG bytes) that goes with the answer; may be null.</summary>
            public byte[] imageExportInfo;
        }

        /// <summary>
        /// Converts a code answer into the form the course keeps: a copy of the answer whose
        /// workspace holds the program's text and blocks. Null when there is no answer to convert.
        /// </summary>
        public StudentAnswer.CppData ConvertPythonAnswerMorton(ref PyConvertContext context)
        {
            var source = context.serializer;
            if (source == null)
            {
                return null;
            }
            var converted = new StudentAnswer.CppData
            {
                questionId = source.questionId,
                value = source.value,
                runningCount_ = source.runningCount_,
                runningTime = source.runningTime,
            };
            converted.workspace.textCode = context.pyCode?.text ?? source.workspace?.textCode;
            converted.workspace.blocklyCode = context.pyCode?.blocks ?? source.workspace?.blocklyCode;
            return converted;
        }
    }
}
