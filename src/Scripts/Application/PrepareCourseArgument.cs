using VeryFS.Framework.App;
using System.Collections.Generic;
using LitJson;

namespace Scripts.Application
{
    /// <summary>
    /// Launch argument of a course opened directly (from a teacher's preview link or a lesson
    /// plan) rather than from the home page: which class, unit, chapter and node to open, and
    /// which course package to use. The launcher fills it in and puts it in
    /// AppModule.LaunchArgument; PrepareCourseCommand reads it and moves it from Preparing to
    /// Started.
    /// </summary>
    public class PrepareCourseArgument : LaunchArgument
    {
        public enum State
        {
            None,
            Preparing,
            Started
        }

        /// <summary>The unit's package as the launcher gives it.</summary>
        public class UnitInfo
        {
            public int unitId;
            /// <summary>Arrangement (course plan) id; for a quest preview also the question id.</summary>
            public int arrangementId;
            public string zipUrl;
            public string type;
            public List<NormalZip> normalZipList = new List<NormalZip>();

            /// <summary>True when the launcher gave a unit or a package to open.</summary>
            public bool IsHaveUnitInfo()
            {
                return unitId > 0 || arrangementId > 0 || !string.IsNullOrEmpty(zipUrl) || normalZipList.Count > 0;
            }
        }

        /// <summary>One package of the unit.</summary>
        public class NormalZip
        {
            public string path;
            public string zipUrl;
            public string type;
        }

        /// <summary>What to open.</summary>
        public class Data
        {
            public long userId;
            public string token;
            public long teacherId;
            public int tenantId = 1;
            public int applicationId;
            public int classId;
            public int courseId;
            public int subjectId;
            public int templateId;
            public int levelId;
            public int levelSeq;
            /// <summary>Course category id.</summary>
            public int ccid;
            public int unitId;
            public string unitName;
            public int unitSeq;
            public int unitType;
            public string unitContentType = string.Empty;
            public int unitVersion = -1;
            /// <summary>Unix time the unit opens.</summary>
            public long openTime;
            public int chapterId;
            public string chapterName;
            /// <summary>Chapter kind, e.g. "LEARNING_LINK" or "WRITE_HOMEWORK".</summary>
            public string chapterType = "LEARNING_LINK";
            /// <summary>Quest (task) to preview.</summary>
            public int taskId;
            /// <summary>Node to start at.</summary>
            public int nodeId;
            /// <summary>Nodes of the path to walk to nodeId.</summary>
            public List<int> nodeList = new List<int>();
            /// <summary>Branch choices as "fromNode_toNode".</summary>
            public List<string> nodePairs = new List<string>();
            /// <summary>Nodes whose IDE step is skipped.</summary>
            public List<int> skipNodes = new List<int>();
            /// <summary>0: the learner may not move between nodes freely.</summary>
            public int nodeNavigationLock;
            /// <summary>Scene variables, e.g. "pathNodeId".</summary>
            public Dictionary<string, int> scene;
            /// <summary>Saved quest variables.</summary>
            public JsonData metadata;
            /// <summary>Newest app version the course needs.</summary>
            public string latestversion;
            /// <summary>What is previewed: "unit", "task", "questV2", "morton", or empty for a lesson.</summary>
            public string objectType = string.Empty;
            public UnitInfo unitInfo = new UnitInfo();

            public bool IsPreviewTask => objectType == "task";
            public bool IsPreviewQuestV2 => objectType == "questV2";
            public bool IsPreviewMorton => objectType == "morton";

            /// <summary>True when a teacher previews the unit rather than a learner taking it.</summary>
            public bool IsPreviewUnit()
            {
                return !string.IsNullOrEmpty(objectType);
            }
        }

        public Data data = new Data();
        public State state = State.None;
        /// <summary>Course config of a previewed quest, as JSON.</summary>
        public string mortonCfg;
        /// <summary>Open the course at its end instead of at nodeId.</summary>
        public bool prepareEnd;
        public bool useT0;
        public bool isTesting;

        public bool IsPreviewQuestV2 => data != null && data.IsPreviewQuestV2;
        public bool IsPreviewMorton => data != null && data.IsPreviewMorton;
    }
}
