/*
 * Holds one key/value tag of a user. TryParse fills it from JSON, and User calls it for each entry
 * of its "tags" array. A failed cast is logged and returns false, and later fields keep their
 * defaults.
 */
using LitJson;

namespace Scripts.Hotfix
{
    public class UserTagsModel
    {
        public long id = 0;
        public string tagKey = "";
        public string tagValue = "";

        public UserTagsModel()
        {
        }

        public UserTagsModel(JsonData json)
        {
            TryParse(json);
        }

        public bool TryParse(JsonData json)
        {
            try
            {
                if (json.ContainsKey("id")) id = (long)json["id"];
                if (json.ContainsKey("tagKey")) tagKey = (string)json["tagKey"];
                if (json.ContainsKey("tagValue")) tagValue = (string)json["tagValue"];

                return true;
            }
            catch (System.Exception e)
            {
                HotLog.Error("TryParse UserTagsModel Exception: " + e);
            }

            return false;
        }
    }
}
