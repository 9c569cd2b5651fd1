/*
 * Describes a subject group and its course categories as parsed from JSON. LessonSubject.FromJson
 * builds an array of SubjectCCData groups, and each group parses its ccIds, optional direction
 * list and existsSubjectMap, which maps a subject id as text to course category ids. Queries match
 * subjects and categories against those maps, build a JSON map of category ids per subject, and
 * look up directions by index or id. LessonSubject also keeps a per-user homework click time in
 * PlayerPrefs and defines value equality over its name, subject ids and category ids.
 */
using System;
using System.Collections.Generic;
using VeryFS.Framework.App;
using LitJson;


namespace Scripts.Hotfix
{
	/// <summary>
	/// One direction entry, tying a course category id to a subject id; missing keys are read as 0
	/// or an empty name.
	/// </summary>
	public class SubjectCDDataDirection
	{
		public int courseCategoryId;
		public string name;
		public int subjectId;

        public void FromJson(JsonData json)
        {
            this.courseCategoryId = JsonDataExtension.ReadInt(json, "courseCategoryId", 0);
            this.name = JsonDataExtension.ReadString(json, "name", "");
            this.subjectId = JsonDataExtension.ReadInt(json, "subjectId", 0);
        }
    }

	public class SubjectCCData
	{
        /// <summary>
        /// 分类类型
        /// </summary>
        public enum Category
        {
            Normal = 0,
            Extend = 1,
            Activity = 3,
            
        }

        public int[] ccIds;
		public string ccName;
        public int categoryType;
		/// <summary>
		/// Neither sortOrder nor index is read from JSON; LessonSubject.FromJson sets both to the
		/// group's position in ccDatas.
		/// </summary>
		public int sortOrder;
		public int index;
		public SubjectCDDataDirection[] directionList;

        public Dictionary<string, int[]> existsSubjectMap = new Dictionary<string, int[]>();
        public SubjectStatistics statistics = new SubjectStatistics();

        public void FromJson(JsonData json)
        {
            // Requires a "ccIds" array whose elements are integers, since each one is cast
            // directly to int.
            var jsonDatas = json["ccIds"];
            this.ccIds = new int[jsonDatas.Count];
            for (int i = 0; i < jsonDatas.Count; i++)
            {
                this.ccIds[i] = (int)jsonDatas[i];
            }
            this.ccName = JsonDataExtension.ReadString(json, "ccName", "");
            this.categoryType = JsonDataExtension.ReadInt(json, "categoryType", 0);

            // When "directionList" is absent, directionList stays null and GetCCID,
            // GetCCDirectionIndex and GetDirectionFromCCId would then fail.
            if (json.ContainsKey("directionList"))
            {
                var directionListJsonDatas = json["directionList"];
                this.directionList = new SubjectCDDataDirection[directionListJsonDatas.Count];
                for (int i = 0; i < directionListJsonDatas.Count; i++)
                {
                    this.directionList[i] = new SubjectCDDataDirection();
                    this.directionList[i].FromJson(directionListJsonDatas[i]);
                }
            }

            // 解析 existsSubjectMap
            this.existsSubjectMap = new Dictionary<string, int[]>();
            if (json.ContainsKey("existsSubjectMap"))
            {
                var existsMap = json["existsSubjectMap"];
                foreach (var key in existsMap.Keys)
                {
                    var ccIdArray = existsMap[key];
                    int[] ccIds = new int[ccIdArray.Count];
                    for (int i = 0; i < ccIdArray.Count; i++)
                    {
                        ccIds[i] = (int)ccIdArray[i];
                    }
                    this.existsSubjectMap.Add(key, ccIds);
                }
            }
        }

