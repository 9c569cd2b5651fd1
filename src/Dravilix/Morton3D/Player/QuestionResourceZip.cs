/*
 * Holds the URL, MD5, size and creation time of a question's resource zip, filled from config by
 * FromJson.
 */
using Dravilix.Morton3D.Player.Config;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// 原始题Json
    /// </summary>
    public class QuestionResourceZip
    {
        public long createTimeStamp;
        public string zipMd5;
        public long zipSize;
        public string zipUrl;

        /// <summary>
        /// 从配置文件初始化
        /// </summary>
        /// <param name="json"></param>
        public void FromJson(IConfig json)
        {
            createTimeStamp = json.ReadLong("createTimeStamp", 0);
            zipMd5 = json.ReadString("zipMd5", "");
            // zipSize is read as an int, so the long field only gets values within int range.
            // Missing keys give 0 or "".
            zipSize = json.ReadInt("zipSize", 0);
            zipUrl = json.ReadString("zipUrl", "");
        }
    }
}
