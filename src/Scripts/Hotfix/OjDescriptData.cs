/*
 * Serialises a problem-description record to a JSON string with LitJson. The text fields become
 * top-level keys, and each OJSample becomes an object inside a "samples" array.
 */
using LitJson;

namespace Scripts.Hotfix
{
    public class OjDescriptData
    {
        public string description;
        public string input;
        public string output;
        public OJSample[] samples;
        public string timeAndMemory;
        public string tips;
        /// <summary>
        /// Each JSON key has the same name as its field. For example, timeAndMemory is written
        /// under "timeAndMemory", so anything that reads this JSON depends on these exact field
        /// names.
        /// </summary>
        public string ToJson()
        {
            JsonData jsonData = new JsonData();
            jsonData["description"] = description;
            jsonData["input"] = input;
            jsonData["output"] = output;
            jsonData["timeAndMemory"] = timeAndMemory;
            jsonData["tips"] = tips;


            // The node is typed as an array up front, so when samples is null or empty it is still
            // written as an empty array.
            JsonData sampleData = new JsonData();
            sampleData.SetJsonType(JsonType.Array);
            if (samples != null)
            {
                foreach (var item in samples)
                {
                    // Each sample gets its own fresh JsonData object with six keys. The int fields
                    // type and sampleType are written as JSON numbers, not strings.
                    JsonData sps = new JsonData();
                    sps["input"] = item.input;
                    sps["output"] = item.output;
                    sps["inurl"] = item.inurl;
                    sps["outurl"] = item.outurl;
                    sps["type"] = item.type;
                    sps["sampleType"] = item.sampleType;

                    sampleData.Add(sps);
                }
            }

            jsonData["samples"] = sampleData;

            return jsonData.ToJson();
        }
    }
    /// <summary>
    /// OJSample is a plain holder for one sample. Nothing here checks its values before they are
    /// serialised.
    /// </summary>
    public class OJSample
    {
        public string input;
        public string output;
        public string inurl;
        public string outurl;
        public int type;
        public int sampleType;
    }
}
