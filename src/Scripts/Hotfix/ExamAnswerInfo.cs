/*
 * Holds an exam answer sheet and its per-question details, filled either from server JSON or from
 * the programming IDE's ExamMortonData. ExamAnswerInfo.Parse builds the ExamQuestionDetailInfo
 * array, stamps each entry's index with its position and tallies the correct and answered counts.
 * Each detail in turn parses its own ExamAnswerData entries. The query methods group, count and
 * filter the questions by type prefix, and the ToJson methods rebuild the nested answer structure.
 * questions must be parsed before any query method is called, since those methods read it
 * directly.
 */
using System.Collections.Generic;
using Type = System.Type;
using UnityEngine;
using VeryFS.Framework.App;
using Object = System.Object;
using VeryFS.Framework.Runtime;


#region Einstein Framework Define
namespace Scripts.Hotfix
{
    /// <summary>
    /// 题目的答案信息
    /// 其中 name 的结构为 username:answerid:levelid:leveltype:levelscore:recordid:costime
    /// 若为量规评价答案，则 name 结构变更为 username:answerid:levelid:leveltype:levelscore:recordid:costime:comment
    /// </summary>
    public struct ExamAnswerData
    {
        /// <summary>
        /// 答案类型
        /// </summary>
        public string type;

        /// <summary>
        /// 答案列表
        /// </summary>
        public string[] data;

        /// <summary>
        /// 由Json解析
        /// </summary>
        public void Parse(LitJson.JsonData json) {
            type = json.ReadString("type");

            var dataArr = json["data"];                                         //LitJson解析历史作答记录用的 ...远古代码
            // With no data array, data is left as it was, which for a freshly created struct is
            // null.
            if (dataArr == null)
                return;

            data = new string[dataArr.Count];
            for(int i = 0; i < dataArr.Count; i++) {
                // SCALE answers are objects, so they are kept as their JSON text; every other type
                // expects a plain string element.
                if(type == "SCALE") {
                    data[i] = dataArr[i].ToJson();
                } else {
                    data[i] = (string)dataArr[i];
                }
            }
        }

        /// <summary>
        /// 转Json
        /// </summary>
        /// <returns></returns>
        public LitJson.JsonData ToJson() {
            LitJson.JsonData json = new LitJson.JsonData();
            json["type"] = type;
            LitJson.JsonData dataArr = new LitJson.JsonData();
            // Setting the array type up front keeps data an array even when there are no answers.
            // SCALE entries, held as JSON text by Parse, are added back as string elements rather
            // than objects.
            dataArr.SetJsonType(LitJson.JsonType.Array);
            json["data"] = dataArr;

            foreach (var itemData in data)
            {
                dataArr.Add(itemData);
            }
            return json;
        }
    }


    /// <summary>
    /// 每一题的详细数据
    /// </summary>
    public struct ExamQuestionDetailInfo
    {
        /// <summary>
        /// 题目索引 (原始数据 questions[i] 里的 id 字段)
        /// </summary>
        public int id;

        /// <summary>
        /// Set by ExamAnswerInfo.Parse to the position in its questions array; never read from
        /// JSON.
        /// </summary>
        public int index; //  筛选后重新计算的顺序索引

        /// <summary>
        /// 题目类型
        /// </summary>
        public string type;

        /// <summary>
        /// 1为答对，0为答错
        /// </summary>
        public bool isRight;

        /// <summary>
        /// 编程题使用。历史作答了则为true，否则为false
        /// </summary>
        public bool isAnswered;

        /// <summary>
        /// 使用答案
        /// </summary>
        public ExamAnswerData[] answers;

        /// <summary>
        /// 由Json解析
        /// </summary>
        public void Parse(LitJson.JsonData data) {
            id = data.ReadInt("id");
            type = data.ReadString("type");
            // Only an isRight of exactly 1 counts as right.
            isRight = (data.ReadInt("isRight") == 1);
            isAnswered = data.ReadBool("answered", false);

            var jsonAnswerList = data["answer"];  //LitJson解析历史作答记录用的 ...远古代码
            answers = new ExamAnswerData[jsonAnswerList.Count];
            for(int i = 0; i < jsonAnswerList.Count; i++){
                ExamAnswerData d;
                d = new ExamAnswerData();
                d.Parse(jsonAnswerList[i]);
                answers[i] = d;
            }
        }

        // 由编程题ide作答输出
        public void Parse(Dravilix.Morton3D.Player.Question q)
        {
            // This overload leaves answers untouched, so for a fresh struct they stay null; index
            // is again set by the caller.
            id = q.id;
            type = q.attributes.GetStringValue("questionType");
            isRight = q.IsRight == 1;
            isAnswered = q.HasAnswer;
        }

