/*
 * Holds a paper's overall answer progress plus per-type counts read from questionTypeData.
 * FromJson recreates questions and the questionTypes mapping on each call. It then keeps only the
 * question-type keys the mapping knows, in the order the JSON lists them.
 */
using System.Collections.Generic;
using Type = System.Type;
using VeryFS.Framework.App;
using Object = System.Object;
using VeryFS.Framework.Runtime;


#region Einstein Framework Define
namespace Scripts.Hotfix
{
    public struct ExamPaperProgress
    {
        // questionType 映射关系(可能有新的type)
        public Dictionary<string, string> questionTypes;

        public List<QuestionData> questions;
        public int answeredCount;
        public int totalCount;
        public bool hasSubmitted;

        public void FromJson(LitJson.JsonData json) {
            questions = new List<QuestionData>();
            questionTypes = new Dictionary<string, string>()
            {
                {"CHOICE", "选择题"},
                {"COMPLETION", "填空题"},
                {"programTotal", "编程题"},
                {"SCALE", "量表题"}
            };

            answeredCount = (int)json.ReadInt("answeredCount");
            totalCount = (int)json.ReadInt("totalCount");
            hasSubmitted = json.ReadBool("hasSubmitted");

            if(json.ContainsKey("questionTypeData") && json["questionTypeData"] != null)
            {
                var questionTypeData = json["questionTypeData"];

                // Keys outside the four mapped ones are skipped, so a new type from the server
                // produces no entry until it is added above. isProgram is true for programTotal
                // and SCALE, that is, for anything but CHOICE and COMPLETION.
                foreach(var key in questionTypeData.Keys){
                    if(questionTypes.ContainsKey(key))
                    {
                        QuestionData q = new QuestionData();
                        q.isProgram = key != "CHOICE" && key != "COMPLETION";
                        q.FromJson(questionTypeData[key]);
                        // name comes from the mapping and is set after FromJson. type is read from
                        // the nested object itself, so it need not equal the outer key.
                        q.name = questionTypes[key];
                        questions.Add(q);
                    }
                }
            }
        }

        public struct QuestionData
        {
            public bool isProgram;
            // 题目类型
            public string type;
            // 题目类型名字
            public string name;

            // 已答题目数量
            public int hasAnswerCount;

            // 题目总数量
            public int typeTotalCount;

            public void FromJson(LitJson.JsonData json) {
                type = json.ReadString("type");
                hasAnswerCount = (int)json.ReadInt("hasAnswerCount");
                typeTotalCount = (int)json.ReadInt("typeTotalCount");
            }
            
        }
        
    }
}
#endregion
