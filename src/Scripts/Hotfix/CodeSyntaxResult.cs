using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// What <see cref="CodeSyntaxProxy.PraseSyntax"/> finds in a piece of code: its non-blank
    /// lines and how often each keyword of interest occurs.
    /// </summary>
    public class CodeSyntaxResult
    {
        public int lineCount;
        public Dictionary<string, int> keywordCounts = new Dictionary<string, int>();

        public string ToJson()
        {
            JsonData json = new JsonData();
            json["lineCount"] = lineCount;
            JsonData keywords = new JsonData();
            keywords.SetJsonType(JsonType.Object);
            foreach (KeyValuePair<string, int> pair in keywordCounts)
            {
                keywords[pair.Key] = pair.Value;
            }
            json["keywords"] = keywords;
            return json.ToJson();
        }
    }
}
