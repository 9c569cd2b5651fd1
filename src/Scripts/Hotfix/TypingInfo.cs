/*
 * Holds a status code from JSON, using 2 when the object or key is missing.
 */
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class TypingInfo
    {
        public int status = 2;
        public void FromJson(JsonData json)
        {
            status = json == null ? 2 : json.ReadInt("status", 2);
        }
    }
}
