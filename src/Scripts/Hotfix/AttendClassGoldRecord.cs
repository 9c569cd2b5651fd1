/*
 * Holds one gold amount with its unit ID and a millisecond Unix timestamp, and converts it to and
 * from a LitJson object with the keys goldAmount, timestamp, unitId and a derived time string.
 * FromJson reads back only the three stored fields, so time is there for reading and is rebuilt
 * from timestamp on each access.
 */
using System;
using System.Linq;
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 上课计算板金币记录
    /// </summary>
    public class AttendClassGoldRecord
    {
        /// <summary>
        /// 存储的金币数量
        /// </summary>
        public int GoldAmount { get; set; }
        
        /// <summary>
        /// 时间戳（毫秒）
        /// </summary>
        public long Timestamp { get; set; }
        
        /// <summary>
        /// 关联的单元ID
        /// </summary>
        public int UnitId { get; set; }
        
        /// <summary>
        /// 时间字符串 (yyyy-MM-dd HH:mm:ss)
        /// </summary>
        public string Time
        {
            get
            {
                // A zero or negative timestamp counts as unset and gives an empty string instead
                // of a formatted time.
                if (Timestamp <= 0)
                    return string.Empty;
                
                DateTime dateTime = DateTimeOffset.FromUnixTimeMilliseconds(Timestamp).UtcDateTime;
                // The UTC instant is shown in the device's local zone, so the same Timestamp gives
                // different strings on devices in different zones.
                DateTime localTime = TimeZoneInfo.ConvertTimeFromUtc(dateTime, TimeZoneInfo.Local);
                return localTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        public AttendClassGoldRecord() { }

        public AttendClassGoldRecord(int goldAmount, long timestamp, int unitId)
        {
            GoldAmount = goldAmount;
            Timestamp = timestamp;
            UnitId = unitId;
        }

        /// <summary>
        /// 转换为JsonData
        /// </summary>
        public JsonData ToJson()
        {
            JsonData jsonData = new JsonData();
            jsonData["goldAmount"] = GoldAmount;
            jsonData["timestamp"] = Timestamp;
            jsonData["unitId"] = UnitId;
            jsonData["time"] = Time; // 也添加可读时间
            return jsonData;
        }

        /// <summary>
        /// 从JsonData创建AttendClassGoldRecord
        /// </summary>
        public static AttendClassGoldRecord FromJson(JsonData jsonData)
        {
            if (jsonData == null) return null;
            
            AttendClassGoldRecord goldRecord = new AttendClassGoldRecord();
            
            // Each field is set only when its key is present; a missing key leaves the 0 from the
            // parameterless constructor.
            if (jsonData.Keys.Contains("goldAmount")) goldRecord.GoldAmount = jsonData.ReadInt("goldAmount", 0);
            if (jsonData.Keys.Contains("timestamp")) goldRecord.Timestamp = jsonData.ReadLong("timestamp", 0L);
            if (jsonData.Keys.Contains("unitId")) goldRecord.UnitId = jsonData.ReadInt("unitId", 0);
            
            return goldRecord;
        }
    }
}
