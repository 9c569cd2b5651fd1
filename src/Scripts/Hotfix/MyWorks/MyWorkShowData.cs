using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One submitted work (homework answer) as the works pages show it: where it belongs, its
    /// file, its grading and the teacher's remarks. AppProxy.SetData fills it from the server's
    /// JSON.
    /// </summary>
    public class MyWorkShowData
    {
        public int id;
        public int classId;
        public int subjectId;
        public int courseCategoryId;
        public int courseLevel;
        public int templateId;
        public int unitId;
        /// <summary>Kind of the work's unit; project and contest works are grouped by unitItemType.</summary>
        public UnitContentType unitType;
        public int unitItemType;
        public int unitSequence;
        public int chapterId;
        public int nodeId;
        public int sceneId;
        public string calculusKey;
        public int questionId;
        /// <summary>Kind of question, e.g. "PYTHON", "CPP" or "hardwareScratchDravilix".</summary>
        public string questionType;
        /// <summary>Version of the question config the work was made with.</summary>
        public string questionVersion;
        /// <summary>Title shown for hardware and Python works.</summary>
        public string unitHardwareQuestionName;
        /// <summary>The work's file.</summary>
        public string url;
        /// <summary>Link of the work's share page (shown as a QR code).</summary>
        public string mpurl;
        public string projectExtensionJson;
        public string projectExtensionJsonMD5;
        /// <summary>Unix time in milliseconds.</summary>
        public long commitTime;
        /// <summary>When the homework was built (ms since the epoch), as the subject's works list gives it.</summary>
        public long homeworkBuildTime;
        /// <summary>Creation time as the server writes it (sortable text).</summary>
        public string createTime;
        /// <summary>Unix time in milliseconds.</summary>
        public long finishTime;
        public int score;
        public string gradingFlag;
        public string description;
        /// <summary>0 waiting for the teacher, otherwise corrected.</summary>
        public int homeworkCorrectStatus;
        public CorrectedStatus correctedStatus;
        /// <summary>Whether the guide to correcting the work is shown.</summary>
        public bool isShowGuide;
        public List<MyWorkRemarkData> myWorkRemarkDatas = new List<MyWorkRemarkData>();
    }
}
