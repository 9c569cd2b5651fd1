/*
 * Holds a learner's progress through a unit's chapters and turns it into LitJson data and back.
 * UnitLearningInfo is the root: it owns named integer statistics (IntegerInfo), server-side
 * variables and one ChapterLearningProcess per chapter. Each ChapterLearningProcess owns its
 * unlocked scenes, event variables (CourseEventVar), completed nodes and watched videos. ToJson on
 * the root calls ToJson on each child, and FromJson builds new children from the matching arrays.
 * Clone copies through that same JSON, so it carries over only what ToJson writes.
 */
using LitJson;
using System.Collections.Generic;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    //课程节点数据
    public class CourseNodeData
    {
        /// <summary>
        /// Identifies the node within its chapter; lookups in ChapterLearningProcess match on it.
        /// </summary>
        public int id;
        /// <summary>
        /// Time of the first completion; 0 means not completed, and CompleteNode never overwrites a
        /// non-zero value.
        /// </summary>
        public long firstEndTime;
    }

    //课程事件变量
    public class CourseEventVar
    {
        public string name;
        public string type;
        public string value;

        /// <summary>
        /// A "trigger" type is left out of the JSON because FromJson reads a missing type back as
        /// "trigger", so the round trip still gives the same value.
        /// </summary>
        public JsonData ToJson()
        {
            JsonData jsonData = new JsonData();
            jsonData["name"] = name;
            if (type != "trigger")
            {
                jsonData["type"] = type;
            }
            jsonData["value"] = value;
            return jsonData;
        }

        public void FromJson(JsonData json)
        {
            name = json.ReadString("name", "");
            // The default matches the type that ToJson leaves out, so trigger variables come back
            // with their type.
            type = json.ReadString("type", "trigger");
            value = json.ReadString("value", "");
        }
    }
    
    /// <summary>
    /// One chapter's progress; lists start empty and are only appended to by FromJson and the
    /// update methods.
    /// </summary>
    public class ChapterLearningProcess
    {
        public int chapterId;

        /// <summary>
        /// Starts at -1 from the constructor, but FromJson reads a missing key as 0.
        /// </summary>
        public int lastSceneId;
        public List<int> unLockScenes;
        public List<CourseEventVar> eventVars;
        
        public List<CourseNodeData> nodes;
        
        // 已观看的视频
        public List<int> watchedVideos;

        public ChapterLearningProcess()
        {
            lastSceneId = -1;
            unLockScenes = new List<int>();
            eventVars = new List<CourseEventVar>();
            nodes = new List<CourseNodeData>();
            watchedVideos = new List<int>();
        }

        /// <summary>
        /// Variables are keyed by name and type together, so the same name with two types gives two
        /// entries; a match has only its value replaced.
        /// </summary>
        public void CreateOrUpdateEventVar(string name, string type, string value)
        {
            CourseEventVar v = eventVars.Find(x => x.name == name && x.type == type);
            if (v == null)
            {
                v = new CourseEventVar();
                v.name = name;
                v.type = type;
                eventVars.Add(v);
            }

            v.value = value;
        }

        /// <summary>
        /// Removes every entry with this name and type; nothing happens when none exists.
        /// </summary>
        public void RemoveEventVarIfExist(string name, string type)
        {
            eventVars.RemoveAll(x => x.name == name && x.type == type);
        }

        /// <summary>
        /// A node counts as completed only if it is recorded with a first end time above 0; an
        /// unknown id gives false.
        /// </summary>
        public bool IsCourseNodeCompleted(int id)
        {
            CourseNodeData data = nodes.Find(x => x.id == id);
            if (data != null)
            {
                return data.firstEndTime > 0;
            }

            return false;
        }

        /// <summary>
        /// Returns 0 both for an unknown node and for one that is recorded but not yet completed.
        /// </summary>
        public long GetNodeCompleteTime(int id)
        {
            CourseNodeData data = nodes.Find(x => x.id == id);
            if (data != null)
            {
                return data.firstEndTime;
            }

            return 0;
        }

        /// <summary>
        /// Creates the node record on first use, then keeps only the first completion time. For
        /// example, CompleteNode(5, 100) and then CompleteNode(5, 200) leave firstEndTime at 100;
        /// passing 0 leaves the node uncompleted.
        /// </summary>
        public void CompleteNode(int id, long endTime)
        {
            CourseNodeData data = nodes.Find(x => x.id == id);
            if (data == null)
            {
                data = new CourseNodeData();
                data.id = id;
                nodes.Add(data);
            }
            if (data.firstEndTime == 0) data.firstEndTime = endTime;
        }

        /// <summary>
        /// Empty lists are left out of the JSON, and FromJson treats a missing key as an empty
        /// list. The nodes list is not written here, so completion records do not survive a
        /// ToJson/FromJson round trip or Clone.
        /// </summary>
        public JsonData ToJson()
        {
            JsonData chapterData = new JsonData();
            chapterData["id"] = chapterId;
            chapterData["lastSceneId"] = lastSceneId;           
            if (unLockScenes.Count > 0)
            {
                JsonData scenes = new JsonData();
                scenes.SetJsonType(JsonType.Array);
                for (int i = 0; i < unLockScenes.Count; i++)
                {
                    scenes.Add(unLockScenes[i]);
                }
                chapterData["scenes"] = scenes;
            }

            if (eventVars.Count > 0)
            {
                JsonData varsJson = new JsonData();
                varsJson.SetJsonType(JsonType.Array);
                for (int i = 0; i < eventVars.Count; i++)
                {
                    varsJson.Add(eventVars[i].ToJson());
                }
                chapterData["vars"] = varsJson;
            }

            if (watchedVideos.Count > 0)
            {
                var watchedJson = new JsonData();
                watchedJson.SetJsonType(JsonType.Array);
                for (int i = 0; i < watchedVideos.Count; i++)
                {
                    watchedJson.Add(watchedVideos[i]);
                }
                chapterData["watchedVideos"] = watchedJson;
            }
            
            return chapterData;
        }
        
        /// <summary>
        /// Appends to the lists already held without clearing them, so it is used on a fresh
        /// instance, as Clone does.
        /// </summary>
        public void FromJson(JsonData jsonData)
        {
            chapterId = jsonData.ReadInt("id", 0);
            lastSceneId = jsonData.ReadInt("lastSceneId", 0);

            if (jsonData.ContainsKey("scenes"))
            {
                var scenes = jsonData["scenes"];
                for(int i = 0; i < scenes.Count; i++)
                {
                    // Each element is cast straight to int, so the array must hold integer JSON
                    // values.
                    unLockScenes.Add((int)scenes[i]);
                }
            }

            if (jsonData.ContainsKey("vars"))
            {
                var vars = jsonData["vars"];
                for(int i = 0; i < vars.Count; i++)
                {
                    CourseEventVar eventVar = new CourseEventVar();
                    eventVar.FromJson(vars[i]);
                    eventVars.Add(eventVar);
                }
            }

            if (jsonData.ContainsKey("watchedVideos"))
            {
                var scenes = jsonData["watchedVideos"];
                for (int i = 0; i < scenes.Count; i++)
                {
                    watchedVideos.Add((int)scenes[i]);
                }
            }
        }
    }

    /// <summary>
    /// Names a subject, a template and a class together; no behaviour of its own.
    /// </summary>
    public class CourseSummary
    {
        public int subjectId;
        public int templateId;
        public int classId;
    }

    public partial class UnitLearningInfo
    {
        public int id;
        public long version;
        public List<IntegerInfo> statistics = new List<IntegerInfo>();
        public List<ChapterLearningProcess> chapters = new List<ChapterLearningProcess>();
        /// <summary>
        /// A chapter that ToJson skips when exporting chapters; the reference itself is not
        /// serialized, so clones have it null.
        /// </summary>
        public ChapterLearningProcess ignoreChapter;
        public Dictionary<string, ServerVariable> serverVariables = new Dictionary<string, ServerVariable>();

        /// <summary>
        /// Deep copy made by serializing and parsing again. Statistics that CanExport rejects, the
        /// ignored chapter, serverVariables and chapter nodes are not carried into the copy.
        /// </summary>
        public UnitLearningInfo Clone()
        {
            JsonData json = ToJson();
            UnitLearningInfo info = new UnitLearningInfo();
            info.FromJson(json);
            return info;
        }

        public ChapterLearningProcess GetChapterLearningProcess(int chapterId)
        {
            return chapters.Find(x => x.chapterId == chapterId);
        }

        /// <summary>
        /// Statistics are found by exact name; a missing name is added with value 0, so repeated
        /// calls return the same instance.
        /// </summary>
        public IntegerInfo GetOrCreate(string name)
        {
            IntegerInfo value = statistics.Find(x => x.name == name);
            if (value == null)
            {
                value = new IntegerInfo();
                value.name = name;
                statistics.Add(value);
            }
            return value;
        }

        public IntegerInfo GetOrCreateUnitLoadTime()
        {
            return GetOrCreate("UnitLoadTime");
        }

        public IntegerInfo GetOrCreateUnitDuration()
        {
            return GetOrCreate("UnitDuration");
        }

        /// <summary>
        /// Per-chapter keys put the chapter id first; for example, chapter 3 gives "3_Duration".
        /// </summary>
        public IntegerInfo GetOrCreateChapterDuration(int chapterId)
        {
            return GetOrCreate($"{chapterId}_Duration");
        }

        public IntegerInfo GetOrCreateNodeQuestionRightInfo(int chapterId, int nodeId)
        {
            return GetOrCreate($"{chapterId}_{nodeId}_RightInfo");
        }

        public IntegerInfo GetOrCreateChapterTotalQuestions(int chapterId)
        {
            return GetOrCreate($"{chapterId}_ChapterTotalQuestions");
        }

        public IntegerInfo GetOrCreateChapterRightQuestions(int chapterId)
        {
            return GetOrCreate($"{chapterId}_ChapterRightQuestions");
        }

        /// <summary>
        /// For chapter 3, id 7 and name "score" the key is "3_7_score"; with local set it becomes
        /// "localusage_3_7_score". That prefix keeps the value out of ToJson and lets
        /// ResetLocalVars remove it.
        /// </summary>
        public IntegerInfo GetOrCreateSoValue(int chapterId, int id, string name, bool local = false)
        {
            string keyName = local ? $"{IntegerInfo.LOCAL}{chapterId}_{id}_{name}" : $"{chapterId}_{id}_{name}";
            return GetOrCreate(keyName);
        }

        /// <summary>
        /// Adds or replaces the entry for this name; the last value stored wins.
        /// </summary>
        public void CreateOrUpdateServerVariable(string variableName, ServerVariable value)
        {
            if(serverVariables.ContainsKey(variableName))
            {
                serverVariables[variableName] = value;
            }
            else
            {
                serverVariables.Add(variableName, value);
            }
        }

        /// <summary>
        /// The matches are collected first and then removed, so the list is not changed while it is
        /// being searched.
        /// </summary>
        public void ResetLocalVars()
        {
            List<IntegerInfo> localVars = statistics.FindAll(x => x.name.StartsWith(IntegerInfo.LOCAL));
            foreach (var item in localVars)
            {
                statistics.Remove(item);
            }
        }

        /// <summary>
        /// A statistics array is written whenever any statistics exist, even if CanExport rejects
        /// every one of them and the array is left empty.
        /// </summary>
        public JsonData ToJson()
        {
            JsonData json = new JsonData();
            json["version"] = version;
            json["id"] = id;
            if (statistics.Count > 0)
            {
                JsonData statisList = new JsonData();
                statisList.SetJsonType(JsonType.Array);
                for (int i = 0; i < statistics.Count; i++)
                {
                    var statisNode = statistics[i];
                    if (!statisNode.CanExport()) continue;
                    statisList.Add(statistics[i].ToJson());
                }
                json["statistics"] = statisList;
            }

            // Builds the list of chapters to export, leaving out the one that ignoreChapter refers
            // to (matched by reference, not by id).
            List<ChapterLearningProcess> cellChapters = new List<ChapterLearningProcess>();
            if (ignoreChapter != null)
            {
                for (int i = 0; i < chapters.Count; i++)
                {
                    ChapterLearningProcess cp = chapters[i];
                    if (cp == ignoreChapter) continue;
                    cellChapters.Add(cp);
                }
            }
            else
            {
                cellChapters.AddRange(chapters);
            }
            if (cellChapters.Count > 0)
            {
                JsonData list = new JsonData();
                list.SetJsonType(JsonType.Array);
                for (int i = 0; i < cellChapters.Count; i++)
                {
                    list.Add(cellChapters[i].ToJson());
                }
                json["chapters"] = list;
            }
            
            return json;
        }
        
        /// <summary>
        /// Like the chapter FromJson, this appends to the existing lists and leaves serverVariables
        /// untouched.
        /// </summary>
        public void FromJson(JsonData jsonData)
        {
            id = jsonData.ReadInt("id", 0);
            version = jsonData.ReadLong("version", 0);
            if (jsonData.ContainsKey("statistics"))
            {
                var statisticsJson = jsonData["statistics"];
                for(int i = 0; i < statisticsJson.Count; i++)
                {
                    IntegerInfo info = new IntegerInfo();
                    info.FromJson(statisticsJson[i]);
                    statistics.Add(info);
                }
            }

            if (jsonData.ContainsKey("chapters"))
            {
                var chapterJson = jsonData["chapters"];
                for(int i = 0;i < chapterJson.Count;i++)
                {
                    ChapterLearningProcess chapter = new ChapterLearningProcess();
                    chapter.FromJson(chapterJson[i]);
                    chapters.Add(chapter);
                }
            }
        }
    }

    /// <summary>
    /// A named integer counter; names that start with LOCAL are kept for use inside the app and
    /// never exported.
    /// </summary>
    public class IntegerInfo
    {
        public static readonly string LOCAL = "localusage_";
        public string name;
        private int _value;
        public int value
        {
            get
            {
                return _value;
            }

            set
            {
                _value = value;
            }
        }

        /// <summary>
        /// Export is skipped for local names and for zero values; a zero counter reads back as a
        /// fresh 0 through GetOrCreate, so nothing is lost. A null name throws here.
        /// </summary>
        public bool CanExport()
        {
            if(name.StartsWith(LOCAL))
            {
                return false;
            }
            if(value == 0)
            {
                return false;
            }
            return true;
        }
        
        public void FromJson(JsonData jsonData)
        {
            name = jsonData.ReadString("name", "");
            value = jsonData.ReadInt("value", 0);
        }
        
        public JsonData ToJson()
        {
            JsonData json = new JsonData();
            json["name"] = name;
            json["value"] = value;
            return json;
        }
    }
    
    public class NodePictureUrlData
    {
        public string configUrl;
    }
}
