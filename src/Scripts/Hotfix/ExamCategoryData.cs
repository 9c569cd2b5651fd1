/*
 * Holds one subject's id, name and exam paper types, read from JSON. Parse overwrites all three
 * fields on every call.
 */
using Type = System.Type;
using VeryFS.Framework.App;
using Object = System.Object;
using VeryFS.Framework.Runtime;


#region Einstein Framework Define
namespace Scripts.Hotfix
{
    public struct ExamCategoryData
    {
        public int subjectId;
        public string subjectName;

        public string[] paperTypes;

        public void Parse(LitJson.JsonData data){
            subjectId = (int)data.ReadInt("subjectId");
            subjectName = (string)data.ReadString("subjectName");
            // A missing examPaperTypes key yields an empty array rather than null; each element is
            // stored through ToString.
            if(data.ContainsKey("examPaperTypes")){
                var examPaperTypes = data["examPaperTypes"];
                paperTypes = new string[examPaperTypes.Count];
                for(int i = 0; i < examPaperTypes.Count; i++){
                    paperTypes[i] = examPaperTypes[i].ToString();
                }
            } else {
                paperTypes = new string[0];
            }
        }
    }
}
#endregion