        public bool IsCustomeQuestion() {
            // Matching is by prefix, so any type starting with CUSTOM, PYTHON or SCALE counts. The
            // ExamMortonData overload of ExamAnswerInfo.Parse uses this test to leave these
            // questions out of the score.
            return type.StartsWith("CUSTOM")
                || type.StartsWith("PYTHON")
                || type.StartsWith("SCALE");
        }


        /// <summary>
        /// 转Json
        /// </summary>
        /// <returns></returns>
        public LitJson.JsonData ToJson() {
            // Produces isRight as 1 or 0, a costSec of 0, and an answerList holding exactly one
            // item. That item repeats isRight and wraps every ExamAnswerData as JSON. Example: a
            // right question with two answers gives answerList [{isRight:1, answer:[a, b]}].
            LitJson.JsonData contentJson = new LitJson.JsonData();
            contentJson["isRight"] = (isRight ? 1 : 0);
            contentJson["costSec"] = (int)0;

            LitJson.JsonData answerArr = new LitJson.JsonData();
            answerArr.SetJsonType(LitJson.JsonType.Array);
            contentJson["answerList"] = answerArr;

            {
                LitJson.JsonData answerItem = new LitJson.JsonData();
                answerArr.Add(answerItem);
                answerItem["isRight"] = contentJson["isRight"];
                LitJson.JsonData answerData = new LitJson.JsonData();
                answerData.SetJsonType(LitJson.JsonType.Array);
                answerItem["answer"] = answerData;
                foreach(ExamAnswerData itemData in answers) {
                    answerData.Add(itemData.ToJson());
                }
            }

            return contentJson;
        }
    }

    public class ExamAnswerInfo
    {
        public int id = 0;// AnswerInfo.id
        public int userId = 0;
        public ExamQuestionDetailInfo[] questions;

        public int score = 0;
        public int costTime = 0;
        public int correctNum = 0; // 对题数量
        public int replyNum = 0; // 已作答的数量
        /// <summary>
        /// Counts questions that are not custom, Python or scale. Only the ExamMortonData overload
        /// fills it, and it is the divisor for that overload's score.
        /// </summary>
        public int notIDEQuestionNum;
        /// <summary>
        /// Takes score and costTime as sent rather than computing them. correctNum and replyNum are
        /// added to, not reset, so parsing twice into one instance doubles the tallies.
        /// </summary>
        public void Parse(LitJson.JsonData data) {
            id = data.ReadInt("id");
            userId = data.ReadInt("userId");
            score = data.ReadInt("score");
            costTime = data.ReadInt("costTime");
            var jsonQuestionDetails = data["questionDetails"]; // LitJson解析历史作答记录用的 ...远古代码
            // Without questionDetails, questions keeps its prior value and the counters stay as
            // they were.
            if (jsonQuestionDetails == null)
                return;

            questions = new ExamQuestionDetailInfo[jsonQuestionDetails.Count];
            for(int i = 0; i < jsonQuestionDetails.Count; i++){
                ExamQuestionDetailInfo d;
                d = new ExamQuestionDetailInfo();
                d.Parse(jsonQuestionDetails[i]);
                d.index = i;
                questions[i] = d;
                correctNum += d.isRight ? 1 : 0;
                replyNum += d.isAnswered ? 1 : 0;
            }
        }

        // 由 编程题ide 输出
        public void Parse(ExamMortonData data)
        {
            // Every question counts toward replyNum, but only non-custom ones count toward
            // correctNum and the score. The score is the rounded-up percentage of those answered
            // right. Example: 7 such questions with 3 right give ceil(300 / 7) = ceil(42.86) = 43.
            questions = new ExamQuestionDetailInfo[data.Questions.Count];
            for (var i = 0; i < data.Questions.Count; i++)
            {
                var d = new ExamQuestionDetailInfo();
                d.Parse(data.Questions[i]);
                d.index = i;
                questions[i] = d;
                replyNum += d.isAnswered ? 1 : 0;
                if (!d.IsCustomeQuestion())
                {
                    notIDEQuestionNum += 1;
                    correctNum += d.isRight ? 1 : 0;
                }
            }
            if (notIDEQuestionNum > 0)
            {
                score = Mathf.CeilToInt((correctNum * 100f) / notIDEQuestionNum);
            }
            else
            {
                // With no scorable questions, such as a paper of only programming or scale items,
                // score is 0.
                score = 0;
            }

        }

        /// <summary>
        /// 获取正确数量
        /// </summary>
        /// <returns></returns>
        public int GetCorrectNum() {
            return correctNum;
        }

