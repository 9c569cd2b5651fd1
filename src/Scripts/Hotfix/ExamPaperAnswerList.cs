/*
 * Holds a paper's best score and whether it has an answer, both read from JSON by FromJson, which
 * overwrites them.
 */
using Type = System.Type;
using VeryFS.Framework.App;
using Object = System.Object;
using VeryFS.Framework.Runtime;


#region Einstein Framework Define
namespace Scripts.Hotfix
{
    public struct ExamPaperAnswerList
    {
        public int bestScore;
        public bool hasAnswer;

        public void FromJson(LitJson.JsonData json) {
            bestScore = (int)json.ReadInt("bestScore");
            hasAnswer = json.ReadBool("hasAnswer");
        }
    }
}
#endregion
