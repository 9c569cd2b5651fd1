using System.Collections.Generic;
using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix.Proxies
{
    public partial class CourseProxy
    {
        /// <summary>The questions of a chapter, in order.</summary>
        public class ChapterQuestions
        {
            public List<Question> questionList = new List<Question>();
        }

        /// <summary>The present chapter: its questions as they were loaded.</summary>
        public ChapterQuestions CurChapter { get; } = new ChapterQuestions();
    }
}
