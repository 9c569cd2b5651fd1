/*
 * Holds an answer to a code question and turns it into LitJson records; ToEventAnswerJson builds
 * the core record, and every other export reuses or extends it.
 */
using LitJson;
using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix
{
    /// <summary>An answer to a code question as <see cref="QuestionObjectiveProxy.AnswerBuilder"/> builds it.</summary>
    public class CodeQuestionAnswer : IQuestionAnswer
    {
        /// <summary>
        /// Read back through CaptureUrl but never written into any JSON record.
        /// </summary>
        public string projectUrl;
        /// <summary>The code the answer was built from.</summary>
        public string template { get; set; }
        public int actionType;
        public int softType;
        public int errorCount;
        public string line;
        /// <summary>The code as it travels (encoded).</summary>
        public string actual_code { get; set; }
        public string codeAnalyze;
        public string extraParams;

        public int IsRight { get; set; }
        public string CaptureUrl => projectUrl;
        public string QuestionType => "code";
        public bool IsCompleted { get; set; }
        public long BeginTime { get; set; }
        public long CostSec { get; set; }
        public long Timestamp { get; set; }
        public bool IsHomework { get; set; }

        /// <summary>
        /// Writes only the answer fields: template, projectUrl, IsCompleted and the time values
        /// stay out. Null strings become empty strings, so every key is always present; for
        /// example, a null line gives "line": "". softType goes under the key python_soft_type.
        /// </summary>
        public JsonData ToEventAnswerJson()
        {
            JsonData json = new JsonData();
            json["action_type"] = actionType;
            json["python_soft_type"] = softType;
            json["is_right"] = IsRight;
            json["error_count"] = errorCount;
            json["line"] = line ?? string.Empty;
            json["actual_code"] = actual_code ?? string.Empty;
            json["code_analyze"] = codeAnalyze ?? string.Empty;
            json["extra_params"] = extraParams ?? string.Empty;
            return json;
        }

        /// <summary>
        /// Starts from a fresh answer record and adds the two click counts and CostSec, so these
        /// keys always travel with the answer keys.
        /// </summary>
        public JsonData ToEventCommonJson(int feedbackClickCount, int analyzeClickCount)
        {
            JsonData json = ToEventAnswerJson();
            json["feedback_click_count"] = feedbackClickCount;
            json["analyze_click_count"] = analyzeClickCount;
            json["cost_sec"] = CostSec;
            return json;
        }

        /// <summary>
        /// Each call builds a new record, and the two methods below also return new, equal records,
        /// so changing one result never alters the answer.
        /// </summary>
        public string ToHomework()
        {
            return ToEventAnswerJson().ToJson();
        }

        public JsonData GetCustomInfo()
        {
            return ToEventAnswerJson();
        }

        public JsonData GetHomeWorkCustomInfo()
        {
            return ToEventAnswerJson();
        }
    }
}
