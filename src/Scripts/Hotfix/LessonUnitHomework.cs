/*
 * Round-trips a unit's homework state, its committed and correct flags, between LitJson data and
 * fields; each flag defaults to false when its key is missing.
 */
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class LessonUnitHomework
    {
        public bool isCommitted = false;
        public bool isCorrect = false;
        public void FromJson(JsonData json)
        {
            isCommitted = json.ReadBool("isCommitted", false);
            isCorrect = json.ReadBool("isCorrect", false);
        }

        public JsonData ToJson()
        {
            JsonData json = new JsonData();
            json["isCommitted"] = isCommitted;
            json["isCorrect"] = isCorrect;
            return json;
        }        
    }
}
