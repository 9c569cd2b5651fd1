/*
 * Holds one highlight entry's title, gold reward, completion count, type, unit and level, and
 * turns them into a JSON object string with LitJson.
 */
using LitJson;

namespace Scripts.Hotfix
{
    public class HighLightItemData
    {
        public string title;
        public int goldNum;    //奖励金币数量
        public int num;         //完成数量
        public HighLightType highLightType;
        public HighLightUnit highLightUnit;
        public int level;

        public HighLightItemData() { }
        /// <summary>
        /// Leaves highLightType, highLightUnit and level at their default values; highLightNum is
        /// stored in num.
        /// </summary>
        public HighLightItemData( string title, int goldNum, int highLightNum )
        {
            this.title = title;
            this.goldNum = goldNum;
            this.num = highLightNum;
        }

        public string ToJsonString()
        {
            JsonData data = new JsonData();
            data["title"] = this.title;
            data["goldNum"] = this.goldNum;
            data["num"] = this.num;
            // Both enums are written by name through ToString, so the JSON holds strings rather
            // than numbers.
            data["highLightType"] = this.highLightType.ToString();
            data["highLightUnit"] = highLightUnit.ToString();
            data["level"] = level;
            return data.ToJson();
        }
    }
}
