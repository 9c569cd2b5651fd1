/*
 * Holds one video's total and watched lengths in milliseconds, identified by a node ID and a video
 * ID, and converts to and from LitJson data. ChapterVideoDuration stores these records keyed by
 * NodeId and VideoId and serializes them through these two methods.
 */
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 视频时长记录
    /// </summary>
    [System.Serializable]
    public class VideoDuration
    {
        /// <summary>
        /// 视频序号
        /// </summary>
        public int VideoId { get; set; }
        
        /// <summary>
        /// 环节ID
        /// </summary>
        public int NodeId { get; set; }
        
        /// <summary>
        /// 视频总时长（毫秒）
        /// </summary>
        public long TotalDurationMs { get; set; }
        
        /// <summary>
        /// 观看时长（毫秒）
        /// </summary>
        public long WatchedDurationMs { get; set; }

        public VideoDuration()
        {
            VideoId = 0;
            NodeId = 0;
            TotalDurationMs = 0;
            WatchedDurationMs = 0;
        }

        /// <summary>
        /// nodeId comes before videoId here, the reverse of the property order above, and no range
        /// is enforced between the two durations.
        /// </summary>
        public VideoDuration(int nodeId, int videoId, long totalDurationMs, long watchedDurationMs)
        {
            NodeId = nodeId;
            VideoId = videoId;
            TotalDurationMs = totalDurationMs;
            WatchedDurationMs = watchedDurationMs;
        }

        public JsonData ToJson()
        {
            JsonData jsonData = new JsonData();
            jsonData["VideoId"] = VideoId;
            jsonData["NodeId"] = NodeId;
            jsonData["TotalDurationMs"] = TotalDurationMs;
            jsonData["WatchedDurationMs"] = WatchedDurationMs;
            return jsonData;
        }

        public static VideoDuration FromJson(JsonData jsonData)
        {
            if (jsonData == null) return null;
            
            VideoDuration record = new VideoDuration();
            
            // Each key is read only when present, otherwise the constructor's 0 stays; the casts
            // expect the int and long types that ToJson wrote.
            if (jsonData.ContainsKey("VideoId")) record.VideoId = (int)jsonData["VideoId"];
            if (jsonData.ContainsKey("NodeId")) record.NodeId = (int)jsonData["NodeId"];
            if (jsonData.ContainsKey("TotalDurationMs")) record.TotalDurationMs = (long)jsonData["TotalDurationMs"];
            if (jsonData.ContainsKey("WatchedDurationMs")) record.WatchedDurationMs = (long)jsonData["WatchedDurationMs"];
            
            return record;
        }
    }
}
