using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The checks a hardware project's reg.json asks for before its code runs: a tip for each
    /// pattern the code matches (regBeforePlayY) and for each it fails to match (regBeforePlayN).
    /// </summary>
    public class RegConfig
    {
        public List<CodeCommonRegItem> regBeforePlayY;
        public List<CodeCommonRegItem> regBeforePlayN;

        /// <summary>
        /// Reads both lists from the parsed reg.json; a missing list stays null and an entry's
        /// missing regExp or tip stays null.
        /// </summary>
        public static RegConfig FromJson(JsonData json)
        {
            var config = new RegConfig();
            if (json == null || !json.IsObject)
                return config;
            config.regBeforePlayY = ReadItems(json, "regBeforePlayY");
            config.regBeforePlayN = ReadItems(json, "regBeforePlayN");
            return config;
        }

        private static List<CodeCommonRegItem> ReadItems(JsonData json, string key)
        {
            if (!json.ContainsKey(key) || json[key] == null || !json[key].IsArray)
                return null;
            var items = new List<CodeCommonRegItem>();
            foreach (JsonData entry in json[key])
            {
                items.Add(new CodeCommonRegItem
                {
                    regExp = entry.ContainsKey("regExp") ? entry["regExp"]?.ToString() : null,
                    tip = entry.ContainsKey("tip") ? entry["tip"]?.ToString() : null,
                });
            }
            return items;
        }
    }
}
