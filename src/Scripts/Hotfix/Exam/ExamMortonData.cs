using System.Collections.Generic;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using PlayerQuestion = Dravilix.Morton3D.Player.Question;

namespace Scripts.Hotfix
{
    /// <summary>
    /// An exam paper's course as read from its morton.json: the course graph, its questions in
    /// paper order, and how often and how long each question's code was run.
    /// </summary>
    public class ExamMortonData
    {
        public Course Course { get; }
        public List<PlayerQuestion> Questions { get; set; } = new List<PlayerQuestion>();
        /// <summary>Runs of the learner's code, by question id.</summary>
        public Dictionary<int, int> RunningCountForQuestion { get; } = new Dictionary<int, int>();
        /// <summary>Seconds the learner's code ran, by question id.</summary>
        public Dictionary<int, int> RunningTimeForQuestion { get; } = new Dictionary<int, int>();
        /// <summary>The paper being answered.</summary>
        public ExamPaperData CurPaper { get; set; }

        /// <summary>Reads the course ("data") of a morton.json; every question starts with no runs.</summary>
        public ExamMortonData(JsonData json)
        {
            var config = new JsonConfig(json["data"]);
            Course = new Course(config);
            foreach (var item in config.ReadArray("questions"))
            {
                var question = new PlayerQuestion(item);
                Questions.Add(question);
                RunningCountForQuestion[question.id] = 0;
                RunningTimeForQuestion[question.id] = 0;
            }
        }
    }
}
