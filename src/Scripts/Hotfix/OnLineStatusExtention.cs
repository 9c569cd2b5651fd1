using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// What the online-status report says about the lesson being attended: the class, course and
    /// unit with their sequence numbers, the app, and the chapter the pupil is in.
    /// </summary>
    public class OnLineStatusExtention
    {
        public int classId;
        public int course;
        public int courseSequence;
        public int status;
        public int unit;
        public int unitSequence;
        public ClientInfo clientInfo;
        public ChapterInfo[] chapterInfos;

        /// <summary>
        /// A LitJson object whose keys are the field names; the app and chapters are written only
        /// when set.
        /// </summary>
        public JsonData ToJsonData()
        {
            var jsonData = new JsonData();
            jsonData["classId"] = classId;
            jsonData["course"] = course;
            jsonData["courseSequence"] = courseSequence;
            jsonData["status"] = status;
            jsonData["unit"] = unit;
            jsonData["unitSequence"] = unitSequence;
            if (clientInfo != null)
            {
                jsonData["clientInfo"] = clientInfo.ToJsonData();
            }
            if (chapterInfos != null)
            {
                var chapters = new JsonData();
                chapters.SetJsonType(JsonType.Array);
                foreach (ChapterInfo chapter in chapterInfos)
                {
                    chapters.Add(chapter.ToJsonData());
                }
                jsonData["chapterInfos"] = chapters;
            }
            return jsonData;
        }
    }
}
