/*
 * Tracks whether the learner ever went to the background or was idle, plus a running total of
 * learning seconds, and converts this to and from LitJson data. Callers add time through
 * AddLearningDurationSeconds, which only ever grows the total, while the two flags are set
 * directly.
 */
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 学习状态事件记录
    /// </summary>
    [System.Serializable]
    public class LearningEventRecord
    {
        /// <summary>
        /// 是否切换过后台
        /// </summary>
        public bool HasBackgroundEvent { get; set; }
        
        /// <summary>
        /// 是否发生过空闲状态
        /// </summary>
        public bool HasIdleEvent { get; set; }
        
        /// <summary>
        /// 总学习时长（秒）
        /// </summary>
        public float LearningDurationSeconds { get; set; }

        public LearningEventRecord()
        {
            HasBackgroundEvent = false;
            HasIdleEvent = false;
            LearningDurationSeconds = 0f;
        }

        public LearningEventRecord(bool hasBackgroundEvent, bool hasIdleEvent, float learningDurationSeconds)
        {
            HasBackgroundEvent = hasBackgroundEvent;
            HasIdleEvent = hasIdleEvent;
            LearningDurationSeconds = learningDurationSeconds;
        }

        public JsonData ToJson()
        {
            JsonData jsonData = new JsonData();
            jsonData["HasBackgroundEvent"] = HasBackgroundEvent;
            jsonData["HasIdleEvent"] = HasIdleEvent;
            // Stored as a double; FromJson reads it back into the float field.
            jsonData["LearningDurationSeconds"] = (double)LearningDurationSeconds;
            return jsonData;
        }

        public static LearningEventRecord FromJson(JsonData jsonData)
        {
            if (jsonData == null) return null;
            
            LearningEventRecord record = new LearningEventRecord();
            
            // The flags are read with explicit LitJson casts, and absent keys leave them false.
            if (jsonData.ContainsKey("HasBackgroundEvent")) record.HasBackgroundEvent = (bool)jsonData["HasBackgroundEvent"];
            if (jsonData.ContainsKey("HasIdleEvent")) record.HasIdleEvent = (bool)jsonData["HasIdleEvent"];
            if (jsonData.ContainsKey("LearningDurationSeconds")) record.LearningDurationSeconds = jsonData.ReadFloat("LearningDurationSeconds", 0f);
            
            return record;
        }

        public void AddLearningDurationSeconds(float secondsToAdd)
        {
            // Zero, negative and NaN amounts are ignored, so the total never decreases here; 12.5
            // plus 3 gives 15.5, while 12.5 plus -3 stays 12.5.
            if (secondsToAdd > 0)
            {
                LearningDurationSeconds += secondsToAdd;
            }
        }
    }
}
