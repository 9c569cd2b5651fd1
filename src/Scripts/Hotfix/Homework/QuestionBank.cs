using System;
using System.Collections.Generic;
using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The answers collected on a question-bank board, by question, and how they become the
    /// answer sheets that are uploaded.
    /// </summary>
    public class QuestionBank
    {
        /// <summary>A question of the bank.</summary>
        public class BankQuestion
        {
            /// <summary>The question id.</summary>
            public int id;
        }

        /// <summary>A question as answered by the learner.</summary>
        public class StudentQuestion
        {
            /// <summary>The question.</summary>
            public BankQuestion question;

            /// <summary>The learner's answers to it.</summary>
            public List<StudentAnswer> answers = new List<StudentAnswer>();
        }

        /// <summary>The answer sheets of the bank.</summary>
        public class AnswerSheets
        {
            /// <summary>The questions answered, in order.</summary>
            public List<StudentQuestion> students = new List<StudentQuestion>();

            /// <summary>The number of answers on all sheets.</summary>
            public int answerCount;
        }

        /// <summary>Hooks that reshape the answers while the sheets are made.</summary>
        public class AnswerTransformContext
        {
            /// <summary>Called with each question's collected answers before they are turned into sheet answers.</summary>
            public Action<BankQuestion, List<Answer>> onCreateStudentAnswer;

            /// <summary>Called with each question's sheet answers once made.</summary>
            public Action<StudentQuestion, List<StudentAnswer>> onTransformStudentAnswer;
        }

        private readonly List<int> _order = new List<int>();
        private readonly Dictionary<int, List<Answer>> _answers = new Dictionary<int, List<Answer>>();

        /// <summary>Adds the answer given in a code question.</summary>
        public void AppendAnswer(Answer answer)
        {
            if (!_answers.TryGetValue(answer.questionId, out var list))
            {
                list = new List<Answer>();
                _answers[answer.questionId] = list;
                _order.Add(answer.questionId);
            }
            list.Add(answer);
        }

        /// <summary>Adds the texts of a fill-in-the-blank interaction, one answer a blank.</summary>
        public void AppendAnswersFromFillInBlankInteraction(Interaction_FillInBlank interaction)
        {
            foreach (var text in interaction.blanks)
            {
                AppendAnswer(new Answer.TextData { questionId = interaction.questionId, value = text });
            }
        }

        /// <summary>Adds the selection of a choice interaction as one answer.</summary>
        public void AppendAnswersFromSelectSelecetableInteraction(Interaction_SelectSelectable_ETS interaction)
        {
            var answer = new Answer.ChoiceData { questionId = interaction.questionId };
            answer.selected.AddRange(interaction.selected);
            AppendAnswer(answer);
        }

        /// <summary>
        /// Makes the answer sheets: for each question, in the order first answered, its answers
        /// pass <see cref="AnswerTransformContext.onCreateStudentAnswer"/>, become sheet answers
        /// and pass <see cref="AnswerTransformContext.onTransformStudentAnswer"/>.
        /// </summary>
        public AnswerSheets CreateAnswerSheets(AnswerTransformContext context)
        {
            var sheets = new AnswerSheets();
            foreach (var id in _order)
            {
                var question = new BankQuestion { id = id };
                var answers = new List<Answer>(_answers[id]);
                context?.onCreateStudentAnswer?.Invoke(question, answers);
                var student = new StudentQuestion { question = question };
                foreach (var answer in answers)
                {
                    student.answers.Add(ToStudentAnswer(answer));
                }
                context?.onTransformStudentAnswer?.Invoke(student, student.answers);
                sheets.students.Add(student);
                sheets.answerCount += student.answers.Count;
            }
            return sheets;
        }

        private static StudentAnswer ToStudentAnswer(Answer answer)
        {
            switch (answer)
            {
                case Answer.CppData cpp:
                    return new StudentAnswer.CppData { questionId = cpp.questionId, value = cpp.value };
                case Answer.TextData text:
                    return new StudentAnswer { type = text.type, questionId = text.questionId, value = text.value };
                case Answer.ChoiceData choice:
                    return new StudentAnswer { type = choice.type, questionId = choice.questionId, value = string.Join(",", choice.selected) };
                default:
                    return new StudentAnswer { type = answer.type, questionId = answer.questionId };
            }
        }
    }
}
