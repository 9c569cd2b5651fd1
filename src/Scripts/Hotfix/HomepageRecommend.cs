/*
 * Parses a recommended course from JSON, including its unit data and an optional preUnit record,
 * and writes part of it back out. HomepageRecommend is also the base of HomepageMissedCourse, so
 * makeup courses parse the same way.
 */
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class PreUnit
    {
        public long userId;
        public int templateId;
        public int classId;
        public int subjectId;
        public int unitId;
        public long courseTime;
        public int categoryId;
        public int unitSeq;
        public int levelSeq;
        public int levelId;
        public int courseLevel;

        public void FromJson(JsonData json)
        {
            userId = json.ReadLong("userId");
            templateId = json.ReadInt("templateId");
            classId = json.ReadInt("classId");
            subjectId = json.ReadInt("subjectId");
            unitId = json.ReadInt("unitId");
            // courseTime is a long field and is read with ReadLong here.
            courseTime = json.ReadLong("courseTime");
            // The JSON key is courseCategoryId, not categoryId.
            categoryId = json.ReadInt("courseCategoryId");
            unitSeq = json.ReadInt("unitSeq");
            levelSeq = json.ReadInt("levelSeq");
            levelId = json.ReadInt("levelId");
            courseLevel = json.ReadInt("courseLevel");
        }
    }

    public class HomepageRecommend : Model
    {
        public string name;
        public string avatar;
        public string description;
        public int id;
        public int level;
        public string comments;
        public int grade;
        public int courseId;
        public int userId;

        public LessonLevelUnitData unitData = new LessonLevelUnitData();
        public PreUnit preUnit;
        public bool existCourses;
        public bool existRecommend;

        public void FromJson(JsonData json)
        {
            // existRecommend records whether any data came; on null input every other field keeps
            // its previous value.
            existRecommend = json != null;
            if (json != null)
            {
                name = json.ReadString("name");
                avatar = json.ReadString("avatar");
                description = json.ReadString("description");
                id = json.ReadInt("id");
                level = json.ReadInt("level");
                comments = json.ReadString("comments");
                grade = json.ReadInt("grade");
                courseId = json.ReadInt("courseId");
                userId = json.ReadInt("userId");

                if (json.ContainsKey("unitData"))
                {
                    unitData.FromJson(json["unitData"]);
                    // templateCourseGroup and templateLabel are read from the outer object, not
                    // from unitData, and only when unitData is present.
                    unitData.templateCourseGroup = json.ReadInt("templateCourseGroup");
                    unitData.templateLabel = json.ReadString("templateLabel");
                }

                // Resetting first means a response without preUnit does not keep the previous one.
                preUnit = null;
                if (json.ContainsKey("preUnit"))
                {
                    preUnit = new PreUnit();
                    preUnit.FromJson(json["preUnit"]);
                }
            }
        }

        public JsonData ToJson()
        {
            // Writes only part of the state. id, preUnit and both exist flags are left out, so
            // reading this output back through FromJson gives a zero id and a null preUnit.
            var json = new JsonData();
            json["name"] = name;
            json["avatar"] = avatar;
            json["description"] = description;
            json["level"] = level;
            json["comments"] = comments;
            json["grade"] = grade;
            json["courseId"] = courseId;
            json["userId"] = userId;
            json["unitData"] = unitData.ToJson();
            return json;
        }
    }
}
