/*
 * Holds the chapter the lesson is in and copies all six fields into a LitJson object, each under a
 * key equal to its field name.
 */
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 上课所在章节信息
    /// </summary>
    public class ChapterInfo
    {
        public long chapterEnterTime;
        public int chapterId;
        public string itemType;
        public int splitIndex;
        public int chapterSequence;
        public string chapterName;

        public JsonData ToJsonData()
        {
            var jsonData = new JsonData();
            jsonData["chapterEnterTime"] = chapterEnterTime;
            jsonData["chapterId"] = chapterId;
            jsonData["itemType"] = itemType;
            jsonData["splitIndex"] = splitIndex;
            jsonData["chapterSequence"] = chapterSequence;
            jsonData["chapterName"] = chapterName;
            return jsonData;
        }
    }
}
