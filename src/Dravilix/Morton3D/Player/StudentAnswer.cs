using Scripts.Hotfix;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// An answer as it goes into the learner's answer sheet (the uploaded form of an
    /// <see cref="Answer"/>).
    /// </summary>
    public class StudentAnswer
    {
        /// <summary>The kind of the answer.</summary>
        public Answer.Type type;

        /// <summary>The question answered.</summary>
        public int questionId;

        /// <summary>The answer's value as text (the typed text, the chosen indices, the code).</summary>
        public string value;

        /// <summary>A C++ answer with its running statistics and the workspace it was written in.</summary>
        public class CppData : StudentAnswer
        {
            /// <summary>How often the code was run.</summary>
            public int runningCount_;

            /// <summary>How long the code ran, in seconds.</summary>
            public int runningTime;

            /// <summary>The editor's content when the answer was made.</summary>
            public WorkspaceData workspace = new WorkspaceData();

            public CppData()
            {
                type = Answer.Type.Cpp;
            }
        }
    }
}