        /// <summary>
        /// True only when this group's categoryType equals the argument (0 by default) and
        /// existsSubjectMap lists ccId under the subject id's decimal text. Example: a map of {"5":
        /// [10, 12]} with categoryType 0 matches (5, 12) but not (5, 11) or (5, 12, 1).
        /// </summary>
        public bool Matches(int subjectId, int ccId,int categoryType = 0)
        {
            if (this.categoryType != categoryType)
                return false;

            // 判断学科是否存在
            var subjectIdStr = subjectId.ToString();
            foreach (var kvp in existsSubjectMap)
            {
                if (kvp.Key == subjectIdStr)
                {
                    // 检查 ccId 是否在列表中
                    for (int i = 0; i < kvp.Value.Length; i++)
                    {
                        if (kvp.Value[i] == ccId)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Works like the first overload, but the category comes as the enum and ccId is not
        /// checked: any entry under the subject's key is enough.
        /// </summary>
        public bool Matches(int subjectId, SubjectCCData.Category category)
        {
            if (categoryType != (int)category)
                return false;

            // 判断学科是否存在
            var subjectIdStr = subjectId.ToString();
            foreach (var kvp in existsSubjectMap)
            {
                if (kvp.Key == subjectIdStr)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the courseCategoryId of the first direction for subjectId, or -1 when none
        /// matches.
        /// </summary>
        public int GetCCID(int subjectId)
        {
            for (int i = 0; i < directionList.Length; i++)
            {
                if (directionList[i].subjectId == subjectId)
                {
                    return directionList[i].courseCategoryId;
                }
            }
            return -1;
        }

        /// <summary>
        /// Converts existsSubjectMap back into a JSON object whose keys are subject ids as text and
        /// whose values are arrays of ccIds in stored order. Each value is set to the array type,
        /// so an empty id list still serializes as [].
        /// </summary>
        public JsonData ExistsSubjectMapToJson()
        {
            JsonData data = new JsonData();
            foreach (var kvp in existsSubjectMap)
            {
                JsonData data2 = new JsonData();
                data2.SetJsonType(JsonType.Array);
                for (int i = 0; i < kvp.Value.Length; i++)
                {
                    data2.Add(kvp.Value[i]);
                }
                data[kvp.Key] = data2;
            }
            return data;
        }

        /// <summary>
        /// Returns the position of the direction with this ccId; a ccId that isn't found also
        /// yields 0, the same as the first direction.
        /// </summary>
        public int GetCCDirectionIndex(int ccId)
        {
            for (int i = 0; i < this.directionList.Length; i++)
            {
                if (this.directionList[i].courseCategoryId == ccId)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// A negative index, a null directionList or an index past the end returns null.
        /// </summary>
        public SubjectCDDataDirection GetDirection(int index)
        {
            if (index >= 0 && this.directionList != null && this.directionList.Length > index)
            {
                return this.directionList[index];
            }
            return null;
        }

        /// <summary>
        /// Same search as GetCCDirectionIndex, but returns the entry itself, or null when it is not
        /// found.
        /// </summary>
        public SubjectCDDataDirection GetDirectionFromCCId(int ccId)
        {
            for (int i = 0; i < this.directionList.Length; i++)
            {
                if (this.directionList[i].courseCategoryId == ccId)
                {
                    return this.directionList[i];
                }
            }
            return null;
        }
    }

    public class LessonSubject
    {
        public string bigSubjectName;

        public SubjectCCData[] ccDatas;

        public int[] subjectIds;

        public SubjectStatistics statistics = new SubjectStatistics();
        public HomeworkReddot homeworkReddot;

        const string ClickWorksKey = "ClickWorks";
        /// <summary>
        /// Both ccDatas and subjectIds stay null when their keys are missing, and most methods
        /// below index them without a null check, so they expect both keys to be present.
        /// </summary>
        public void FromJson(JsonData json)
        {
            this.bigSubjectName = JsonDataExtension.ReadString(json, "bigSubjectName", "");
            if (json.ContainsKey("ccDatas"))
            {
                JsonData ccDatasJson = json["ccDatas"];
                this.ccDatas = new SubjectCCData[ccDatasJson.Count];
                for (int i = 0; i < ccDatasJson.Count; i++)
                {
                    this.ccDatas[i] = new SubjectCCData();
                    this.ccDatas[i].FromJson(ccDatasJson[i]);
                    this.ccDatas[i].sortOrder = i;
                    this.ccDatas[i].index = i;
                }
            }
            if (json.ContainsKey("subjectIds"))
            {
                JsonData subjectIdsJson = json["subjectIds"];
                this.subjectIds = new int[subjectIdsJson.Count];
                for (int j = 0; j < subjectIdsJson.Count; j++)
                {
                    this.subjectIds[j] = (int)subjectIdsJson[j];
                }
            }
        }

        /// <summary>
        /// Reads the stored click time, in seconds, for this user and subject set. An unset key
        /// yields "0" and so 0, and long.Parse throws if the stored text isn't a number.
        /// </summary>
        public long GetHomeworkClickTime(long userId)
        {
            var key = BuildClickKey(userId);
            var value = UnityEngine.PlayerPrefs.GetString(key, "0");
            return long.Parse(value);
        }

        /// <summary>
        /// Stores the current time in seconds under the same key that GetHomeworkClickTime reads,
        /// and saves PlayerPrefs at once so the value persists.
        /// </summary>
        public void SetHomeworkClickTime(long userId)
        {
            var now = TimeUtil.GetTimestampSecond();
            var key = BuildClickKey(userId);
            UnityEngine.PlayerPrefs.SetString(key, now.ToString());
            UnityEngine.PlayerPrefs.Save();
        }

        public SubjectCCData CCDataFromCategoryType(int type)
        {
            for (int i = 0; i < ccDatas.Length; i++)
            {
                if (ccDatas[i].categoryType == type)
                {
                    return ccDatas[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a JSON object with one empty array per subject id, then appends every ccId from
        /// each group's existsSubjectMap whose key is one of those ids. Keys outside subjectIds are
        /// ignored, and duplicates across groups are kept. Example: subjectIds {5} with groups
        /// {"5":[1,2]} and {"5":[3]} give {"5":[1,2,3]}, or {"5":[1,3]} when removeActivity drops
        /// ccId 2.
        /// </summary>
        public JsonData SubjectCCIds(bool removeActivity = false)
        {
            JsonData subjectCCIds = new JsonData();

            foreach (var item in subjectIds)
            {
                var subjectCCId = new JsonData();
                subjectCCId.SetJsonType(JsonType.Array);
                subjectCCIds[item.ToString()] = subjectCCId;
            }
            for (int i = 0; i < ccDatas.Length; i++)
            {
                var map = ccDatas[i].existsSubjectMap;
                foreach (var item in map)
                {
                    if (subjectCCIds.ContainsKey(item.Key))
                    {
                        for (int j = 0; j < item.Value.Length; j++)
                        {
                            if (removeActivity)
                            {
                                if (item.Value[j] != 2)
                                    subjectCCIds[item.Key].Add(item.Value[j]);
                            }
                            else
                            {
                                subjectCCIds[item.Key].Add(item.Value[j]);
                            }
                        }
                    }
                }
            }


            return subjectCCIds;
        }

        /// <summary>
        /// Compares name, subjectIds in order, group count, and each group's ccIds by length and
        /// position.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Both objects need non-null subjectIds and ccDatas, with ccIds in every group;
            // categoryType, the maps and the directions are not compared.
            if (obj is LessonSubject other)
            {
                if (this.bigSubjectName != other.bigSubjectName)
                {
                    return false;
                }

                if (this.subjectIds.Length != other.subjectIds.Length)
                {
                    return false;
                }
                for (int i = 0; i < subjectIds.Length; i++)
                {
                    if (this.subjectIds[i] != other.subjectIds[i])
                    {
                        return false;
                    }
                }

                if (this.ccDatas.Length != other.ccDatas.Length)
                {
                    return false;
                }
                for (int i = 0; i < ccDatas.Length; i++)
                {
                    if (this.ccDatas[i].ccIds.Length != other.ccDatas[i].ccIds.Length)
                    {
                        return false;
                    }
                    for (int j = 0; j < other.ccDatas[i].ccIds.Length; j++)
                    {
                        if (this.ccDatas[i].ccIds[j] != other.ccDatas[i].ccIds[j])
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Combines the name's hash with every subject id and ccId by XOR, using only fields that
        /// Equals compares, so equal objects hash alike. XOR ignores order and cancels pairs:
        /// subjectIds {5, 5} contribute nothing, the same as none.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = this.bigSubjectName.GetHashCode();
            for (int i = 0; i < this.subjectIds.Length; i++)
            {
                hash = hash ^ this.subjectIds[i].GetHashCode();
            }
            for (int i = 0; i < this.ccDatas.Length; i++)
            {
                for (int j = 0; j < ccDatas[i].ccIds.Length; j++)
                {
                    hash = hash ^ this.ccDatas[i].ccIds[j].GetHashCode();
                }
            }
            return hash;
        }

        /// <summary>
        /// Joins the subject ids with underscores between the user id and the fixed suffix. userId
        /// 42 with subjectIds {5, 7} gives "42_5_7_ClickWorks", so the same ids in a different
        /// order make a different key.
        /// </summary>
        string BuildClickKey(long userId)
        {
            string subjectIdsStr = "";
            for (int i = 0; i < subjectIds.Length; i++)
            {
                if (i > 0) subjectIdsStr += "_";
                subjectIdsStr += subjectIds[i].ToString();
            }
            return $"{userId}_{subjectIdsStr}_{ClickWorksKey}";
        }
        // 判断是否包含指定 subjectId
        public bool IsSubject(int subjectId)
        {
            for (int i = 0; i < subjectIds.Length; i++)
            {
                if (subjectIds[i] == subjectId)  return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first subject id, or 0 when subjectIds is null or empty.
        /// </summary>
        public int GetSubjectId()
        {
            if (subjectIds == null || subjectIds.Length == 0)
                return 0;

            return subjectIds[0];
        }

        /// <summary>
        /// Returns 0 for any out-of-range input. The direction index is checked against the group's
        /// ccIds length, then GetDirection checks it again against directionList, so both arrays
        /// must be long enough. With 3 ccIds but 2 directions, index 2 passes the first check, and
        /// GetDirection's null becomes 0.
        /// </summary>
        public int GetCCDataId(int ccIndex, int ccDirectionIndex)
        {
            if (ccDatas == null || ccIndex < 0 || ccIndex >= ccDatas.Length)
                return 0;

            SubjectCCData ccData = ccDatas[ccIndex];
            if (ccData.ccIds == null || ccData.ccIds.Length <= ccDirectionIndex || ccDirectionIndex < 0)
                return 0;

            return ccData.GetDirection(ccDirectionIndex)?.courseCategoryId ?? 0;
        }
    }
}
