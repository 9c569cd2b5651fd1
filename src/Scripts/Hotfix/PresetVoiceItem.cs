/*
 * Holds one preset voice record read from a LitJson object. The constructor copies each known key
 * into the matching field, and an absent key leaves its field at the type default (0, or null for
 * voice), so a partial JSON object still yields an instance.
 */
using LitJson;

namespace Scripts.Hotfix
{
    public class PresetVoiceItem
    {
        public int id; // ID
        public int teacherId; // 教师ID
        public int unitId; // 课ID
        public int chapterId; // 节ID
        public int offsetTime; // 偏移时间
        public string voice; // 语音URL
        public int expire; // 是否过期
        public int deleted; // 是否删除
        public long expireTime; // 过期时间
        
        public PresetVoiceItem(JsonData jsonData)
        {
            if (jsonData.ContainsKey("id")) id = (int)jsonData["id"];
            if (jsonData.ContainsKey("teacherId")) teacherId = (int)jsonData["teacherId"];
            if (jsonData.ContainsKey("unitId")) unitId = (int)jsonData["unitId"];
            if (jsonData.ContainsKey("chapterId")) chapterId = (int)jsonData["chapterId"];
            if (jsonData.ContainsKey("offsetTime")) offsetTime = (int)jsonData["offsetTime"];
            if (jsonData.ContainsKey("expire")) expire = (int)jsonData["expire"];
            if (jsonData.ContainsKey("deleted")) deleted = (int)jsonData["deleted"];
            if (jsonData.ContainsKey("voice")) voice = (string)jsonData["voice"];
            // expireTime is read as a long, while every other numeric key is cast to int.
            if (jsonData.ContainsKey("expireTime")) expireTime = (long)jsonData["expireTime"];
            
        }
    }
}
