/*
 * Describes one lesson unit as read from LitJson: display text and file links, counts, type codes,
 * flags and coin limits. FromJson reads each plain field with a default for a missing key, while
 * the nested unitShowName and itemCount are touched only when their keys exist. ToJson writes a
 * flat object of the scalar fields from avatar through unitType.
 */
using VeryFS.Framework.App;
using LitJson;

namespace Scripts.Hotfix
{
    public class ItemCount
    {
        public int fixedCoins = 0;
        public int maxPathCoins = 0;

        public void FromJson(JsonData json)
        {
            // A null object leaves both counts at their current values instead of resetting them
            // to zero.
            if (json == null)
            {
                return;
            }

            fixedCoins = json.ReadInt("fixedCoins", 0);
            maxPathCoins = json.ReadInt("maxPathCoins", 0);
        }
    }

    public class LessonUnitInfo
    {
        public string avatar = "";
        public string description = "";
        public bool hasHomework = false;
        public int homeworkCnt = 0;
        public bool isHardWare = false;
        public bool isMorton = false;
        public string knowledge = "";
        public int learningChapterCnt = 0;
        public string lockedDesc = "";
        public string mobilePdf = "";
        public string name = "";
        public int officialIde = 0;
        public string pdf = "";
        public int totalChapter = 0;
        public string unitContentType = "";
        public int unitId = 0;
        public int unitType = 0;
        public UnitShowName unitShowName;
        public int unitShowType = 0;
        public bool isLive = false;
        /// <summary>
        /// Created up front so that FromJson fills this instance in place rather than allocating a
        /// new one.
        /// </summary>
        public ItemCount itemCount = new ItemCount();
        public int unitContentSubjectIdTag = 0;
        public bool liveStreamChapterIgnore = false;
        public void FromJson(JsonData json)
        {
            avatar = json.ReadString("avatar", "");
            description = json.ReadString("description", "");
            hasHomework = json.ReadBool("hasHomework", false);
            homeworkCnt = json.ReadInt("homeworkCnt", 0);
            isHardWare = json.ReadBool("isHardWare", false);
            isMorton = json.ReadBool("isMorton", false);
            knowledge = json.ReadString("knowledge", "");
            learningChapterCnt = json.ReadInt("learningChapterCnt", 0);
            lockedDesc = json.ReadString("lockedDesc", "");
            mobilePdf = json.ReadString("mobilePdf", "");
            name = json.ReadString("name", "");
            officialIde = json.ReadInt("officialIde", 0);
            pdf = json.ReadString("pdf", "");
            totalChapter = json.ReadInt("totalChapter", 0);
            unitContentType = json.ReadString("unitContentType", "");
            unitId = json.ReadInt("unitId", 0);
            unitType = json.ReadInt("unitType", 0);
            // Read only when the key exists with a non-null value. Otherwise the previous value
            // stays, so a reused instance can carry over an old tag.
            if (json.ContainsKey("unitContentSubjectIdTag")&&json["unitContentSubjectIdTag"]!=null)
            {
                unitContentSubjectIdTag = json.ReadInt("unitContentSubjectIdTag", 0);
            }
            // Without the key, unitShowName keeps whatever it held before; with the key, the
            // result of UnitShowName.TryParse is stored as returned.
            if (json.ContainsKey("unitShowName"))
            {
                unitShowName =UnitShowName.TryParse(json["unitShowName"]);                   
            }
            liveStreamChapterIgnore = json.ReadBool("liveStreamChapterIgnore", false);
            unitShowType = json.ReadInt("unitShowType", 0);
            isLive = json.ReadBool("isLive", false);

            // The nested coin counts are parsed into the existing itemCount object, and a null
            // value there is absorbed by ItemCount's own guard.
            if (json.ContainsKey("itemCount"))
            {
                itemCount.FromJson(json["itemCount"]);
            }
        }

        /// <summary>
        /// The resulting object has only the keys written below. Reading it back with FromJson
        /// restores those fields and resets the rest to their defaults, except the tag,
        /// unitShowName and itemCount, which keep their values.
        /// </summary>
        public JsonData ToJson()
        {
            JsonData json = new JsonData();

            json["avatar"] = avatar;
            json["description"] = description;
            json["hasHomework"] = hasHomework;
            json["homeworkCnt"] = homeworkCnt;
            json["isHardWare"] = isHardWare;
            json["isMorton"] = isMorton;
            json["knowledge"] = knowledge;
            json["learningChapterCnt"] = learningChapterCnt;
            json["lockedDesc"] = lockedDesc;
            json["mobilePdf"] = mobilePdf;
            json["name"] = name;
            json["officialIde"] = officialIde;
            json["pdf"] = pdf;
            json["totalChapter"] = totalChapter;
            json["unitContentType"] = unitContentType;
            json["unitId"] = unitId;
            json["unitType"] = unitType;

            return json;
        }
    }
}
