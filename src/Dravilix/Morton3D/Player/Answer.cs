using System.Collections.Generic;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// One answer a learner gave to a question of a question bank, as collected from its
    /// interaction.
    /// </summary>
    public class Answer
    {
        /// <summary>The kinds of answers.</summary>
        public enum Type
        {
            Text,
            Choice,
            Cpp,
        }

        /// <summary>The kind of this answer.</summary>
        public Type type;

        /// <summary>The question answered.</summary>
        public int questionId;

        /// <summary>A text typed into a blank.</summary>
        public class TextData : Answer
        {
            /// <summary>The text.</summary>
            public string value;

            public TextData()
            {
                type = Type.Text;
            }
        }

        /// <summary>The options chosen.</summary>
        public class ChoiceData : Answer
        {
            /// <summary>The indices of the chosen options.</summary>
            public List<int> selected = new List<int>();

            public ChoiceData()
            {
                type = Type.Choice;
            }
        }

        /// <summary>C++ code.</summary>
        public class CppData : Answer
        {
            /// <summary>The code (or its run output once run).</summary>
            public string value;

            public CppData()
            {
                type = Type.Cpp;
            }
        }
    }
}
