using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix.Proxies
{
    public partial class MortonLearningProxy
    {
        /// <summary>The name of the server environment the app runs against (empty: production).</summary>
        public static string EnvName = string.Empty;

        /// <summary>
        /// The name of a setting key for the running environment: the key itself in production,
        /// else the key, an underscore and the environment's name.
        /// </summary>
        public static string GetEnvString(string key)
        {
            return string.IsNullOrEmpty(EnvName) ? key : key + "_" + EnvName;
        }

        /// <summary>
        /// The entries of a draft (the server's array of drafts): with <paramref name="parseContent"/>
        /// each draft's "contentJson" text is read (an array gives each of its items, an object
        /// itself), else the drafts are given as they are. Drafts that cannot be read are skipped.
        /// </summary>
        public static List<JsonData> GetDraftJsonArr(JsonData draftData, bool parseContent)
        {
            List<JsonData> result = new List<JsonData>();
            if (draftData == null || !draftData.IsArray)
            {
                return result;
            }
            foreach (JsonData draft in draftData)
            {
                if (draft == null)
                {
                    continue;
                }
                if (!parseContent)
                {
                    result.Add(draft);
                    continue;
                }
                if (!draft.IsObject || !draft.ContainsKey("contentJson") || draft["contentJson"] == null || !draft["contentJson"].IsString)
                {
                    continue;
                }
                JsonData content;
                try
                {
                    content = JsonMapper.ToObject((string)draft["contentJson"]);
                }
                catch (JsonException)
                {
                    continue;
                }
                if (content == null)
                {
                    continue;
                }
                if (content.IsArray)
                {
                    foreach (JsonData item in content)
                    {
                        result.Add(item);
                    }
                }
                else
                {
                    result.Add(content);
                }
            }
            return result;
        }
    }
}