        /// <summary>
        /// 获取回答过的数量
        /// </summary>
        /// <returns></returns>
        public int GetReplyNum(){
            return replyNum;
        }

        /// <summary>
        /// 获取总数量
        /// </summary>
        /// <returns></returns>
        public int GetTotalNum(){
            return questions.Length;
        }


        /// <summary>
        /// 正确率
        /// </summary>
        /// <returns></returns>
        public float GetCorrectRate(){
            // Returns score unchanged as the rate. On the ExamMortonData path that is a 0 to 100
            // percentage; otherwise it is the server's score.
            return score;
        }

        /// <summary>
        /// 换算耗时
        /// </summary>
        /// <returns></returns>
        public int GetCostTime(){
            return costTime;
        }

        /// <summary>
        /// 换算耗时字符串
        /// </summary>
        /// <returns></returns>
        public string GetCostTimeStr(){
            string returnStr = "";
            int hour = 0;
            int min = 0;
            float sec = 0;
            // costTime is in milliseconds; the integer division drops partial seconds before the
            // float conversion.
            sec = costTime / 1000; //毫秒转为秒
            if(sec > 60){
                // Minutes round up, and only once seconds exceed 60. Example: 125000 ms gives 125
                // s and ceil(2.08) = 3 minutes. 3700000 ms gives 3700 s and 62 minutes, which then
                // becomes 1 hour 2 minutes.
                min = Mathf.CeilToInt(sec / 60);
                sec = sec % 60;
            }
            if(min > 60){
                hour = Mathf.FloorToInt(min / 60);
                min = min % 60;
            }
            if(hour > 0)
                return string.Format("{0}小时{1}分钟", hour, min);
            else if(min > 0)
                return string.Format("{0}分钟", min);
            // Reached when the time is at most 60 seconds, so short attempts show one minute.
            return "1分钟";
        }

        /// <summary>
        /// 返回分类后的题目列表，数量为0的分类不返回
        /// </summary>
        /// <param name="names"></param>
        /// <returns></returns>
        public List<List<ExamQuestionDetailInfo>> GetQuestionList(out List<string> names){
            // Groups in a fixed order: choice, scale, completion, then custom followed by Python
            // in one programming group. names stays parallel to the returned list. Questions whose
            // type matches none of these prefixes are left out.
            names = new List<string>();
            List<List<ExamQuestionDetailInfo>> list = new List<List<ExamQuestionDetailInfo>>();
            var choiceList = GetQuestionListByType("CHOICE");
            var scaleList = GetQuestionListByType("SCALE");
            var fillList = GetQuestionListByType("COMPLETION");
            var pyList = GetQuestionListByType("CUSTOM");
            var pyPyList = GetQuestionListByType("PYTHON");

            pyList.AddRange(pyPyList);

            if (choiceList.Count > 0){
                list.Add(choiceList);
                names.Add("选择题");
            }
            
            if (scaleList.Count > 0) {
                list.Add(scaleList);
                names.Add("量表题");
            }
            
            if (fillList.Count > 0){
                list.Add(fillList);
                names.Add("填空题");
            }
            if (pyList.Count > 0){
                list.Add(pyList);
                names.Add("编程题");
            }
            return list;
        }

        /// <summary>
        /// 通过type类型返回题目列表
        /// </summary>
        /// <returns></returns>
        public List<ExamQuestionDetailInfo> GetQuestionListByType(string type){
            List<ExamQuestionDetailInfo> list = new List<ExamQuestionDetailInfo>();
            for(int i = 0; i < questions.Length; i++){
                // StartsWith matches prefixes, so any type beginning with the given text is
                // included.
                if(questions[i].type.StartsWith(type)){
                    list.Add(questions[i]);
                }
            }
            return list;
        }

        /// <summary>
        /// 试卷中只有编程题
        /// </summary>
        public bool IsOnlyProgramming()
        {
            // Returns true for an empty questions array. Scale questions count as non-programming
            // here, even though IsCustomeQuestion groups them with custom and Python.
            bool result = true;
            for (int i = 0; i < questions.Length; i++)
            {
                if (!(questions[i].type.StartsWith("CUSTOM") || questions[i].type.StartsWith("PYTHON")))
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        public bool IsHasProgramming()
        {
            // Returns false for an empty array and stops at the first custom or Python question.
            bool result = false;
            for (int i = 0; i < questions.Length; i++)
            {
                if ((questions[i].type.StartsWith("CUSTOM") || questions[i].type.StartsWith("PYTHON")))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
    }
}
#endregion
