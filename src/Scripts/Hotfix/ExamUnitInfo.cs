using Type = System.Type;
using VeryFS.Framework.App;
using Object = System.Object;
using VeryFS.Framework.Runtime;


#region Einstein Framework Define
namespace Scripts.Hotfix
{
    /// <summary>
    /// 试卷的数据
    /// </summary>
    public struct ExamUnitInfo
    {
        /// <summary>
        /// 试卷ID
        /// </summary>
        public int unitId;

        /// <summary>
        /// 试卷名字
        /// </summary>
        public string name;

        ///<summary>
        ///类型(课程/试卷/作业/...)1-课程 2-试卷 3-作业 4-有探视频 5-说课视频
        ///</summary>
        public int unitType;

        /// <summary>
        /// 试卷类型
        /// </summary>
        public string unitContentType;

        
        /// <summary>
        /// 动态解析的试卷类型   
        /// NORMAL，
        /// EXAM
        /// </summary>
        public bool isMorton;

        /// <summary>
        /// 学科ID
        /// </summary>
        public int subjectId;

        /// <summary>
        /// 试卷难度 
        /// </summary>
        public int difficulty;

        /// <summary>
        /// 考卷类型
        /// </summary>
        public string examPaperType;

        /// <summary>
        /// 期中/期末 
        /// </summary>
        public int examSequence;

        /// <summary>
        /// 期中/期末 标识
        /// </summary>
        public string examPaperTypeTag;

        /// <summary>
        /// 是否有对应讲解
        /// </summary>
        public bool hasCorrect;

        /// <summary>
        /// 知识点
        /// </summary>
        public string[] examPaperKnowledge;

        /// <summary>
        /// 由Json生成
        /// </summary>
        public void FromJson(LitJson.JsonData json) {
            // All fields are overwritten, so a reused struct keeps nothing from the previous JSON.
            isMorton = json.ReadBool("isMorton");
            name = json.ReadString("name");
            
            unitContentType = json.ReadString("unitContentType");

            unitId    = json.ReadInt("unitId");
            unitType   = json.ReadInt("unitType");
            subjectId = json.ReadInt("subjectId");
            difficulty = json.ReadInt("difficulty");
            examPaperType = json.ReadString("examPaperType");
            examSequence = json.ReadInt("examSequence");
            examPaperTypeTag = json.ReadString("examPaperTypeTag");
            hasCorrect = json.ReadBool("hasCorrect");

            // Ends up empty and not null when the knowledge list is missing or null.
            examPaperKnowledge = new string[0];
            // Both the missing key and an explicit null are checked before Count is read.
            if(json.ContainsKey("examPaperKnowledge") &&  json["examPaperKnowledge"] != null){
                var arr = json["examPaperKnowledge"];
                examPaperKnowledge = new string[arr.Count];
                for(int i = 0; i < arr.Count; i++){
                    examPaperKnowledge[i] = arr[i].ToString();
                }
            } 
        }
    }

}
#endregion
