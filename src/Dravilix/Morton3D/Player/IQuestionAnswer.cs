/*
 * Declares an answer that serializes itself for events, homework and custom info and carries
 * timing fields; IQuestionElement exposes entry time and counts.
 */
using LitJson;

namespace Dravilix.Morton3D.Player
{
    public partial interface IQuestionAnswer
    {
        int IsRight { get; set; }
        string CaptureUrl { get; }

        JsonData ToEventAnswerJson();
        /// <summary>
        /// The feedback and analysis click counts come from the caller rather than from the answer.
        /// </summary>
        JsonData ToEventCommonJson(int feedbackClickCount, int analyzeClickCount);
        string ToHomework();

        string QuestionType { get; }

        JsonData GetCustomInfo();
        JsonData GetHomeWorkCustomInfo();

        bool IsCompleted { get; set; }
        long BeginTime { get; set; }
        long CostSec { get; set; }
        long Timestamp { get; set; }
        bool IsHomework { get; set; }
    }

    public interface IQuestionElement
    {
        float EnterTime { get; }
        int WrongTimes { get; }
        int SuccessTimes { get; }
    }
}
