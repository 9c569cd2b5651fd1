using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>A profile of the course player: its template id, score and per-question habits.</summary>
    public class RuntimeProfile
    {
        /// <summary>Score of a profile.</summary>
        public class ScoreInfo
        {
            public int score;
        }

        /// <summary>The id of the task template the profile belongs to.</summary>
        public int id;

        public ScoreInfo scoreInfo = new ScoreInfo();

        /// <summary>Per-question parts, by question id.</summary>
        public Dictionary<int, ProfileQuestion> questions = new Dictionary<int, ProfileQuestion>();

        /// <summary>The part of question <paramref name="questionId"/>, or null.</summary>
        public ProfileQuestion ProfileQuestion(int questionId)
        {
            return questions.TryGetValue(questionId, out ProfileQuestion question) ? question : null;
        }
    }
}
