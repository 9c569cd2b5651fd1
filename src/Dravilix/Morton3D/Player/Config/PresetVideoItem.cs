/*
 * Holds one preset video record parsed from JSON, with helpers for its read state and whether it
 * is still valid.
 */
using Scripts.Hotfix;
using VeryFS.Framework.Runtime;

namespace Dravilix.Morton3D.Player.Config
{
    public class PresetVideoItem
    {
        public int id;
        public int teacherId;
        public int unitId;
        public int chapterId;
        /// <summary> 视频进度 </summary>
        public int offsetTime;
        public long expire;
        public int deleted;
        public string video;
        public long expireTime;
        public int displayType;
        /// <summary> 是否已读标记（1-已读 0-未读）</summary>
        public int readStatus;
        public string localVideoUrl;
        /// <summary>
        /// Any readStatus other than 1 reads as unread, and the setter writes only 1 or 0.
        /// </summary>
        public bool IsRead
        {
            get { return readStatus == 1; }
            set
            {
                readStatus = value ? 1 : 0;
            }
        }
        /// <summary>
        /// Valid only when deleted is 0 and the current timestamp in seconds has not passed
        /// expireTime; the expire field plays no part.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (this.deleted != 0) return false;
                if (TimeUtil.GetTimestampSecond() > this.expireTime)
                {
                    //过期时间校验
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Each explicit cast needs its key to be present with a JSON type the cast accepts, or
        /// Parse throws. localVideoUrl is not set here.
        /// </summary>
        public void Parse(LitJson.JsonData json)
        {
            this.id = (int)json["id"];
            this.teacherId = (int)json["teacherId"];
            this.unitId = (int)json["unitId"];
            this.chapterId = (int)json["chapterId"];
            this.offsetTime = (int)json["offsetTime"];
            this.expire = (long)json["expire"];
            this.deleted = (int)json["deleted"];
            this.video = (string)json["video"];
            this.expireTime = (long)json["expireTime"];
            this.displayType = (int)json["displayType"];
            this.readStatus = (int) json["readStatus"];
        }
    }
}
